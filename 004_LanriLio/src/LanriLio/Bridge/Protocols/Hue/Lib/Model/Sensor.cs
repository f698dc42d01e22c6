/*
 * Models a sensor as a GenericDevice with two JSON-bound parts: a state object of readings and
 * button events, and a config object of settings. Each part binds its keys by JsonProperty name.
 * Every value-type field is nullable, so readings a given sensor does not report stay null.
 */
using System;
using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model {
    [Serializable]
    class Sensor : GenericDevice {
        [JsonProperty(PropertyName = "state")]
        public SensorState State { get; set; }
        [JsonProperty(PropertyName = "config")]
        public SensorConfig Config { get; set; }
    }

    [Serializable]
    class SensorState {
        /// <summary>
        /// The timestamp is kept as the raw JSON string, and nothing here parses it into a date.
        /// </summary>
        [JsonProperty(PropertyName = "lastupdated")]
        public string LastUpdate { get; set; }
        [JsonProperty(PropertyName = "buttonevent")]
        public int? ButtonEvent { get; set; }
        [JsonProperty(PropertyName = "dark")]
        public bool? Dark { get; set; }
        [JsonProperty(PropertyName = "daylight")]
        public bool? Daylight { get; set; }
        [JsonProperty(PropertyName = "lightlevel")]
        public int? LightLevel { get; set; }
        [JsonProperty(PropertyName = "presence")]
        public bool? Presence { get; set; }
        [JsonProperty(PropertyName = "temperature")]
        public int? Temperature { get; set; }
    }

    /// <summary>
    /// These settings are kept apart from the SensorState readings. Reachable, Alert and On reuse
    /// LightState's key names but are separate properties of this class.
    /// </summary>
    [Serializable]
    class SensorConfig {
        [JsonProperty(PropertyName = "reachable")]
        public bool? Reachable { get; set; }
        [JsonProperty(PropertyName = "alert")]
        public string Alert { get; set; }
        [JsonProperty(PropertyName = "ledindication")]
        public bool? LEDIndication { get; set; }
        [JsonProperty(PropertyName = "on")]
        public bool? On { get; set; }
        [JsonProperty(PropertyName = "usertest")]
        public bool? UserTest { get; set; }
        [JsonProperty(PropertyName = "battery")]
        public int? Battery { get; set; }
        /// <summary>
        /// The attribute fixes the JSON keys, so renaming these properties leaves the wire names
        /// unchanged.
        /// </summary>
        [JsonProperty(PropertyName = "tholddark")]
        public int? DarkThreshold { get; set; }
        [JsonProperty(PropertyName = "tholdoffset")]
        public int? ThresholdOffset { get; set; }
        [JsonProperty(PropertyName = "sensitivity")]
        public int? Sensitivity { get; set; }
        [JsonProperty(PropertyName = "sensitivitymax")]
        public int? SensitivityMax { get; set; }
    }
}
