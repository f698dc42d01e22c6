/*
 * Describes a device found by a local scan, with each field serialized under the name given by its
 * JsonProperty attribute. ToJson serializes the object itself and drops every null field, so only
 * the attributes that are set reach the JSON. Metric starts at 100 unless it is set.
 */
using System;

using LanriLio.Bridge.DeviceRegistry;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanriLio.Bridge.Protocols {
    internal class LocalDiscoveryInfo : DiscoveryInfo {
        [JsonProperty("name")]
        public String Name;
        [JsonProperty("manufacturer")]
        public String Manufacturer;
        [JsonProperty("model")]
        public String Model;
        [JsonProperty("modelNumber")]
        public String ModelNumber;
        [JsonProperty("hwId")]
        public SortedJsonObject HwId;
        [JsonProperty("protocolInfo")]
        public JObject ProtocolInfo;
        [JsonProperty("range")]
        public RegistryDevice.Range Range;
        /// <summary>
        /// Metric is a value type, so the null filter never drops it; it always appears, with 100
        /// by default.
        /// </summary>
        [JsonProperty("metric")]
        public Int64 Metric = 100;

        public LocalDiscoveryInfo(String bridgeId, String discoveryId, String protocolId) : base(bridgeId, discoveryId, protocolId) { }

        public override JObject ToJson() {
            return JObject.FromObject(
                this,
                new JsonSerializer() {
                    NullValueHandling = NullValueHandling.Ignore
                }
            );
        }
    }
}
