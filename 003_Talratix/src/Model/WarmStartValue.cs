/*
 * Holds a name and a description read from a JSON object; both are fixed after construction.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class WarmStartValue
    {
        private const string NameKey = "name";
        private const string DescKey = "desc";

        public string Name { get; }
        public string Desc { get; }

        public WarmStartValue(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            Desc = json.StringOrEmpty(DescKey);
        }

    }
}
