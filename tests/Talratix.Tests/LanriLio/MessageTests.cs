using System;
using System.Threading.Tasks;
using LanriLio.UiConnection;
using LanriLio.UiConnection.Sockets;
using Newtonsoft.Json.Linq;
using Xunit;
using BridgeMessage = LanriLio.Message;

namespace Talratix.Tests.LanriLio
{
    public class MessageTests
    {
        static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);

        static JObject Wire(string type, JObject data) => new JObject
        {
            ["format"] = 2,
            ["src"] = "ui.7",
            ["dst"] = "bridge.p1",
            ["type"] = type,
            [global::LanriLio.Constants.Field_Data] = data,
        };

        /// <summary>
        /// A command read from the wire is answered back to its sender, under the request's id and
        /// the type its response class is sent with; the answer's own fields survive the trip.
        /// </summary>
        [Fact]
        public void ResponseGoesBackToTheSenderUnderTheRequestId()
        {
            var received = new BridgeMessage(Wire(ResourceStrings.Lookup(6550), new JObject
            {
                ["requestId"] = "r9",
                [global::LanriLio.Constants.Requests_ExecHwPanelCmdCommand_Fields_Path] = "blink",
            }).ToString());
            var command = new ExecPanelCmdCommand(received);

            var response = (ExecPanelCmdResponse)command.CreateResponse();
            response.Result = 3;
            var back = new BridgeMessage(response.GetJson().ToString());

            Assert.Equal("bridge.p1", back.Src);
            Assert.Equal("ui.7", back.Dst);
            Assert.Equal(ResourceStrings.Lookup(6581), back.Type);
            Assert.Equal("r9", (string)back.Data["responseId"]);
            Assert.Equal(3, (int)back.Data[global::LanriLio.Constants.Responses_ExecHwPanelCmd_Fields_Result]);
        }

        /// <summary>A request the handler refuses is still answered, with the error in the answer.</summary>
        [Fact]
        public async Task RefusedRequestIsAnsweredWithItsError()
        {
            var probe = new ProbeRequest(new BridgeMessage(Wire("unknown", new JObject { ["requestId"] = "r2" })), "unknown");
            probe.Handler = r => throw new LanriLioException(new ValidationError("refused"));
            var queue = new MessageQueueService(new MessageHandler2(m => { answered.TrySetResult((Response2)m); return Task.CompletedTask; }), "test");
            await queue.StartAsync();
            await queue.EnqueueAsync(probe);

            Response2 answer = await answered.Task.WaitAsync(HangGuard);
            await queue.StopAsync();
            Assert.Equal("r2", answer.Status);
            Assert.Equal("refused", (string)answer.GetJson()[global::LanriLio.Constants.Field_Data]["error"]["message"]);
        }

        readonly TaskCompletionSource<Response2> answered = new TaskCompletionSource<Response2>();

        class RecordingConnection : IUiConnection
        {
            public readonly TaskCompletionSource<BridgeMessage> Received = new TaskCompletionSource<BridgeMessage>();
            public IUiTransport UiTransport { get; set; }
            public Task DispatchMessageAsync(BridgeMessage msg) => Task.CompletedTask;
            public Task ReceiveHandlerAsync(BridgeMessage msg) { Received.TrySetResult(msg); return Task.CompletedTask; }
        }

        /// <summary>
        /// The socket UI transport carries whole messages both ways over 127.0.0.1, each framed by
        /// its length, whatever their size.
        /// </summary>
        [Fact]
        public async Task SocketTransportCarriesFramedMessagesBothWays()
        {
            var connection = new RecordingConnection();
            var server = new UiTransportSocketServer { LocalConnection = connection };
            await server.StartAsync();
            var client = new SocketConnector();
            await client.ConnectAsync(server.LocalEndPoint);
            try
            {
                string big = new string('\u00e9', 70000);
                await client.SendAsync(Wire("t1", new JObject { ["text"] = big }).ToString());
                BridgeMessage up = await connection.Received.Task.WaitAsync(HangGuard);
                Assert.Equal(big, (string)up.Data["text"]);

                await server.SendAsync(new BridgeMessage(2, "bridge", "ui.7", "t2", new JObject { ["n"] = 1 }));
                JObject down = JObject.Parse(await client.ReadTextAsync().WaitAsync(HangGuard));
                Assert.Equal("t2", (string)down["type"]);
                Assert.Equal(1, (int)down[global::LanriLio.Constants.Field_Data]["n"]);
            }
            finally
            {
                client.ConnectedSocket.Close();
                await server.StopAsync();
            }
        }
    }
}
