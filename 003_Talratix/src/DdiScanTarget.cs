/*
 * Holds the description of what a device scan is aimed at: soft device name, protocol, version,
 * auto-discovery flag, connection instructions, release status and an optional configuration
 * object with its service name. It is built either from explicit values or from a JObject, and
 * ToJson writes it back with the same key constants, so both directions share one key set.
 */
using Serilog;
using Newtonsoft.Json.Linq;
using Talratix.Cloud;

namespace Talratix
{
    class DdiScanTarget
    {
        private const string SoftDeviceNameKey = "softDeviceName";
        private const string ProtocolIdKey = "protocolId";
        private const string IsAutoDiscoverableKey = "isAutoDiscoverable";
        private const string VersionKey = "version";
        private const string ConfigKey = "config";
        private const string ConfigServiceNameKey = "configServiceName";
        private const string ConnectionInstructionsKey = "connectionInstructions";
        private const string ReleaseStatusKey = "releaseStatus";

        public string SoftDeviceName { get; }
        public string ProtocolId { get; }
        public bool IsAutoDiscoverable { get; }
        public string Version { get; set; }
        public string ConnectionInstructions { get; set; }

        public JObject Config { get; }
        public string ConfigServiceName { get; }
        public string DownloadURI { get; }
        public bool HasConfig => Config != null;

        public string ReleaseStatus { get; }

        public DdiScanTarget(string softDeviceName, string version,
            string protocolId, bool isAutoDiscoverable,
            string connectionInstructions,
            JObject config, string configServiceName,
            string releaseStatus,
            string downloadURI = null)
        {
            SoftDeviceName = softDeviceName;
            Version = version;
            ProtocolId = protocolId;
            IsAutoDiscoverable = isAutoDiscoverable;
            ConnectionInstructions = connectionInstructions;
            Config = config;
            ConfigServiceName = configServiceName;
            ReleaseStatus = releaseStatus;
            DownloadURI = downloadURI;
        }

        /// <summary>
        /// Reads each field by the same key constants ToJson writes, so a ToJson result fed back
        /// here restores name, protocol, flag, version, instructions, release status and config.
        /// </summary>
        public DdiScanTarget(JObject json)
        {
            SoftDeviceName = json.StringOrEmpty(SoftDeviceNameKey);
            ProtocolId = json.StringOrEmpty(ProtocolIdKey);
            IsAutoDiscoverable = json.BoolOrDefault(IsAutoDiscoverableKey);
            Version = json.StringOrEmpty(VersionKey);
            ConnectionInstructions = json.StringOrEmpty(ConnectionInstructionsKey);
            // The JObject indexer yields null for a missing key, which leaves Config null and
            // HasConfig false; the explicit cast expects an object value under this key.
            Config = (JObject)json[ConfigKey];
            ConfigServiceName = json.StringOrEmpty(ConfigServiceNameKey);
            ReleaseStatus = json.StringOrEmpty(ReleaseStatusKey);
        }

        public JObject ToJson()
        {
            var json = new JObject
            {
                [SoftDeviceNameKey] = SoftDeviceName,
                [ProtocolIdKey] = ProtocolId,
                [IsAutoDiscoverableKey] = IsAutoDiscoverable,
                [VersionKey] = Version,
                [ConnectionInstructionsKey] = ConnectionInstructions,
                [ReleaseStatusKey] = ReleaseStatus
            };

            // The config pair is written only when a config exists, so a target without config
            // produces JSON with neither key, and its ConfigServiceName is not written even if it
            // was set.
            if (HasConfig)
            {
                json[ConfigKey] = Config;
                json[ConfigServiceNameKey] = ConfigServiceName;
            }

            return json;
        }
    }
}
