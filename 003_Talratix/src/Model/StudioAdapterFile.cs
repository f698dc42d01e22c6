/*
 * Holds one named adapter file with its source text and maps it to and from a JSON object.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    class StudioAdapterFile {
        public const string TypeKey = "type";
        public const string NameKey = "name";
        public const string ContentsKey = "contents";
        public const string TypeFile = "file";

        public string Name { get; set; }
        public string Source { get; set; }

        public StudioAdapterFile() {
            Name = string.Empty;
            Source = string.Empty;
        }

        public StudioAdapterFile(string name, string source) {
            Name = name;
            Source = source;
        }

        public StudioAdapterFile(JObject json) {
            Name = json.StringOrEmpty(NameKey);
            // Source is read from the "contents" key. The "type" key is not read here, and ToJson
            // always writes it as "file".
            Source = json.StringOrEmpty(ContentsKey);
        }

        public JObject ToJson() {
            var json = new JObject {
                [TypeKey] = TypeFile,
                [NameKey] = Name,
                [ContentsKey] = Source
            };
            return json;
        }
    }
}
