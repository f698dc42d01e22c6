/*
 * Holds a device template's name, protocol id and description, each read from a JSON object
 * through StringOrEmpty.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioSoftDeviceTemplate
    {
        const string NameKey = "name";
        const string ProtocolIdKey = "protocolId";
        const string DescKey = "desc";

        public string Name { get; }

        public string ProtocolId { get; }

        public string Desc { get; }

        public StudioSoftDeviceTemplate(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            ProtocolId = json.StringOrEmpty(ProtocolIdKey);
            Desc = json.StringOrEmpty(DescKey);
        }
    }
}
