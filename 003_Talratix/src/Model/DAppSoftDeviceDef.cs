/*
 * Describes one soft device definition as delivered in JSON. Json.NET builds it through the
 * parameterless constructor and then fills the attributed fields and properties by the listed JSON
 * names, including read-only fields and private setters. VersionHash combines the identifying
 * fields into one string. The static helper that does so is shared with DAppSoftDeviceSummary, so
 * both types yield equal keys for the same device version.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    internal class DAppSoftDeviceDef
    {
        private const string FORMAT = "format";
        private const string DESC = "desc";
        private const string NAME = "name";
        private const string RELEASE_STATUS = "releaseStatus";
        private const string SOFT_PANEL = "softPanel";
        private const string VERSION = "version";
        private const string CREATED_AT = "deviceDefVerCreatedAt";
        private const string USER_NAME = "username";
        private const string ALLOWED_OPS = "allowedOps";
        private const string ICON = "icon";
        private const string PROTOCOL_ID = "protocolId";
        private const string SYSTEM_PANEL = "systemPanel";
        private const string SYSTEM_ALLOWED_OPS = "systemAllowedOps";

        public const string RELEASE_STATUS_PRODUCTION = "production";
        /// <summary>
        /// The stored strings differ from the constant names: vetting is sent as experimental and
        /// private as development.
        /// </summary>
        public const string RELEASE_STATUS_VETTING = "experimental";
        public const string RELEASE_STATUS_PRIVATE = "development";
        public const string VERSION_EMBEDDED = "embedded";
        public const string PROTOCOL_NOTIFICATION = "com.dalvadex.notification";

        [JsonProperty("format")]
        public readonly int Format;
        [JsonProperty("desc")]
        public readonly string Desc;
        [JsonProperty("name")]
        public readonly string Name;
        [JsonProperty("releaseStatus")]
        public readonly string ReleaseStatus;
        [JsonProperty("version")]
        public readonly string Version;
        [JsonProperty("deviceDefVerCreatedAt")]
        public readonly long TimeStamp;
        [JsonProperty("username")]
        public readonly string UserName;
        [JsonProperty("allowedOps")]
        public JObject AllowedOps;
        [JsonProperty("systemAllowedOps")]
        public JObject SystemAllowOps;

        [JsonIgnore]
        private string iconUrl;
        [JsonIgnore]
        public SoftPanelDef SoftPanel { get; private set; }
        
        [JsonProperty("protocolId")]
        public readonly string ProtocolId;

        [JsonProperty("icon")]
        public string IconUrl
        {
            get { return this.iconUrl; }
            private set { this.iconUrl = value; }
        }

        [JsonIgnore]
        public string SoftDeviceUniqueName => Name;
        [JsonIgnore]
        public string VersionHash => GetSoftDeviceVersionHash(ReleaseStatus, Name, Version, UserName, TimeStamp);

        [JsonConstructor]
        public DAppSoftDeviceDef() { }

        /// <summary>
        /// Joins the five values with newline separators in the order username, device name,
        /// release status, version, timestamp, which is not the parameter order; for example
        /// ("production", "lamp", "1.2", "u1", 42) yields the five lines u1, lamp, production, 1.2
        /// and 42.
        /// </summary>
        public static string GetSoftDeviceVersionHash(string releaseStatus, string deviceName, string version, string username, long timeStamp)
        {
            return $"{username}\n{deviceName}\n{releaseStatus}\n{version}\n{timeStamp}";
        }
    }
}
