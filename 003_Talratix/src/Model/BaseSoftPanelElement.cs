/*
 * Abstract base for soft-panel elements. The constructor keeps the name and service name its
 * caller passes in, and reads the advanced flag and the sort order from the element's JSON; when
 * either key is absent they default to false and zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp.Extensions;

namespace Talratix.Model
{
    internal abstract class BaseSoftPanelElement : ISortable
    {
        // Json Keys
        public const string AdvancedKey = "advanced";
        
        public string Name { get; }

        public string ServiceName { get; }

        public string Desc { get; protected set; }

        public bool Advanced { get; protected set; }

        public long SortOrder { get; }

        protected BaseSoftPanelElement(JObject json, string name, string serviceName)
        {
            Name = name;
            ServiceName = serviceName;
            Advanced = json.BoolOrDefault(AdvancedKey, false);
            SortOrder = json.LongOrZero("sortOrder");
        }
    }
}
