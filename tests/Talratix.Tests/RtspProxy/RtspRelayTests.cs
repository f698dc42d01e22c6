using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RtspProxy;
using Xunit;

namespace Talratix.Tests.RtspProxy
{
    /// <summary>
    /// The relay between a camera (an RTSP peer on 127.0.0.1 that the test runs) and a viewer reached
    /// through a WebSocket relay (also run by the test).
    /// </summary>
    public class RtspRelayTests
    {
        const string ProxyUrl = "rtsp://localhost/proxy/cam1";
        const string Sdp = "v=0\r\nm=video 0 RTP/AVP 96\r\na=control:trackID=1\r\n";

        [Fact]
        public async Task RelaysCameraStreamToViewerWithCameraUrlsAndViewerCSeqs()
        {
            using var media = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var mediaPort = ((IPEndPoint)media.Client.LocalEndPoint).Port;
            using var camera = new CameraPeer(head => head.StartsWith("DESCRIBE")
                ? CameraPeer.Ok(head, "Content-Base: rtsp://camera/cam/\r\n", Sdp)
                : head.StartsWith("SETUP")
                ? CameraPeer.Ok(head, $"Transport: {CameraPeer.Header(head, "Transport")};server_port={mediaPort}-{mediaPort + 1};ssrc=1A2B\r\nSession: 4242;timeout=60\r\n")
                : CameraPeer.Ok(head, ""));
            var cameraUrl = $"rtsp://127.0.0.1:{camera.Port}/cam";
            var (server, viewer) = await StartAsync(new Uri(cameraUrl));
            using (viewer)
            {
                var options = await viewer.RequestAsync($"OPTIONS {ProxyUrl} RTSP/1.0\r\nCSeq: 7\r\n\r\n");
                Assert.StartsWith("RTSP/1.0 200", options);
                Assert.Equal("7", CameraPeer.Header(options, "CSeq"));

                var describe = await viewer.RequestAsync($"DESCRIBE {ProxyUrl} RTSP/1.0\r\nCSeq: 8\r\n\r\n");
                Assert.Equal("8", CameraPeer.Header(describe, "CSeq"));
                Assert.Equal(ProxyUrl + "/", CameraPeer.Header(describe, "Content-Base"));
                Assert.EndsWith("\r\n\r\n" + Sdp, describe);

                var setup = await viewer.RequestAsync($"SETUP {ProxyUrl}/trackID=1 RTSP/1.0\r\nCSeq: 9\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n");
                Assert.Equal("9", CameraPeer.Header(setup, "CSeq"));
                Assert.Equal("RTP/AVP/TCP;unicast;interleaved=0-1;ssrc=1A2B", CameraPeer.Header(setup, "Transport"));
                Assert.StartsWith("4242", CameraPeer.Header(setup, "Session"));

                var play = await viewer.RequestAsync($"PLAY {ProxyUrl}/ RTSP/1.0\r\nCSeq: 10\r\nSession: 4242\r\n\r\n");
                Assert.StartsWith("RTSP/1.0 200", play);
                Assert.Equal("10", CameraPeer.Header(play, "CSeq"));

                // The camera saw its own URLs, and UDP client ports of the proxy in SETUP.
                var seen = camera.Requests.Select(r => r.Split('\n')[0]).ToArray();
                Assert.Equal(new[] { $"OPTIONS {cameraUrl} RTSP/1.0", $"DESCRIBE {cameraUrl} RTSP/1.0", $"SETUP {cameraUrl}/trackID=1 RTSP/1.0", $"PLAY {cameraUrl}/ RTSP/1.0" }, seen);
                var clientPorts = CameraPeer.Header(camera.Requests[2], "Transport").Split("client_port=")[1].Split('-').Select(int.Parse).ToArray();

                // Camera RTP to the proxy's UDP port reaches the viewer on interleaved channel 0, and back.
                media.Send(new byte[] { 0x80, 96, 0, 1 }, 4, new IPEndPoint(IPAddress.Loopback, clientPorts[0]));
                Assert.Equal(new byte[] { (byte)'$', 0, 0, 4, 0x80, 96, 0, 1 }, await viewer.ReceiveAsync());
                await viewer.SendAsync(new byte[] { (byte)'$', 0, 0, 2, 0x81, 0xC9 });
                var back = await media.ReceiveAsync(Timeout());
                Assert.Equal(new byte[] { 0x81, 0xC9 }, back.Buffer);

                // Stopping the server stops the camera side too: TEARDOWN upstream, the viewer is let go.
                var closed = viewer.ReceiveAsync();
                server.Stop(true);
                Assert.Null(await closed);
                Assert.StartsWith($"TEARDOWN {cameraUrl} RTSP/1.0", await camera.NextRequestAsync(4));
            }
        }

        [Theory]
        [InlineData("secret", true)]
        [InlineData("wrong", false)]
        public async Task AnswersDigestChallengeAndEndsSessionWhenCredentialsAreRejected(string password, bool accepted)
        {
            const string nonce = "0a1b2c";
            string cameraUrl = null;
            using var camera = new CameraPeer(head =>
            {
                var expected = Md5(Md5("user:cam:secret") + ":" + nonce + ":" + Md5("DESCRIBE:" + cameraUrl));
                return CameraPeer.Header(head, "Authorization")?.Contains($"response=\"{expected}\"") == true || !head.StartsWith("DESCRIBE")
                    ? CameraPeer.Ok(head, "", Sdp)
                    : $"RTSP/1.0 401 Unauthorized\r\nCSeq: {CameraPeer.Header(head, "CSeq")}\r\nWWW-Authenticate: Digest realm=\"cam\", nonce=\"{nonce}\"\r\n\r\n";
            });
            cameraUrl = $"rtsp://127.0.0.1:{camera.Port}/cam";
            var (server, viewer) = await StartAsync(new Uri($"rtsp://user:{password}@127.0.0.1:{camera.Port}/cam"));
            using (viewer)
            {
                await viewer.SendAsync(Encoding.ASCII.GetBytes($"DESCRIBE {ProxyUrl} RTSP/1.0\r\nCSeq: 3\r\n\r\n"));
                var reply = await viewer.ReceiveAsync();
                if (accepted)
                {
                    Assert.StartsWith("RTSP/1.0 200 OK\r\nCSeq: 3", Encoding.ASCII.GetString(reply));
                    var closed = viewer.ReceiveAsync();
                    server.Stop(true);
                    Assert.Null(await closed);
                }
                else
                {
                    Assert.Null(reply);
                }
                Assert.DoesNotContain("user", camera.Requests[0].Split('\n')[0]);
            }
        }

