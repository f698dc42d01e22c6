/*
 * Holds the bridge's record of one registry device: its IDs, when it was last seen, its signal
 * range and its hardware ID. The class opts in to serialization, so ToJson outputs only members
 * marked JsonProperty. The signal range is kept by a per-device RangeManager, which also decides
 * when a range is worth reporting.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using LanriLio.Bridge.Protocols;

namespace LanriLio.Bridge.DeviceRegistry {
    [JsonObject(MemberSerialization.OptIn)]
    class RegistryDevice {
        public RegistryDevice() { }

        /// <summary>
        /// Each device owns its own RangeManager, so the reported range and report time are tracked
        /// per device.
        /// </summary>
        private RangeManager rangeManager = new RangeManager(); 

        [JsonProperty("discoveryId")]
        public string DiscoveryId { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("protocolId")]
        public string ProtocolId { get; set; }

        public DateTimeOffset LastSeen { get; set; }
        /// <summary>
        /// Computed from the current time on each read, so every serialization gives a fresh value:
        /// a device last seen 90 seconds ago yields 90, and an unset LastSeen gives the span since
        /// DateTimeOffset.MinValue.
        /// </summary>
        [JsonProperty("secondsSinceSeen")]
        public double SecondsSinceSeen {
            get {
                DateTimeOffset now = DateTimeOffset.Now;
                TimeSpan d = now.Subtract(this.LastSeen);
                return d.TotalSeconds;
            }
        }

        /// <summary>
        /// The members run from Unknown at 0 to Near at 4, and RangeManager compares these numeric
        /// values, so reordering them changes which range changes get reported.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Range {
            [System.Runtime.Serialization.EnumMemberAttribute(Value = "unknown")]
            Unknown,
            [System.Runtime.Serialization.EnumMemberAttribute(Value = "unreachable")]
            Unreachable,
            [System.Runtime.Serialization.EnumMemberAttribute(Value = "far")]
            Far,
            [System.Runtime.Serialization.EnumMemberAttribute(Value = "medium")]
            Medium,
            [System.Runtime.Serialization.EnumMemberAttribute(Value = "near")]
            Near
        }

        [JsonProperty("range")]
        public Range SignalRange {
            get {return rangeManager.SignalRange;}
            set { rangeManager.SetRange(value); }
        }

        /// <summary>
        /// Not a plain getter: when it returns a range, it also updates the RangeManager's reported
        /// range and timestamp.
        /// </summary>
        public Range? GetRangeToReport(Config config) {
            return rangeManager.GetRangeToReport(config);
        }

        public string BridgeId { get; set; }

        private SortedJsonObject hwId;
        public SortedJsonObject HwId {
            get => hwId;
            set {
                hwId = value;
                // Signature is rebuilt whenever HwId is assigned, copying only the sign and nonce
                // entries; assigning null clears it.
                Signature = value != null ? new SortedJsonObject {
                    ["sign"] = value["sign"],
                    ["nonce"] = value["nonce"]
                } : null;
            }
        }

        public SortedJsonObject Signature { get; private set; }

        public DiscoveryInfo DiscoveryInfo { get; set; }
        
        /// <summary>
        /// BridgeId, LastSeen, HwId, Signature and DiscoveryInfo have no JsonProperty, so they are
        /// absent from the output.
        /// </summary>
        public JObject ToJson() {
            var json = new JsonSerializer {
                NullValueHandling = NullValueHandling.Ignore
            };

            return JObject.FromObject(this, json);
        }
    }
}
