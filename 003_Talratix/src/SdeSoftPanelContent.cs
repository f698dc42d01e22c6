/*
 * Settable holder for a soft panel JSON object with its name, config service name, protocol id and
 * auto-discoverable flag.
 */
using Newtonsoft.Json.Linq;

namespace Talratix
{
    class SdeSoftPanelContent
    {
        public string Name { get; set; }
        public JObject SoftPanel { get; set; }
        public string ConfigServiceName { get; set; }
        public bool AutoDiscoverable { get; set; }
        public string ProtocolId { get; set; }
    }
}
