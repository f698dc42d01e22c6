/*
 * Represents a link from a home device to a linked device and that device's owner name, read from
 * JSON and written back in the same shape. The constructor and ToJson use the same seven keys, so
 * an object read from a reply can be sent again. Only the linked device name and owner name have
 * public setters, so those are the only values that can change before it is sent.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class HomeDeviceLink
    {
        private const string LinkNameKey = "linkName";
        private const string LinkedDeviceNameKey = "linkedDeviceName";
        private const string LinkedDeviceOwnerNameKey = "linkedDeviceOwnerName";
        private const string SoftDeviceNameKey = "softDeviceName";
        private const string ReleaseStatusKey = "releaseStatus";
        private const string IconKey = "icon";
        private const string DescriptionKey = "description";

        public string LinkName { get; }
        public string LinkedDeviceName { get; set; }
        public string LinkedDeviceOwnerName { get; set; }
        public string SoftDeviceName { get; }
        public string ReleaseStatus { get; }
        public string Icon { get; }
        public string Description { get; }
        public int ApiVersion { get; }

        public HomeDeviceLink(JObject json)
        {
            LinkName = json.StringOrEmpty(LinkNameKey);
            LinkedDeviceName = json.StringOrEmpty(LinkedDeviceNameKey);
            LinkedDeviceOwnerName = json.StringOrEmpty(LinkedDeviceOwnerNameKey);
            SoftDeviceName = json.StringOrEmpty(SoftDeviceNameKey);
            ReleaseStatus = json.StringOrEmpty(ReleaseStatusKey);
            Icon = json.StringOrEmpty(IconKey);
            Description = json.StringOrEmpty(DescriptionKey);
        }

        /// <summary>
        /// Builds a fresh object on each call from the current property values, so edits made to
        /// LinkedDeviceName or LinkedDeviceOwnerName after construction appear in the output.
        /// </summary>
        public JObject ToJson()
        {
            return new JObject
            {
                [LinkNameKey] = LinkName,
                [LinkedDeviceNameKey] = LinkedDeviceName,
                [LinkedDeviceOwnerNameKey] = LinkedDeviceOwnerName,
                [SoftDeviceNameKey] = SoftDeviceName,
                [ReleaseStatusKey] = ReleaseStatus,
                [IconKey] = Icon,
                [DescriptionKey] = Description
            };
        }
    }
}
