using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using static Talratix.Tests.RtspProxy.RtspRelayTests;

namespace Talratix.Tests.LanriLio
{
    /// <summary>
    /// The edge's relay commands: a proxy map names a camera (an RTSP peer of the test's own), a
    /// started proxy relays it through 005 to a viewer behind the relay the command names.
    /// </summary>
    public class MediaProxyTests : EdgeRun
    {
        const string MapId = "rtsp://localhost/proxy/cam1";
        const string Sdp = "v=0\r\nm=video 0 RTP/AVP 96\r\n";

        static string Key(int id) => ResourceStrings.Lookup(id);

        /// <summary>Sends a relay command from the edge and waits for its answer.</summary>
        JObject Ask(int type, string requestId, JObject data)
        {
            data["requestId"] = requestId;
            Send(Key(type), data);
            return (JObject)Receive(m => (string)m[global::LanriLio.Constants.Field_Data]?["responseId"] == requestId)[global::LanriLio.Constants.Field_Data];
        }

        [Fact]
        public async Task ProxyMapRelaysTheCameraToTheViewerUntilStopped()
        {
            using var camera = new CameraPeer(head => CameraPeer.Ok(head, "", head.StartsWith("DESCRIBE") ? Sdp : ""));
            var cameraUrl = $"rtsp://127.0.0.1:{camera.Port}/cam";
            Configure("token-m");
            Assert.Null(Ask(2241, "add", new JObject { [Key(9142)] = MapId, [Key(9148)] = cameraUrl })["error"]);

            using var viewer = new ViewerRelay();
            var accepting = Task.Run(viewer.AcceptAsync);
            Assert.Null(Ask(2191, "start", new JObject { [Key(1427)] = "viewer-1", [Key(9095)] = viewer.Uri.ToString(), [Key(9142)] = MapId })["error"]);
            await accepting.WaitAsync(HangGuard);

            var describe = await viewer.RequestAsync($"DESCRIBE {MapId} RTSP/1.0\r\nCSeq: 5\r\n\r\n");
            Assert.StartsWith("RTSP/1.0 200", describe);
            Assert.EndsWith("\r\n\r\n" + Sdp, describe);
            Assert.StartsWith($"DESCRIBE {cameraUrl} RTSP/1.0", await camera.NextRequestAsync(0));

            var closed = viewer.ReceiveAsync();
            Assert.Null(Ask(2237, "stop", new JObject { [Key(1427)] = "viewer-1" })["error"]);
            Assert.Null(await closed);
        }

        /// <summary>Removing a map stops every proxy on it, however many there are.</summary>
        [Fact]
        public async Task RemovingAMapStopsEveryProxyOnIt()
        {
            using var camera = new CameraPeer(head => CameraPeer.Ok(head, "", head.StartsWith("DESCRIBE") ? Sdp : ""));
            Configure("token-m");
            Assert.Null(Ask(2241, "add", new JObject { [Key(9142)] = MapId, [Key(9148)] = $"rtsp://127.0.0.1:{camera.Port}/cam" })["error"]);

            using var first = new ViewerRelay();
            using var second = new ViewerRelay();
            foreach (var (viewer, name) in new[] { (first, "viewer-1"), (second, "viewer-2") })
            {
                var accepting = Task.Run(viewer.AcceptAsync);
                Assert.Null(Ask(2191, "start-" + name, new JObject { [Key(1427)] = name, [Key(9095)] = viewer.Uri.ToString(), [Key(9142)] = MapId })["error"]);
                await accepting.WaitAsync(HangGuard);
            }

            Assert.Null(Ask(2292, "remove", new JObject { [Key(9142)] = MapId })["error"]);
            Assert.Null(await first.ReceiveAsync());
            Assert.Null(await second.ReceiveAsync());
        }

        /// <summary>A map is found by its id until removed or until the proxy device is disabled; a second map of the same id and a proxy on an unknown map are refused.</summary>
        [Fact]
        public async Task ProxyMapsAreKeptByIdAndRefusedTwice()
        {
            Configure("token-m");
            var map = new JObject { [Key(9142)] = MapId, [Key(9148)] = "rtsp://127.0.0.1:1/cam" };
            Assert.Null(Ask(2241, "add-1", (JObject)map.DeepClone())["error"]);
            Assert.NotNull(Ask(2241, "add-2", (JObject)map.DeepClone())["error"]);
            Assert.Equal("rtsp://127.0.0.1:1/cam", (string)Ask(2258, "get-1", new JObject { [Key(9142)] = MapId })[Key(9148)]);
            Assert.NotNull(Ask(2191, "start", new JObject { [Key(1427)] = "v", [Key(9095)] = "ws://127.0.0.1:1/relay", [Key(9142)] = "rtsp://localhost/other" })["error"]);

            Assert.Null(Ask(2292, "remove", new JObject { [Key(9142)] = MapId })["error"]);
            Assert.NotNull(Ask(2258, "get-2", new JObject { [Key(9142)] = MapId })["error"]);

            Assert.Null(Ask(2241, "add-3", (JObject)map.DeepClone())["error"]);
            await Host.Router.RouteAsync(ChannelRouter.ChannelType.Bridge, new DisableProxyDeviceCommand(BridgeId, "media"));
            Assert.NotNull(Ask(2258, "get-3", new JObject { [Key(9142)] = MapId })["error"]);
        }
    }
}
