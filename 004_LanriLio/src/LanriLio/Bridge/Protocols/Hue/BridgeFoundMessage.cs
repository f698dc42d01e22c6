/*
 * Builds an event announcing a discovered Hue bridge. The constructor copies the bridge's id and
 * name, and ToJson nests them with the fixed "bridgeFound" type inside the base event JSON.
 */
using LanriLio.Bridge;
using LanriLio.Bridge.Protocols.Hue;

namespace LanriLio.Bridge.Protocols.Hue {
    internal sealed class BridgeFoundMessage : ProtocolUpdateEvent {
        [Newtonsoft.Json.JsonProperty("type")]
        public readonly string HueType;

        [Newtonsoft.Json.JsonProperty("hueBridgeId")]
        public string HueBridgeId { get; set; }

        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }

        public BridgeFoundMessage(HueProtocol protocol, HueBridge bridge) : base(protocol) {
            HueType = "bridgeFound";
            HueBridgeId = bridge.BridgeId;
            Name = bridge.Name;
        }

        protected override Newtonsoft.Json.Linq.JObject ToJson() {
            var message = new Newtonsoft.Json.Linq.JObject {
                ["type"] = HueType,
                ["hueBridgeId"] = HueBridgeId,
                ["name"] = Name,
            };

            var retVal = base.ToJson();
            // The base JSON must already contain a "bridge" object, because the Hue fields are
            // placed under its "payload" key.
            retVal["bridge"]["payload"] = message;

            return retVal;
        }
    }
}
