using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanriLio.Droid;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    public class EdgeSessionTests : EdgeRun
    {
        /// <summary>
        /// The edge session follows each configure: it opens with the configured token, with the
        /// new one after a second configure, and a session the edge closes (not a logout) is
        /// opened again with the token in force.
        /// </summary>
        [Fact]
        public void EdgeSessionFollowsConfigureAndIsReopened()
        {
            Configure("token-a");
            Configure("token-b");
            Assert.Equal("token-b", Tokens[Tokens.Count - 1]);

            int opened = Tokens.Count;
            CloseSession(1001);
            Assert.True(WaitFor(() => Tokens.Count > opened && Host.Edge.IsStarted), "reopened edge session");
            Assert.Equal("token-b", Tokens[Tokens.Count - 1]);
        }

        /// <summary>A push token update reaches the edge from this bridge, addressed to the server that configured it, under its type.</summary>
        [Fact]
        public void FirebaseTokenReachesTheEdge()
        {
            Configure("token-a");
            Firebase.Iid.FirebaseInstanceId.Instance.Token = "push-1";
            try
            {
                StartCommand(LanriLioService.INTENT_FIREBASE_TOKEN_UPDATE);
                JObject sent = Receive(m => (string)m[global::LanriLio.Constants.Field_Data]["firebase_token"] == "push-1");
                Assert.Equal(ResourceStrings.Lookup(740), (string)sent["type"]);
                Assert.Equal(BridgeId, (string)sent["src"]);
                Assert.Equal("edge", (string)sent["dst"]);
            }
            finally
            {
                Firebase.Iid.FirebaseInstanceId.Instance.Token = null;
            }
        }

        /// <summary>
        /// A session socket over OkHttp sends a text payload as a text frame, and reports the
        /// edge's text frame as text with its bytes.
        /// </summary>
        [Fact]
        public void OkHttpWebSocketKeepsTextFramesText()
        {
            var socket = new OkHttpWebSocket(new Square.OkHttp3.OkHttpClient());
            var opened = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var frame = new TaskCompletionSource<FrameEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            socket.Connected += (s, e) => opened.TrySetResult(null);
            socket.MessageReceived += (s, e) => frame.TrySetResult(e);
            socket.Connect(new Uri($"ws://127.0.0.1:{Port}/edge/"), new[] { "access_token", "token-c" }, new Dictionary<string, string>(), CancellationToken.None);
            Assert.True(opened.Task.Wait(HangGuard), "open socket");

            var sent = new JObject { ["type"] = "hello-edge" }.ToString(Formatting.None);
            socket.SendAsync(PayloadKind.Text, Encoding.UTF8.GetBytes(sent), CancellationToken.None).Wait(HangGuard);
            Receive(m => (string)m["type"] == "hello-edge");

            Send("hello-bridge", new JObject());
            Assert.True(frame.Task.Wait(HangGuard), "frame from the edge");
            Assert.Equal(PayloadKind.Text, frame.Task.Result.Kind);
            Assert.Equal("hello-bridge", (string)JObject.Parse(Encoding.UTF8.GetString(frame.Task.Result.Payload))["type"]);
            socket.Close(WebSocketCloseCode.NormalClosure, "", CancellationToken.None);
        }
    }
}
