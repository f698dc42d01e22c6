using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The dashboard's video widget: its camera is a device on the home map's bridge, whose private address the cloud maps.
    /// </summary>
    [Collection("AppContext")]
    public class VideoDisplayTests : DetailRun
    {
        public VideoDisplayTests() : base(bridge: true)
        {
        }

        [Fact]
        public void VideoWidgetPlaysItsRtspAddressUntilStopped()
        {
            using var camera = new Camera();
            // The cloud's proxy map answers with the camera's loopback address, which is what the
            // player must open.
            Data["ws:getProxyMapCommand"] = new JObject { ["privateURL"] = "rtsp://127.0.0.1:" + camera.Port + "/cam" };
            Run("tap card_view 0", "1 \"Camera\"");
            Assert.Contains("image cp_icon_play_arrow", Phone.Run("tab 1 1"));

            Phone.Run("tap control_panel_video_display_playerButton");
            // The app asks for the camera's public URL and plays the private one the answer maps
            // it to.
            Assert.Contains("\"publicURL\":\"rtsp://camera.local/cam\"", Sent("getProxyMapCommand"));
            Assert.Contains("image cp_icon_stop", ShowUntil("image cp_icon_stop"));
            // Saw waits up to 30 s, because the player talks to the camera on another thread.
            Assert.True(camera.Saw("PLAY rtsp://127.0.0.1:" + camera.Port + "/cam"));

            Run("tap control_panel_video_display_playerButton", "image cp_icon_play_arrow");
            Assert.True(camera.Saw("TEARDOWN"));
        }

        /// <summary>A camera on 127.0.0.1: answers each RTSP request of one viewer with 200 and keeps the request lines.</summary>
        sealed class Camera : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Port reads back.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly List<string> requests = new List<string>();

            public Camera()
            {
                listener.Start();
                Task.Run(ServeAsync);
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public bool Saw(string start)
            {
                var waited = System.Diagnostics.Stopwatch.StartNew();
                while (waited.Elapsed < TimeSpan.FromSeconds(30))
                {
                    // The lock is needed because ServeAsync adds request lines from another
                    // thread.
                    lock (requests)
                        if (requests.Exists(r => r.StartsWith(start)))
                            return true;
                    System.Threading.Thread.Sleep(50);
                }
                return false;
            }

            async Task ServeAsync()
            {
                // Only one connection is accepted, so only one viewer is served.
                using var tcp = await listener.AcceptTcpClientAsync();
                var stream = tcp.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                for (string line; (line = await reader.ReadLineAsync()) != null;)
                {
                    var cseq = "";
                    // Headers run until the blank line. CSeq is echoed back, because RTSP replies
                    // must carry the request's CSeq.
                    for (string header; !string.IsNullOrEmpty(header = await reader.ReadLineAsync());)
                        if (header.StartsWith("CSeq:"))
                            cseq = header.Substring(5).Trim();
                    lock (requests)
                        requests.Add(line);
                    // Only DESCRIBE gets a body: one video track that SETUP can address as
                    // trackID=0.
                    var sdp = line.StartsWith("DESCRIBE") ? "v=0\r\nm=video 0 RTP/AVP 96\r\na=control:trackID=0\r\n" : "";
                    // The text is ASCII, so sdp.Length is also its byte count for Content-Length.
                    var reply = $"RTSP/1.0 200 OK\r\nCSeq: {cseq}\r\nSession: 7\r\nContent-Length: {sdp.Length}\r\n\r\n{sdp}";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(reply));
                }
            }

            /// <summary>
            /// Stopping the listener closes the socket that ServeAsync's pending accept waits on.
            /// </summary>
            public void Dispose() => listener.Stop();
        }
    }
}
