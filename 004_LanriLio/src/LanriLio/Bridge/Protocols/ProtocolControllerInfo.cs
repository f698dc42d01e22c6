/*
 * Holds one controller's name and activity state for JSON output; HwId is excluded from
 * serialization and appears only in the ToString text.
 */
using System;

using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols {
    internal sealed class ProtocolControllerInfo {
        [JsonIgnore]
        public String HwId;

        [JsonProperty("name")]
        public String Name;

        [JsonProperty("status")]
        public ActivityState Status;

        override public string ToString() {
            return String.Format(
                "{0}, _name: {1}, _status: {2} }}",
                HwId, Name, Status
            );
        }
    }
}
