/*
 * Settable soft device details with their soft panel JSON. HasNameChanged compares Name with
 * OriginalName by ordinal equality, so null against empty counts as changed.
 */
using Newtonsoft.Json.Linq;

namespace Talratix
{
    class SdeInfoContent
    {
        public string Name { get; set; }
        public string OriginalName { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public bool HasNameChanged => Name != OriginalName;
        public bool IsPublished { get; set; }
        public bool AutoDiscoverable { get; set; }
        public bool IsUpnp { get; set; }
        public bool IsDnssd { get; set; }
        public string ProtocolId { get; set; }
        public JObject SoftPanel { get; set; }
    }
}
