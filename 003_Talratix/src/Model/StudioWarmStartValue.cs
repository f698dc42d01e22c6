using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    /// <summary>
    /// A value the user can set when installing. Name identifies it and Desc is the prompt shown to
    /// the user.
    /// </summary>
    class StudioWarmStartValue {

        const string NameKey = "name";
        const string DescKey = "desc";

        // Not editable, since it must match the name in the device wave
        public string Name { get; }

        // Optional item:
        // This string is shown to the user when it is time to enter the value.
        public string Desc { get; set; }

        /// <summary>
        /// Missing keys become empty strings; there is no null check on json.
        /// </summary>
        public StudioWarmStartValue(JObject json) {
            Name = json.StringOrEmpty(NameKey);
            Desc = json.StringOrEmpty(DescKey);
        }

        public StudioWarmStartValue(string name, string desc) {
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
