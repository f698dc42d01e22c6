// Replaces RtspClientSharp.RtspClient of the modified RtspClientSharp: plays one RTSP stream. ConnectAsync opens
// the transport (TCP to the camera, or the relay's WebSocket) and runs OPTIONS, DESCRIBE, SETUP of the first
// track with RTP interleaved on the connection, and PLAY; ReceiveAsync takes the interleaved packets until it is
// cancelled (then TEARDOWN) or the connection ends. Nothing is decoded.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Rtsp;
using Rtsp.Messages;

namespace RtspClientSharp
{
    public class RtspClient : IDisposable
    {
        private static readonly TimeSpan ResponseTimeout = TimeSpan.FromSeconds(20);

        private readonly ConnectionParameters parameters;
        private readonly ConcurrentDictionary<int, TaskCompletionSource<RtspResponse>> pending =
            new ConcurrentDictionary<int, TaskCompletionSource<RtspResponse>>();
        private IRtspTransport transport;
        private RtspListener listener;
        private string session;

        /// <summary>Interleaved packets received since PLAY.</summary>
        public long PacketsReceived;

        public RtspClient(ConnectionParameters parameters)
        {
            this.parameters = parameters ?? throw new ArgumentNullException(nameof(parameters));
        }

        public async Task ConnectAsync(CancellationToken token)
        {
            var uri = parameters.ConnectionUri;
            transport = await Task.Run(() => parameters.UsesRelay
                ? (IRtspTransport)new RtspWsTransport(parameters.EndpointUrl, parameters.VideoUrl ?? uri.ToString(), parameters.Pfx, parameters.AuthToken, (m, a) => { })
                : new RtspTcpTransport(uri.Host, uri.Port > 0 ? uri.Port : 554), token);
            listener = new RtspListener(transport);
            listener.MessageReceived += (s, e) =>
            {
                TaskCompletionSource<RtspResponse> tcs = null;
                if (e.Message is RtspResponse response)
                {
                    lock (pending)
                        pending.TryRemove(response.CSeq, out tcs);
                    tcs?.TrySetResult(response);
                }
            };
            listener.DataReceived += (s, e) => Interlocked.Increment(ref PacketsReceived);
            listener.Start();

            await RequestAsync(new RtspRequestOptions { RtspUri = uri }, token);
            var describe = new RtspRequestDescribe { RtspUri = uri };
            describe.Headers["Accept"] = "application/sdp";
            var sdp = await RequestAsync(describe, token);

            var setup = new RtspRequestSetup { RtspUri = TrackUri(uri, sdp) };
            setup.Headers[RtspHeaderNames.Transport] = "RTP/AVP/TCP;unicast;interleaved=0-1";
            session = (await RequestAsync(setup, token)).Session;

            await RequestAsync(new RtspRequestPlay { RtspUri = uri, Session = session }, token);
        }

        /// <summary>
        /// Runs until the token is cancelled (OperationCanceledException) or the connection ends.
        /// </summary>
        public async Task ReceiveAsync(CancellationToken token)
        {
            try
            {
                while (transport != null && transport.Connected)
                    await Task.Delay(200, token);
            }
            catch (OperationCanceledException)
            {
                listener?.SendMessage(new RtspRequestTeardown { RtspUri = parameters.ConnectionUri, Session = session });
                throw;
            }
        }

        public void Dispose()
        {
            listener?.Dispose();
            foreach (var tcs in pending.Values)
                tcs.TrySetCanceled();
        }

        private async Task<RtspResponse> RequestAsync(RtspRequest request, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<RtspResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The listener numbers the request while sending it; the lock keeps the reading thread from
            // looking for the answer before it is registered.
            lock (pending)
            {
                if (!listener.SendMessage(request))
                    throw new InvalidOperationException("RTSP connection lost before " + request.Method);
                pending[request.CSeq] = tcs;
            }
            using (token.Register(() => tcs.TrySetCanceled()))
            {
                var done = await Task.WhenAny(tcs.Task, Task.Delay(ResponseTimeout, token));
                if (done != tcs.Task)
                {
                    token.ThrowIfCancellationRequested();
                    throw new TimeoutException("No RTSP answer to " + request.Method);
                }
            }
            var response = await tcs.Task;
            if (!response.IsOk)
                throw new InvalidOperationException("RTSP " + request.Method + " failed: " + response.Command);
            return response;
        }

        /// <summary>
        /// The control URL of the first media in the SDP, absolute or relative to Content-Base (else the
        /// stream URL); the stream URL itself when the SDP names none.
        /// </summary>
        private static Uri TrackUri(Uri uri, RtspResponse describe)
        {
            var sdp = System.Text.Encoding.UTF8.GetString(describe.Data);
            var inMedia = false;
            foreach (var raw in sdp.Split('\n'))
            {
                var line = raw.Trim();
                if (line.StartsWith("m="))
                    inMedia = true;
                else if (inMedia && line.StartsWith("a=control:"))
                {
                    var control = line.Substring("a=control:".Length);
                    if (control == "*")
                        return uri;
                    if (Uri.TryCreate(control, UriKind.Absolute, out var absolute))
                        return absolute;
                    var baseUri = describe.Headers.TryGetValue("Content-Base", out var b) ? new Uri(b) : uri;
                    var text = baseUri.ToString();
                    return new Uri(text.EndsWith("/") ? text + control : text + "/" + control);
                }
            }
            return uri;
        }
    }
}
