/*
 * Builds an event reporting a token received for a Hue bridge, together with whether that token is
 * valid. The constructor stores the values. ToJson writes them with the fixed "hueTokenReceived"
 * type into the "payload" of the "bridge" object that the base event JSON provides.
 */
using LanriLio.Bridge;
using LanriLio.Bridge.Protocols.Hue;

namespace LanriLio.Bridge.Protocols.Hue {
    internal sealed class TokenUpdateMessage : ProtocolUpdateEvent {
        [Newtonsoft.Json.JsonProperty("hueBridgeId")]
        public string HueBridgeId { get; set; }

        [Newtonsoft.Json.JsonProperty("token")]
        public string Token { get; set; }

        [Newtonsoft.Json.JsonProperty("isValid")]
        public bool IsValid { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public readonly string HueType = "hueTokenReceived";

        public TokenUpdateMessage(HueProtocol protocol, bool isValid, string hueBridgeId, string token) : base(protocol) {
            HueBridgeId = hueBridgeId;
            Token = token;
            IsValid = isValid;
        }

        protected override Newtonsoft.Json.Linq.JObject ToJson() {
            var message = new Newtonsoft.Json.Linq.JObject {
                ["type"] = HueType,
                ["hueBridgeId"] = HueBridgeId,
                ["token"] = Token,
                ["isValid"] = IsValid,
            };

            var retVal = base.ToJson();
            // The base JSON must already hold a "bridge" object, and any payload already set there
            // is replaced.
            retVal["bridge"]["payload"] = message;

            return retVal;
        }
    }
}
