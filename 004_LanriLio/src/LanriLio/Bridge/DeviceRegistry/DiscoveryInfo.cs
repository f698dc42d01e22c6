using LanriLio.Bridge.Protocols;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace LanriLio.Bridge.DeviceRegistry {
    /// <summary>
    /// Represents information about discovery of a device.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class DiscoveryInfo {
        /// <summary>
        /// Create new information record.
        /// </summary>
        /// <param name="bridgeId">ID of device discovering bridge</param>
        /// <param name="discoveryId">reported discovery ID</param>
        /// <param name="protocolId">protocol ID</param>
        public DiscoveryInfo(string bridgeId, string discoveryId, string protocolId) {
            this.BridgeId = bridgeId;
            this.DiscoveryId = discoveryId;
            this.ProtocolId = protocolId;
        }

        /// <summary>
        /// Create new information record.
        /// </summary>
        /// <param name="jsonObject">JSON serializable created by <see cref="ToJson"/> method.</param>
        public DiscoveryInfo(JObject jsonObject) {
            // Missing keys give null properties rather than an error, since the explicit string
            // cast of a null token yields null.
            BridgeId = (string)jsonObject["bridgeId"];
            DiscoveryId = (string)jsonObject["discoveryId"];
            ProtocolId = (string)jsonObject["protocolId"];
        }

        /// <summary>
        /// The ID of device discovering bridge.
        /// </summary>
        [JsonProperty("bridgeId")]
        public string BridgeId { get; private set; }

        /// <summary>
        /// The reported discovery ID.
        /// </summary>
        [JsonProperty("discoveryId")]
        public string DiscoveryId { get; private set; }

        /// <summary>
        /// Protocol ID.
        /// </summary>
        [JsonProperty("protocolId")]
        public string ProtocolId { get; private set; }

        /// <summary>
        /// Not marked JsonProperty, so silencing is never serialized and is lost across a ToJson
        /// round trip.
        /// </summary>
        public bool Silenced { get; set; }

        /// <summary>
        /// Convert the record to JObject.
        /// </summary>
        public virtual JObject ToJson() {
            var json = new JsonSerializer {
                NullValueHandling = NullValueHandling.Ignore
            };

            return JObject.FromObject(this, json);
        }
    }
}
