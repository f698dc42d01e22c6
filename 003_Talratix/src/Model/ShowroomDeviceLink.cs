/*
 * Describes one link from a showroom app to a soft device. The JObject constructor reads all four
 * fields through the Key constants. The parameterless constructor and the public setters serve
 * object initializers and Json.NET binding, neither of which can set the get-only Description.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Talratix.Model
{
    class ShowroomDeviceLink
    {
        const string LinkNameKey = "linkName";
        const string SoftDeviceNameKey = "softDeviceName";
        const string SoftDeviceIconURIKey = "softDeviceIconURI";
        const string DescriptionKey = "description";

        public String LinkName { get; set; }
        public String SoftDeviceName { get; set; }
        public String Description { get; }
        public String SoftDeviceIconURI { get; set; }

        /// <summary>
        /// Leaves every property null until an initializer or the deserializer fills it.
        /// </summary>
        public ShowroomDeviceLink() {}

        public ShowroomDeviceLink(JObject config)
        {
            LinkName = config.StringOrEmpty(LinkNameKey);
            SoftDeviceName = config.StringOrEmpty(SoftDeviceNameKey);
            SoftDeviceIconURI = config.StringOrEmpty(SoftDeviceIconURIKey);
            Description = config.StringOrEmpty(DescriptionKey);
        }
    }
}
