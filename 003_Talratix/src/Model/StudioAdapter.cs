/*
 * Converts a version-2 adapter description between JSON and an object that holds two entrypoint
 * strings and a list of StudioAdapterFile entries. The JSON constructor checks the version and
 * then builds each file from the "contents" array. ToJson writes the same shape back and always
 * stamps the current version.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    class StudioAdapter {
        public const int Version = 2;

        public const string DiscoveryEntrypointKey = "discoveryEntrypoint";
        public const string DeviceEntrypointKey = "deviceEntrypoint";
        public const string ContentsKey = "contents";
        public const string VersionKey = "version";

        public List<StudioAdapterFile> Files { get; set; }
        public string DeviceEntrypoint { get; set; }
        public string DiscoveryEntrypoint { get; set; }

        public StudioAdapter() {
            Files = new List<StudioAdapterFile>();
            DeviceEntrypoint = string.Empty;
            DiscoveryEntrypoint = string.Empty;
        }

        public StudioAdapter(JObject json) {
            if (json == null) {
                throw new System.ArgumentNullException(nameof(json));
            }
            // Any other version, for example 1, is rejected here before any field is read, so a
            // partly built adapter is never returned.
            if ((int)json[VersionKey] != Version) {
                throw new System.ArgumentException("Expected version 2 adapter");
            }
            DeviceEntrypoint = json.StringOrEmpty(DeviceEntrypointKey);
            DiscoveryEntrypoint = json.StringOrEmpty(DiscoveryEntrypointKey);
            Files = new List<StudioAdapterFile>();
            // The "contents" key is optional, and Files stays empty when it is absent. Each
            // element must be a JSON object, or the cast throws.
            if (json[ContentsKey] != null) {
                foreach (JToken contentToken in (JArray)json[ContentsKey]) {
                    Files.Add(new StudioAdapterFile((JObject)contentToken));
                }
            }
        }

        public JObject ToJson() {
            JArray contents = new JArray();
            foreach (StudioAdapterFile file in Files) {
                contents.Add(file.ToJson());
            }
            JObject json = new JObject {
                [VersionKey] = Version,
                [DeviceEntrypointKey] = DeviceEntrypoint,
                [ContentsKey] = contents
            };
            // The discovery entrypoint is written only when it has non-whitespace text. The device
            // entrypoint is always written, even when it is empty.
            if (!string.IsNullOrWhiteSpace(DiscoveryEntrypoint)) {
                json[DiscoveryEntrypointKey] = DiscoveryEntrypoint;
            }
            return json;
        }

        // For debugging
        public override string ToString() {
            return JsonConvert.SerializeObject(ToJson(), Formatting.None);
        }
    }
}
