using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    /// <summary>
    /// Discovery and config settings for a soft device. Only ConfigService can be changed after
    /// construction.
    /// </summary>
    class SoftDeviceAttrs {
        public const string IsUpnpKey = "isUpnp";
        public const string IsDnssdKey = "isDnssd";
        public const string AutoDiscoverableKey = "autoDiscoverable";
        public const string ConfigServiceKey = "configService";

        readonly string protocolId;

        // This attribute is not editable by the user.  Instead, we set the value to
        // true if the user checks the UPnP box when editing the studio app, which means
        // the studio app wants to talk UPnP to the device.
        public bool IsUpnp { get; }


        // This attribute is not editable by the user.  Instead, we set the value to
        // true if the user checks the mDNS box when editing the studio app, which means
        // the studio app wants to talk mDNS between its soft panel and the hardware device.
        public bool IsDnssd { get; }

        // This attribute is not editable by the user.  Instead, we set the value to
        // true if the user checks the auto-discover box when editing the studio app.
        public bool AutoDiscoverable { get; }

        /// <summary>
        /// A whitespace-only ConfigService counts as unset, and it is then left out of both JSON
        /// forms.
        /// </summary>
        public bool IsConfigService { get => !string.IsNullOrWhiteSpace(ConfigService); }
        public string ConfigService { get; set; }

        public SoftDeviceAttrs(string protocolId) {
            this.protocolId = protocolId;
            IsUpnp = false;
            IsDnssd = false;
            AutoDiscoverable = false;
            ConfigService = string.Empty;
        }

        /// <summary>
        /// Missing flags default to false and a missing configService to an empty string.
        /// </summary>
        public SoftDeviceAttrs(string protocolId, JObject json) {
            this.protocolId = protocolId;
            IsUpnp = json.BoolOrDefault(IsUpnpKey, false);
            IsDnssd = json.BoolOrDefault(IsDnssdKey, false);
            AutoDiscoverable = json.BoolOrDefault(AutoDiscoverableKey, false);
            ConfigService = json.StringOrEmpty(ConfigServiceKey);
        }

        /// <summary>
        /// The three discovery flags are left out here because the user cannot edit them; AllToJson
        /// includes them.
        /// </summary>
        public JObject ToJson() {
            var json = new JObject();
            if (IsConfigService) {
                json[ConfigServiceKey] = ConfigService;
            }
            return json;
        }

        public JObject AllToJson() {
            var json = new JObject {
                [IsUpnpKey] = new JValue(IsUpnp),
                [IsDnssdKey] = new JValue(IsDnssd),
                [AutoDiscoverableKey] = new JValue(AutoDiscoverable)
            };
            if (IsConfigService) {
                json[ConfigServiceKey] = ConfigService;
            }
            return json;
        }
    }
}
