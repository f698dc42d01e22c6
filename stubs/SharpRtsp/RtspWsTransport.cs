// Replaces Rtsp.RtspWsTransport of the SharpRTSP fork: RTSP carried over a WebSocket to a relay, which joins
// the remote viewer. It connects to relayUri/id; the access token travels in the subprotocol header after
// "access_token" (as the bridge's own WebSocket does), and a base64 PKCS#12 pfx (password: the token), if
// given, is the client certificate on wss. Each RTSP message or interleaved chunk is one binary frame.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using WebSocketSharp;

namespace Rtsp
{
    public class RtspWsTransport : IRtspTransport
    {
        private readonly string url;
        private readonly string pfx;
        private readonly string accessToken;
        private readonly RtspUtils.LogDebug logger;
        private WebSocket socket;
        private FrameStream stream;

        public RtspWsTransport(string relayUrl, string id, string pfx, string accessToken, RtspUtils.LogDebug logger)
        {
            url = relayUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(id);
            this.pfx = pfx;
            this.accessToken = accessToken;
            this.logger = logger;
            Connect();
        }

        private void Connect()
        {
            socket = string.IsNullOrEmpty(accessToken) ? new WebSocket(url) : new WebSocket(url, "access_token", accessToken);
            if (socket.IsSecure && !string.IsNullOrEmpty(pfx))
            {
                var certificates = new X509Certificate2Collection();
                certificates.Import(Convert.FromBase64String(pfx), accessToken, X509KeyStorageFlags.DefaultKeySet);
                socket.SslConfiguration.ClientCertificates = certificates;
            }
            var frames = new BlockingCollection<byte[]>();
            stream = new FrameStream(socket, frames);
            socket.OnMessage += (s, e) => frames.Add(e.IsBinary ? e.RawData : Encoding.UTF8.GetBytes(e.Data));
            socket.OnClose += (s, e) => frames.CompleteAdding();
            socket.OnError += (s, e) => logger("RtspWsTransport error: {0}", e.Message);
            socket.Connect();
            if (socket.ReadyState != WebSocketState.Open)
                throw new IOException("Unable to connect to the relay at " + url);
        }

        public Stream GetStream() => stream;

        public string RemoteAddress => socket.Url.Host + ":" + socket.Url.Port;

        public bool Connected => socket.ReadyState == WebSocketState.Open;

        public void Close() => socket.Close();

        public void Reconnect()
        {
            Close();
            Connect();
        }

        /// <summary>Reads the received frames as one byte stream; each write is sent as one frame.</summary>
        private class FrameStream : Stream
        {
            private readonly WebSocket socket;
            private readonly BlockingCollection<byte[]> frames;
            private byte[] current = new byte[0];
            private int offset;

            public FrameStream(WebSocket socket, BlockingCollection<byte[]> frames)
            {
                this.socket = socket;
                this.frames = frames;
            }

            public override int Read(byte[] buffer, int bufferOffset, int count)
            {
                while (offset == current.Length)
                {
                    if (!frames.TryTake(out var frame, -1))
                        return 0;
                    current = frame;
                    offset = 0;
                }
                var n = Math.Min(count, current.Length - offset);
                Array.Copy(current, offset, buffer, bufferOffset, n);
                offset += n;
                return n;
            }

            public override void Write(byte[] buffer, int bufferOffset, int count)
            {
                var frame = new byte[count];
                Array.Copy(buffer, bufferOffset, frame, 0, count);
                socket.Send(frame);
            }

            public override void Flush() { }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override long Seek(long o, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
