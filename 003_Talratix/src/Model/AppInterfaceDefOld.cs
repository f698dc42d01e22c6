using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// An app interface definition in the old format: name, display name and, when asked for,
    /// the mapping of interface names.
    /// </summary>
    internal class AppInterfaceDefOld
    {
        private const string NameKey = "name";
        private const string DisplayNameKey = "displayName";
        private const string MappingKey = "mapping";

        public string Name { get; }
        public string DisplayName { get; }
        public Dictionary<string, string> Mapping { get; }

        public AppInterfaceDefOld(JObject json, bool withMapping)
        {
            Name = json.StringOrEmpty(NameKey);
            DisplayName = json.StringOrDefault(DisplayNameKey, Name);
            if (withMapping)
                Mapping = json[MappingKey]?.ToObject<Dictionary<string, string>>();
        }
    }
}
