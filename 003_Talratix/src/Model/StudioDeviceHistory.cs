/*
 * Reads one published version of a device from JSON: its version string, publish time, publisher,
 * soft panel and adapter objects, and public info.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioDeviceHistory
    {
        public const string VersionKey = "version";
        public const string PublishedDateKey = "publishedDate";
        public const string PublishedByKey = "publishedBy";
        public const string SoftPanelKey = "softPanel";
        public const string AdapterKey = "adapter";
        public const string PublicInfoKey = "publicInfo";

        public string Version { get; }

        public long PublishedDate { get; }

        public UserPublicInfo PublishedBy { get; }

        public JObject SoftPanel { get; }

        public JObject Adapter { get; }

        public StudioSoftDevicePublicInfo PublicInfo { get; }

        public StudioDeviceHistory(JObject json)
        {
            Version = json.StringOrEmpty(VersionKey);
            PublishedDate = json.LongOrZero(PublishedDateKey);
            PublishedBy = new UserPublicInfo((JObject)json[PublishedByKey]);
            // SoftPanel and Adapter are null when their keys are absent.
            SoftPanel = (JObject)json[SoftPanelKey];
            Adapter = (JObject)json[AdapterKey];
            // A missing publicInfo key gives null here, and StudioSoftDevicePublicInfo's
            // constructor throws ArgumentNullException on null, so this key must be present.
            PublicInfo = new StudioSoftDevicePublicInfo((JObject)json[PublicInfoKey]);
        }
    }
}
