/*
 * Holds a soft device adapter JSON object together with its soft device name, protocol id and
 * auto-discoverable flag. All values are fixed at construction.
 */
using Newtonsoft.Json.Linq;

namespace Talratix
{
    class SdeAdapterContent
    {
        public string SoftDeviceName { get; }
        public JObject Adapter { get; }
        public string ProtocolId { get; }
        public bool AutoDiscoverable { get; }

        public SdeAdapterContent(JObject adapter)
        {
            // With this constructor the name and protocol id are empty strings and
            // AutoDiscoverable is false.
            SoftDeviceName = string.Empty;
            Adapter = adapter;
            ProtocolId = string.Empty;
        }

        public SdeAdapterContent(string softDeviceName, JObject adapter, string protocolId, bool autoDiscoverable)
        {
            SoftDeviceName = softDeviceName;
            Adapter = adapter;
            ProtocolId = protocolId;
            AutoDiscoverable = autoDiscoverable;
        }
    }
}
