/*
 * Models for devices returned as JSON: GenericDevice holds the shared identity fields, and Light
 * adds the luminaire id plus state and capabilities objects. Each JsonProperty gives the lowercase
 * key that the JSON uses, so the C# property names can differ from it in case and spelling.
 */
using System;
using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model
{
    [Serializable]
    internal class GenericDevice
    {
        [JsonProperty(PropertyName = "id")] public string Id { get; set; }

        [JsonProperty(PropertyName = "name")] public string Name { get; set; }

        [JsonProperty(PropertyName = "type")] public string Type { get; set; }

        [JsonProperty(PropertyName = "modelid")]
        public string ModelId { get; set; }

        [JsonProperty(PropertyName = "manufacturername")]
        public string ManufacturerName { get; set; }

        [JsonProperty(PropertyName = "uniqueid")]
        public string UniqueId { get; set; }

        [JsonProperty(PropertyName = "swversion")]
        public string SwVersion { get; set; }

        [JsonProperty(PropertyName = "productname")]
        public string ProductName { get; set; }
    }

    [Serializable]
    internal class Light : GenericDevice
    {
        /// <summary>
        /// This key keeps a capital I. Newtonsoft tries an exact match first and then ignores case,
        /// so an all-lowercase key still binds.
        /// </summary>
        [JsonProperty(PropertyName = "luminaireuniqueId")]
        public string LuminaireUniqueId { get; set; }

        [JsonProperty(PropertyName = "state")]
        public LightState State { get; set; }

        [JsonProperty(PropertyName = "capabilities")]
        public LightCapabilities Capabilities { get; set; }
    }
}
