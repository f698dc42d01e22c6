/*
 * Holds the full detail of a showroom app, parsed in a single pass in the constructor after the
 * base class reads the shared fields. Device links and attachments are optional arrays that are
 * appended to lists that start empty. Similar apps are wrapped in a ShowroomList, and the video
 * URL key is chosen by platform in the same way as in ShowroomApp.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Talratix.Model
{
    class ShowroomAppDetail : ShowroomItemDetail
    {
        const string DescriptionKey = "description";
        const string SourceAvailableKey = "sourceAvailable";
        const string DeviceLinksKey = "deviceLinks";
        const string SimilarAppsKey = "similarApps";
        const string PreviewImageURIKey = "previewImageURI";
        const string ApiVersionKey = "apiVersion";
        const string VideoCmafUrlKey = "videoCMAFUrl";
        const string VideoHlsUrlKey = "videoHLSUrl";
        const string VideoThumbUrlKey = "videoThumbnailUrl";
        const string AttachmentsKey = "attachments";

        private String VideoUrlKey =>
            AppContext.PlatformApp.GetPlatform() == "Android" ? VideoHlsUrlKey : VideoCmafUrlKey;

        public String Description { get; private set; }
        public bool SourceAvailable { get; private set; }
        public List<ShowroomDeviceLink> DeviceLinks { get; private set; } = new List<ShowroomDeviceLink>();

        public ShowroomList SimilarApps { get; private set; }

        public String PreviewImageURI { get; private set; }
        public int ApiVersion { get; }
        public String VideoUrl { get; private set; }
        public String VideoThumbUrl { get; private set; }
        public List<Attachment> Attachments { get; } = new List<Attachment>();

        public ShowroomAppDetail(JObject config) : base(config)
        {
            Description = config.StringOrEmpty(DescriptionKey);
            SourceAvailable = config.BoolOrDefault(SourceAvailableKey, false);
            // Links are built with the JObject constructor, so Description is read here as well.
            // An absent key leaves the list empty, but a key that holds anything other than an
            // array, JSON null included, makes the cast throw.
            if (config[DeviceLinksKey] != null)
            {
                foreach (JToken item in (JArray)config[DeviceLinksKey])
                {
                    DeviceLinks.Add(new ShowroomDeviceLink((JObject)item));
                }
            }
            // When "similarApps" is absent, GetValue returns null and ShowroomList receives null.
            SimilarApps = new ShowroomList((JObject)config.GetValue(SimilarAppsKey));
            PreviewImageURI = config.StringOrEmpty(PreviewImageURIKey);
            ApiVersion = config.IntOrZero(ApiVersionKey);
            VideoUrl = config.StringOrEmpty(VideoUrlKey);
            VideoThumbUrl = config.StringOrEmpty(VideoThumbUrlKey);
            if (config[AttachmentsKey] != null)
            {
                // Declaring the loop variable as JObject casts each element, so an element that is
                // not an object throws InvalidCastException.
                foreach (JObject item in (JArray)config[AttachmentsKey])
                {
                    Attachments.Add(new Attachment(item));
                }
            }
        }
    }
}
