using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanriLio
{
    /// <summary>
    /// Configuration data for an upper edge bridge.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal sealed class Config
    {
        /// <summary>
        /// Gets or sets the hardware ID.
        /// </summary>
        [JsonProperty("hwId")]
        public JObject HwId { get; set; }

        /// <summary>
        /// Gets or sets the bridge ID.
        /// </summary>
        [JsonProperty("bridgeId")]
        public string BridgeId { get; set; }

        /// <summary>
        /// Gets or sets the domain ID.
        /// </summary>
        [JsonProperty("domainId")]
        public short DomainId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the network ID.
        /// </summary>
        [JsonProperty("networkId")]
        public string NetworkId { get; set; }

        /// <summary>
        /// Gets or sets the supervisor username.
        /// </summary>
        [JsonProperty("username")]
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the bridge access token.
        /// </summary>
        [JsonProperty("bridgeAccessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets or sets the PFX.
        /// </summary>
        [JsonProperty("pfx")]
        public string Pfx { get; set; }

        /// <summary>
        /// Gets or sets the private key, PEM format.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the certificate, PEM format.
        /// </summary>
        [JsonProperty("crt")]
        public string Crt { get; set; }

        /// <summary>
        /// Gets or sets the certificate chain, PEM format.
        /// </summary>
        [JsonProperty("crtChain")]
        public string CrtChain { get; set; }

        /// <summary>
        /// Gets or sets the central URI.
        /// </summary>
        [JsonProperty("centralUri")]
        public Uri CentralUri { get; set; }

        /// <summary>
        /// Gets or sets the power policy.
        /// </summary>
        [JsonProperty("powerPolicy")]
        public PowerPolicy PowerPolicy { get; set; }

        /// <summary>
        /// Gets or sets the device range reporting setting.
        /// </summary>
        [JsonProperty("deviceRangeReporting")]
        public DeviceRangeReporting DeviceRangeReporting { get; set; }

        /// <summary>
        /// Gets or sets the bridge info reporting setting.
        /// </summary>
        [JsonProperty("bridgeInfoReporting")]
        public bool BridgeInfoReporting { get; set; }

        /// <summary>
        /// Gets or sets the mode update reporting setting.
        /// </summary>
        [JsonProperty("modeUpdateReporting")]
        public bool ModeUpdateReporting { get; set; }

        /// <summary>
        /// Setting of the bridge's emergency alert reporting.
        /// </summary>
        [JsonProperty("emergencyAlertReporting")]
        public bool EmergencyAlertReporting { get; set; }

        /// <summary>
        /// Gets or sets the location reporting setting.
        /// </summary>
        [JsonProperty("locationReporting")]
        public bool LocationReporting { get; set; }

        /// <summary>
        /// Gets or sets the lowest TCP port in the range of ports used for local input.
        /// </summary>
        [JsonProperty("localInputPortStart")]
        public int? LocalInputPortStart { get; set; }

        /// <summary>
        /// Gets or sets the highest TCP port in the range of ports used for local input.
        /// </summary>
        [JsonProperty("localInputPortEnd")]
        public int? LocalInputPortEnd { get; set; }

        /// <summary>
        /// Gets or sets a profile.
        /// </summary>
        public PowerState Profile { get; set; }
    }
}
