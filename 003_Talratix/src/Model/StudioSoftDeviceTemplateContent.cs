/*
 * Extracts the softPanel and adapter sub-objects of a template's JSON. Either is null when its key
 * is absent, and each must be a JSON object when present.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioSoftDeviceTemplateContent
    {
        const string SoftPanelKey = "softPanel";
        const string AdapterKey = "adapter";

        public JObject SoftPanel { get; }

        public JObject Adapter { get; }

        public StudioSoftDeviceTemplateContent(JObject json)
        {
            SoftPanel = (JObject)json[SoftPanelKey];
            Adapter = (JObject)json[AdapterKey];
        }
    }
}
