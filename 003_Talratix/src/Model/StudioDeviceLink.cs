/*
 * Pairs a device link name with an editable description and maps it to a JSON object with "name"
 * and "desc" keys. The name is fixed once the object is constructed.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    class StudioDeviceLink {
        const string NameKey = "name";
        const string DescKey = "desc";

        // Not editable, since it must match the name in the device wave
        public string Name { get; }
        public string Desc { get; set; }

        public StudioDeviceLink(JObject json) {
            Name = json.StringOrEmpty(NameKey);
            Desc = json.StringOrEmpty(DescKey);
        }

        public StudioDeviceLink(string name, string desc) {
            Name = name;
            Desc = desc;
        }

        public JObject ToJson() {
            return new JObject {
                [NameKey] = Name,
                [DescKey] = Desc
            };
        }
    }
}
