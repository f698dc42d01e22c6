/*
 * Models an app entry in the showroom, built either from server JSON or as a local preview of a
 * home app. The JSON constructor lets the base class read the shared fields, then reads the device
 * links, the API version and the video fields, choosing the video URL key by platform.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talratix.Model
{
    class ShowroomApp : ShowroomItem
    {
        const string DeviceLinksKey = "deviceLinks";
        const string ApiVersionKey = "apiVersion";
        const string VideoCmafUrlKey = "videoCMAFUrl";
        const string VideoHlsUrlKey = "videoHLSUrl";
        const string VideoThumbUrlKey = "videoThumbnailUrl";

        /// <summary>
        /// Android reads the HLS URL and every other platform reads the CMAF URL. The value is
        /// evaluated when it is read during construction.
        /// </summary>
        private String VideoUrlKey =>
            AppContext.PlatformApp.GetPlatform() == "Android" ? VideoHlsUrlKey : VideoCmafUrlKey;

        public List<ShowroomDeviceLink> DeviceLinks { get; private set; }
        public int ApiVersion { get; }
        public String VideoUrl { get; set; }
        public String VideoThumbUrl { get; set; }

        public override ShowroomItemType ItemType => ShowroomItemType.App;

        public ShowroomApp(JObject config) : base(config)
        {
            JToken deviceLinks = config.GetValue(DeviceLinksKey);
            // The "deviceLinks" key is required here, since GetValue returns null when it is
            // absent. ToObject matches JSON names to properties by name rather than through the
            // Key constants, and it cannot set Description because that property has no setter.
            DeviceLinks = deviceLinks.ToObject<List<ShowroomDeviceLink>>();
            ApiVersion = config.IntOrZero(ApiVersionKey);
            VideoUrl = config.StringOrEmpty(VideoUrlKey);
            VideoThumbUrl = config.StringOrEmpty(VideoThumbUrlKey);
        }

        /// <summary>
        /// Used only for previews; the video strings are set to empty so a preview carries no
        /// video.
        /// </summary>
        private ShowroomApp(int apiVersion)
        {
            ApiVersion = apiVersion;
            VideoUrl = string.Empty;
            VideoThumbUrl = string.Empty;
        }

        /// <summary>
        /// Copies the display fields from a home app. Each home device link becomes a
        /// ShowroomDeviceLink with Icon mapped to SoftDeviceIconURI, and Description is left unset.
        /// </summary>
        public static ShowroomApp GetPreview(HomeApp homeApp) =>
            new ShowroomApp(homeApp.ApiVersion)
            {
                Author = homeApp.Author,
                CoverImageURI = homeApp.CoverImageUri,
                Name = homeApp.Name,
                ShortDescription = homeApp.ShortDescription,
                DeviceLinks = homeApp.DeviceLinks.Select(homeLink => new ShowroomDeviceLink
                {
                    LinkName = homeLink.LinkName,
                    SoftDeviceIconURI = homeLink.Icon,
                    SoftDeviceName = homeLink.SoftDeviceName
                }).ToList()
            };
    }
}
