/*
 * Holds a light's state as read from or written to JSON, with each key bound to its property by a
 * JsonProperty name.
 */
using System;
using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model {
    [Serializable]
    class LightState {
        /// <summary>
        /// Every value type is nullable, so a key missing from the parsed JSON stays null instead
        /// of reading as false or zero.
        /// </summary>
        [JsonProperty(PropertyName = "reachable")]
        public bool? Reachable { get; set; }
        [JsonProperty(PropertyName = "alert")]
        public string Alert { get; set; }
        [JsonProperty(PropertyName = "bri")]
        public int? Brightness { get; set; }
        [JsonProperty(PropertyName = "colormode")]
        public string ColorMode { get; set; }
        [JsonProperty(PropertyName = "ct")]
        public int? ColorTemperature { get; set; }
        [JsonProperty(PropertyName = "effect")]
        public string Effect { get; set; }
        [JsonProperty(PropertyName = "hue")]
        public int? Hue { get; set; }
        [JsonProperty(PropertyName = "on")]
        public bool? On { get; set; }
        [JsonProperty(PropertyName = "sat")]
        public int? Saturation { get; set; }
        [JsonProperty(PropertyName = "transitiontime")]
        public int? TransitionTime { get; set; }
        /// <summary>
        /// The color point is kept as an array, which stays null when the key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "xy")]
        public float[] XY { get; set; }
    }
}
