using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using LanriLio.Droid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    /// <summary>
    /// Base of the edge tests: starts the bridge service as Android does and plays the cloud edge
    /// with a WebSocket server of its own on 127.0.0.1 (HttpListener). The peer records the token each connection
    /// offers (the subprotocol entry after "access_token") and every text message the bridge sends.
    /// A configure reaches the bridge as a push does while its edge is not yet open: a Firebase data
    /// intent (OnStartCommand, messageType 1) whose message is the edge's configure command, which
    /// the service hands to ServiceHost.UpdateFirebaseData and so to the router's UpperEdge side.
    /// </summary>
    public abstract class EdgeRun : IDisposable
    {
        protected static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);
        protected const string BridgeId = "bridge-1";

        readonly HttpListener server = new HttpListener();
        readonly List<string> tokens = new List<string>();
        readonly List<JObject> received = new List<JObject>();
        WebSocket session;

        internal LanriLioService Service { get; } = new LanriLioService();
        internal ServiceHost Host { get; }
        protected int Port { get; }

        protected EdgeRun()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Prefixes.Add($"http://127.0.0.1:{Port}/edge/");
            server.Start();
            Task.Run(AcceptAsync);

            Service.OnCreate();
            var initialized = typeof(LanriLioService).GetField("_isInitialized", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(WaitFor(() => (bool)initialized.GetValue(Service)));
            Host = (ServiceHost)typeof(LanriLioService).GetField("_lanriLio", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Service);
        }

        /// <summary>The token each edge connection offered, in connect order.</summary>
        protected IReadOnlyList<string> Tokens { get { lock (tokens) return tokens.ToList(); } }

        /// <summary>Starts the service as a system intent would (Firebase ids: 0 token update, 1 data).</summary>
        protected void StartCommand(int intentId, string message = null)
        {
            var intent = new Intent(Service, typeof(LanriLioService)).PutExtra(global::LanriLio.Constants.Android.BUNDLE_INTENT_ID, intentId);
            if (message != null)
                intent.PutExtra("message", message);
            Service.OnStartCommand(intent, Android.App.StartCommandFlags.None, 1);
        }

        /// <summary>
        /// The edge's configure command, pushed to the bridge; extra holds further adapter
        /// (configuration) fields. Waits until the bridge's edge session with this token is open.
        /// </summary>
        protected void Configure(string token, JObject extra = null)
        {
            var adapter = new JObject
            {
                ["bridgeId"] = BridgeId,
                ["bridgeAccessToken"] = token,
                ["centralUri"] = $"ws://127.0.0.1:{Port}/edge/",
            };
            if (extra != null)
                adapter.Merge(extra);
            int before = Tokens.Count;
            StartCommand(LanriLioService.INTENT_FIREBASE_DATA, Message(ResourceStrings.Lookup(7974), new JObject
            {
                ["requestId"] = "configure-" + token,
                [ResourceStrings.Lookup(6857)] = adapter,
                [ResourceStrings.Lookup(6087)] = new JObject(),
            }).ToString(Formatting.None));
            Assert.True(WaitFor(() => Tokens.Skip(before).Contains(token) && Host.Edge.IsStarted), "edge session with token " + token);
        }

        static JObject Message(string type, JObject data) => new JObject
        {
            ["format"] = 2,
            ["src"] = "edge",
            ["dst"] = BridgeId,
            ["type"] = type,
            [global::LanriLio.Constants.Field_Data] = data,
        };

        /// <summary>Sends a message from the edge to the bridge over the open session.</summary>
        protected void Send(string type, JObject data)
        {
            Assert.True(WaitFor(() => session != null), "open edge session");
            session.SendAsync(Encoding.UTF8.GetBytes(Message(type, data).ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None).Wait(HangGuard);
        }

        /// <summary>Closes the open session from the edge's side with the given close code.</summary>
        protected void CloseSession(ushort code) => session.CloseOutputAsync((WebSocketCloseStatus)code, "test", CancellationToken.None).Wait(HangGuard);

        /// <summary>Waits for a message from the bridge (any received so far, or later) that matches.</summary>
        protected JObject Receive(Func<JObject, bool> match)
        {
            JObject found = null;
            Assert.True(WaitFor(() => { lock (received) return (found = received.FirstOrDefault(match)) != null; }), "no matching message from the bridge");
            return found;
        }

        protected static bool WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow + HangGuard;
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            Service.OnDestroy();
            server.Stop();
        }

        /// <summary>Takes each connection the bridge opens: its token, then its text messages until it closes.</summary>
        async Task AcceptAsync()
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await server.GetContextAsync();
                }
                catch (Exception) when (!server.IsListening)
                {
                    return;
                }
                var offered = (context.Request.Headers["Sec-WebSocket-Protocol"] ?? "").Split(',').Select(p => p.Trim());
                WebSocket socket = (await context.AcceptWebSocketAsync("access_token")).WebSocket;
                lock (tokens)
                    tokens.Add(offered.SkipWhile(p => p != "access_token").Skip(1).FirstOrDefault());
                session = socket;
                _ = ReceiveAsync(socket);
            }
        }

        async Task ReceiveAsync(WebSocket socket)
        {
            var buffer = new byte[1 << 16];
            try
            {
                while (true)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    if (result.MessageType == WebSocketMessageType.Text)
                        lock (received)
                            received.Add(JObject.Parse(text.ToString()));
                }
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch (Exception)
            {
                // The bridge went away without a close.
            }
            finally
            {
                Interlocked.CompareExchange(ref session, null, socket);
            }
        }
    }
}
