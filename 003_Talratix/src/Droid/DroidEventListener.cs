/*
 * Cloud event connection over an OkHttp WebSocket. DroidEventListener owns one TalratixWebSocket
 * and re-raises its Response and Closed events on the app dispatcher as FireEvent with SenderCloud
 * and as FireConnectionClosed. ConnectAsync waits for OpenWebSocket, whose task is settled by
 * whichever comes first: OnOpen with true, OnFailure with false, or a 30-second timer with false.
 * Sends and disconnects share one lock around the socket reference.
 */
using System.Threading.Tasks;
using System;
using Java.Util.Concurrent;
using Square.OkHttp3;
using System.Threading;
using PCLCrypto;
using Java.Net;
using System.IO;
using Java.IO;
using Java.Lang;
using System.Security.Cryptography.X509Certificates;

namespace Talratix.Droid
{
    sealed class DroidEventListener : AsyncConnection
    {
        private TalratixWebSocket webSocket;
        
        public DroidEventListener(string url, string token) : base()
        {
            webSocket = new TalratixWebSocket(url, token);
            webSocket.Response += Websocket_Response;
            webSocket.Closed += Websocket_Closed;

        }

        private void Websocket_Response(object sender, ResponseEventArgs e)
        {
            // OkHttp calls the listener on its own threads; dispatching moves subscribers onto the
            // app dispatcher.
            AppContext.Dispatch(() =>
            {
                FireEvent(SenderCloud, e.Response);
            });
        }

        private void Websocket_Closed(object sender, ClosedEventArgs e)
        {
            AppContext.Dispatch(() =>
            {
                FireConnectionClosed(e.Code, e.Reason);
            });
        }

        internal override async Task<AsyncConnectionStatusArgs> ConnectAsync()
        {
            var success = await webSocket.OpenWebSocket();
            return new AsyncConnectionStatusArgs() { success = success };
        }

        public async override Task SendAsync(string msg, string dst)
        {
            await webSocket.SendAsync(msg, dst);
        }

        public override void Disconnect()
        {
            webSocket.Disconnect();
        }

        public sealed override void Dispose()
        {
            Disconnect();
        }

        private sealed class ResponseEventArgs : System.EventArgs
        {
            public ResponseEventArgs(string response)
            {
                this.Response = response;
            }
            public string Response { get; private set; }
        }

        private sealed class ClosedEventArgs : System.EventArgs
        {
            public ClosedEventArgs(int code, string reason)
            {
                this.Code = code;
                this.Reason = reason;
            }

            public int Code { get; private set; }

            public string Reason { get; private set; }
        }

        private sealed class TalratixWebSocket : WebSocketListener
        {
            public event EventHandler<ResponseEventArgs> Response;
            public event EventHandler<ClosedEventArgs> Closed;

            private readonly object websocketLock = new object();

            /// <summary>
            /// 30000 ms gives 30 seconds for the handshake before OpenWebSocket reports failure.
            /// </summary>
            private static readonly long OPEN_WS_TIMEOUT_MS = 30000;

            private string url;
            private OkHttpClient client;
            private IWebSocket ws;
            private TaskCompletionSource<bool> connectionTCS;
            private string token;

            /// <summary>
            /// The client allows 300 seconds between reads and replaces the default hostname check
            /// with VerifyCertChain.
            /// </summary>
            public TalratixWebSocket(string url, string token) : base()
            {
                this.url = url;
                this.token = token;
                // Setup self-signed certs
                client = new OkHttpClient().NewBuilder()
                    .ReadTimeout(300, TimeUnit.Seconds)
                    .HostnameVerifier((hostname, session) => VerifyCertChain(hostname, session))
                    .Build();
            }

            /// <summary>
            /// Accepts the connection only when the peer sent at least one certificate and the
            /// first one, the leaf, passes X509Certificate2Helpers.ValidateDalvadexWsCert; the
            /// hostname is not used.
            /// </summary>
            bool VerifyCertChain(string hostname, Javax.Net.Ssl.ISSLSession session)
            {
                var peerCertChain = session.GetPeerCertificateChain();

                if (peerCertChain.Length == 0)
                    return false;

                if (!X509Certificate2Helpers.ValidateDalvadexWsCert(new X509Certificate2(peerCertChain[0].GetEncoded())))
                    return false;

                return true;
            }

