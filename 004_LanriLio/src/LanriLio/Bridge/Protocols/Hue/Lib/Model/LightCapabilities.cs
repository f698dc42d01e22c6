/*
 * Models a JSON object whose "control" member carries a color gamut type string, bound through
 * Json.NET property names.
 */
using System;
using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model {
    [Serializable]
    class LightCapabilities {
        [JsonProperty(PropertyName = "control")]
        public LightControl Control { get; set; }
    }

    [Serializable]
    class LightControl {
        [JsonProperty(PropertyName = "colorgamuttype")]
        public string ColorGamutType { get; set; }
    }
}
