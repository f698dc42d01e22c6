/*
 * Reads a named interface whose mapping object Json.NET turns into a dictionary with string keys
 * and string values.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class HomeAppInterfaceDefOld
    {
        private const string NameKey = "name";
        private const string MappingKey = "mapping";

        public string Name { get; }
        public Dictionary<string, string> Mapping { get; }

        public HomeAppInterfaceDefOld(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            Mapping = json[MappingKey].ToObject<Dictionary<string, string>>();
        }
    }
}