            /// <summary>
            /// Sends the bearer token, the platform user agent and version 3 for both API version
            /// headers. Any exception while building or starting the request disconnects and
            /// returns false.
            /// </summary>
            public async Task<bool> OpenWebSocket()
            {
                try
                {
                    var request = new Request.Builder();
                    request.Url(url);
                    request.AddHeader("Authorization", "Bearer " + token);
                    request.AddHeader("user-agent", AppContext.PlatformApp.GetUserAgent());
                    request.AddHeader("dapp-api-version", 3.ToString());
                    request.AddHeader("soft-device-api-version", 3.ToString());

                    connectionTCS = new TaskCompletionSource<bool>();
                    // Fires once (period Infinite) after the timeout and fails the task only if
                    // OnOpen or OnFailure has not already cleared connectionTCS.
                    new Timer(
                        state =>
                        {
                            if (connectionTCS != null)
                            {
                                connectionTCS.TrySetResult(false);
                                connectionTCS = null;
                            }
                        },
                        null,
                        OPEN_WS_TIMEOUT_MS,
                        Timeout.Infinite);

                    ws = client.NewWebSocket(request.Build(), this);
                    return await connectionTCS.Task;
                }
                catch (System.Exception)
                {
                    Disconnect();
                    return await Task.FromResult(false);
                }
            }

            /// <summary>
            /// While the handshake is pending, a failure only settles the connect task with false
            /// and raises no Closed event. After that, only IO failures (direct or as the cause)
            /// disconnect and raise Closed with 1005.
            /// </summary>
            public override void OnFailure(IWebSocket webSocket, Throwable t, Response response)
            {
                response?.Body()?.Close();
                Util.LogEx(t);

                if (connectionTCS != null)
                {
                    if (connectionTCS.TrySetResult(false))
                    {
                        connectionTCS = null;
                        return;
                    }
                }

                if (t is Java.IO.IOException || t.Cause is Java.IO.IOException)
                {
                    Disconnect();
                    Closed?.Invoke(this, new ClosedEventArgs(1005, "Connection failure"));
                }
            }

            /// <summary>
            /// Answers the server's close with 1000 and the same reason; OnClosed then reports the
            /// code the server sent.
            /// </summary>
            public override void OnClosing(IWebSocket webSocket, int code, string reason)
            {
                webSocket.Close(1000, reason);
            }

            public override void OnClosed(IWebSocket websocket, int code, string reason)
            {
                Closed?.Invoke(this, new ClosedEventArgs(code, reason));
            }

            public override void OnOpen(IWebSocket webSocket, Response response)
            {
                response?.Body()?.Close();

                if (connectionTCS != null)
                {
                    connectionTCS.TrySetResult(true);
                    connectionTCS = null;
                }
            }

            /// <summary>
            /// Any exception thrown by a Response subscriber is discarded here and never reaches
            /// OkHttp.
            /// </summary>
            public override void OnMessage(IWebSocket webSocket, string text)
            {
                try
                {
                    Response?.Invoke(this, new ResponseEventArgs(text));
                }
                catch (System.Exception)
                {
                }
            }

            /// <summary>
            /// Closes with 1000, disposes, and nulls ws under the lock, so later sends see null and
            /// do nothing. ws is nulled even when closing throws.
            /// </summary>
            public void Disconnect()
            {
                lock (websocketLock)
                {
                    try
                    {
                        ws?.Close(1000, "closed by userapp");
                        ws?.Dispose();
                        ws = null;
                    }
                    catch (System.Exception)
                    {
                        ws = null;
                    }
                }
            }

            /// <summary>
            /// An empty or null message returns a completed task without sending. Otherwise the
            /// send runs on the thread pool under the socket lock and is skipped when disconnected;
            /// dst is not used.
            /// </summary>
            public Task SendAsync(string msg, string dst)
            {
                if (string.IsNullOrEmpty(msg))
                {
                    return Util.NopTask();
                }

                return Task.Run(() =>
                {
                    lock (websocketLock)
                    {
                        if (ws == null)
                        {
                            return;
                        }

                        ws.Send(msg);
                    }
                });
            }
        }
    }
}
