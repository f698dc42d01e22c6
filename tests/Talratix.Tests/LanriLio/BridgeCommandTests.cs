using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    /// <summary>
    /// The edge's requests of the protocol bridge and of discovery reach their handlers, and each
    /// answer comes back to the edge over its session under the answer type ServiceHost pairs with
    /// the request.
    /// </summary>
    public class BridgeCommandTests : EdgeRun
    {
        static readonly string Data = global::LanriLio.Constants.Field_Data;
        static readonly string Lan = global::LanriLio.Bridge.ProtocolIds.LAN;

        /// <summary>Sends a request from the edge and waits for the bridge's answer to it.</summary>
        JObject Ask(int type, int answerType, string requestId, JObject data)
        {
            data["requestId"] = requestId;
            Send(ResourceStrings.Lookup(type), data);
            JObject answer = Receive(m => (string)m[Data]?["responseId"] == requestId);
            Assert.Equal(ResourceStrings.Lookup(answerType), (string)answer["type"]);
            Assert.Equal("edge", (string)answer["dst"]);
            return (JObject)answer[Data];
        }

        /// <summary>
        /// Protocol info lists the bridge's protocols; configuring a protocol the bridge does not
        /// have is answered with an error.
        /// </summary>
        [Fact]
        public void ProtocolBridgeAnswersTheEdge()
        {
            Configure("t1");

            JObject info = Ask(2105, 3919, "info-1", new JObject());
            Assert.NotNull(info["protocolInfo"][Lan]);
            Assert.Null(info["error"]);

            JObject configure = Ask(2128, 3939, "configure-1", new JObject { ["protocolId"] = "none", ["config"] = new JObject() });
            Assert.NotNull(configure["error"]);
        }

        /// <summary>
        /// Discovery on answers with the peripherals found so far (a list, empty here); the
        /// controller devices report answers with the devices the named protocol's controller holds.
        /// </summary>
        [Fact]
        public void DiscoveryAnswersTheEdge()
        {
            Configure("t1");

            JObject discovery = Ask(2286, 3902, "discovery-1", new JObject { ["UID"] = "u1" });
            Assert.IsType<JArray>(discovery["discoveredPeripherals"]);

            JObject report = Ask(2691, 467, "report-1", new JObject { ["discoveryId"] = "d1", ["protocolType"] = Lan, ["protocolState"] = "c1" });
            Assert.IsType<JArray>(report["devices"]);
        }
    }
}
