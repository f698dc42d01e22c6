/*
 * Copies the name, description and protocol id of a studio template for display. ToString returns
 * the name, so list controls that show the item render its name.
 */
using Talratix.Model;

namespace Talratix
{
    class SdeTemplateItem
    {
        public string ProtocolId { get; private set; }
        public string Name { get; private set; }
        public string Desc { get; private set; }

        public SdeTemplateItem(StudioSoftDeviceTemplate template)
        {
            Name = template.Name;
            Desc = template.Desc;
            ProtocolId = template.ProtocolId;
        }

        public override string ToString()
        {
            return Name;
        }        
    }
}
