/*
 * Plain holder for a bridge's config that HueBridge fills by deserializing JSON with Newtonsoft.
 * There are no JsonProperty names, so keys such as bridgeid match these properties through
 * Newtonsoft's case-insensitive fallback.
 */
using System;

namespace LanriLio.Bridge.Protocols.Hue.Lib.Model
{
    [Serializable]
    internal class BridgeConfig
    {
        public string Name { get; set; }
        public string Mac { get; set; }
        public string BridgeId { get; set; }
        public string ModelId { get; set; }
        public string SwVersion { get; set; }
        public Version ApiVersion { get; set; }
        public bool FactoryNew { get; set; }
        public string ReplacesBridgeId { get; set; }
        public string StarterKitId { get; set; }
        public string DataStoreVersion { get; set; }
    }
}