        [Fact]
        public async Task ACameraErrorThatIsNoChallengeEndsTheSessionWithoutResending()
        {
            using var camera = new CameraPeer(head => head.StartsWith("DESCRIBE")
                ? $"RTSP/1.0 404 Not Found\r\nCSeq: {CameraPeer.Header(head, "CSeq")}\r\n\r\n"
                : CameraPeer.Ok(head, ""));
            var cameraUrl = $"rtsp://127.0.0.1:{camera.Port}/cam";
            var (_, viewer) = await StartAsync(new Uri(cameraUrl));
            using (viewer)
            {
                await viewer.SendAsync(Encoding.ASCII.GetBytes($"DESCRIBE {ProxyUrl} RTSP/1.0\r\nCSeq: 3\r\n\r\n"));
                Assert.Null(await viewer.ReceiveAsync());
                Assert.StartsWith($"TEARDOWN {cameraUrl} RTSP/1.0", await camera.NextRequestAsync(1));
            }
        }

        static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));

        static void Log(string format, params object[] args) { }

        static CancellationToken Timeout() => new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;

        static async Task<(RtspServer, ViewerRelay)> StartAsync(Uri cameraUri)
        {
            var client = new RtspClient(cameraUri, Log, 40000, 41000);
            Assert.True(client.Connect());
            var viewer = new ViewerRelay();
            var server = new RtspServer(client, viewer.Uri, "cam1", Log, 40000, 41000);
            var accepting = Task.Run(viewer.AcceptAsync);
            server.StartListen(null, "token");
            await accepting.WaitAsync(TimeSpan.FromSeconds(10));
            return (server, viewer);
        }

        /// <summary>A camera: answers each RTSP request on one TCP connection with what the test gives.</summary>
        internal sealed class CameraPeer : IDisposable
        {
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Requests = new List<string>();
            readonly SemaphoreSlim received = new SemaphoreSlim(0);

            public CameraPeer(Func<string, string> answer)
            {
                listener.Start();
                Task.Run(() => ServeAsync(answer));
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public static string Ok(string head, string headers, string body = "") =>
                $"RTSP/1.0 200 OK\r\nCSeq: {Header(head, "CSeq")}\r\n{headers}Content-Length: {body.Length}\r\n\r\n{body}";

            public static string Header(string message, string name) => message.Split('\n')
                .Where(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
                .Select(l => l.Substring(name.Length + 1).Trim()).FirstOrDefault();

            public async Task<string> NextRequestAsync(int index)
            {
                while (Requests.Count <= index)
                    Assert.True(await received.WaitAsync(TimeSpan.FromSeconds(10)));
                return Requests[index];
            }

            async Task ServeAsync(Func<string, string> answer)
            {
                using var tcp = await listener.AcceptTcpClientAsync();
                var stream = tcp.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                while (true)
                {
                    var head = new StringBuilder();
                    for (string line; !string.IsNullOrEmpty(line = await reader.ReadLineAsync());)
                        head.Append(line).Append('\n');
                    if (head.Length == 0)
                        return;
                    lock (Requests)
                        Requests.Add(head.ToString());
                    received.Release();
                    var reply = Encoding.ASCII.GetBytes(answer(head.ToString()));
                    await stream.WriteAsync(reply);
                }
            }

            public void Dispose() => listener.Stop();
        }

        /// <summary>The relay the proxy connects to by WebSocket, standing for the remote viewer.</summary>
        internal sealed class ViewerRelay : IDisposable
        {
            readonly HttpListener http = new HttpListener();
            WebSocket socket;

            public ViewerRelay()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                http.Prefixes.Add($"http://127.0.0.1:{port}/relay/");
                http.Start();
                Uri = new Uri($"ws://127.0.0.1:{port}/relay");
            }

            public Uri Uri { get; }

            public async Task AcceptAsync()
            {
                var context = await http.GetContextAsync();
                socket = (await context.AcceptWebSocketAsync("access_token")).WebSocket;
            }

            public Task SendAsync(byte[] frame) => socket.SendAsync(frame, WebSocketMessageType.Binary, true, Timeout());

            /// <summary>One frame, or null once the proxy has closed the connection.</summary>
            public async Task<byte[]> ReceiveAsync()
            {
                var buffer = new byte[65536];
                var count = 0;
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), Timeout());
                    count += result.Count;
                } while (!result.EndOfMessage);
                if (result.MessageType != WebSocketMessageType.Close)
                    return buffer.Take(count).ToArray();
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, Timeout());
                return null;
            }

            public async Task<string> RequestAsync(string request)
            {
                await SendAsync(Encoding.ASCII.GetBytes(request));
                return Encoding.ASCII.GetString(await ReceiveAsync());
            }

            public void Dispose() => http.Close();
        }
    }
}
