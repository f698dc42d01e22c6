/*
 * Holds the public listing details of a studio app and converts them to and from JSON: text
 * fields, category, keyword and media URI lists, device links, values to pre-set on install,
 * attachments and video URLs. A new instance starts empty through Clear, or is filled by FromJson.
 * FromJson assigns every property, so it can also reload an existing instance without leaving old
 * values behind. ToJson writes the lists and objects back as arrays and treats the video URLs as a
 * group.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model {
    partial class StudioAppPublicInfo {
        const string VersionKey = "version";
        const string WhatsNewKey = "whatsNew";
        const string SummaryKey = "summary";
        const string DescriptionKey = "description";
        const string CategoryKey = "category";
        const string CategoriesKey = "categories";
        const string KeywordsKey = "keywords";
        public const string CoverImageURIKey = "coverImageURI";
        const string ImageURIsKey = "imageURIs";
        const string VideoURIsKey = "videoURIs";
        const string DeviceLinksKey = "deviceLinks";
        const string CustomizableValuesKey = "customizableValues";
        const string VideoCmafUrlKey = "videoCMAFUrl";
        const string VideoHlsUrlKey = "videoHLSUrl";
        const string VideoThumbUrlKey = "videoThumbnailUrl";
        const string AttachmentsKey = "attachments";

        public const string ControlPanelAttachmentType = "controlPanelPreview";

        public string Version { get; set; }
        public string WhatsNew { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string CoverImageURI { get; set; }
        public string Category { get; set; }
        public IReadOnlyList<string> Categories { get; set; }
        public List<string> Keywords { get; set; }
        public List<string> ImageURIs { get; set; }
        public List<string> VideoURIs { get; set; }
        public List<StudioDeviceLink> DeviceLinks { get; set; }
        public List<StudioWarmStartValue> WarmStartValues { get; set; }  // Values that can be pre-set when installing

        public List<Attachment> Attachments { get; set; }

        /// <summary>
        /// Picks the HLS key when the platform reports "Android" and the CMAF key otherwise.
        /// FromJson uses it to fill VideoUrl, so VideoUrl ends up with the same value as either
        /// HlsVideoUrl or CmafVideoUrl.
        /// </summary>
        string VideoUrlKey {
            get => AppContext.PlatformApp.GetPlatform() == "Android" ? VideoHlsUrlKey : VideoCmafUrlKey;
        }

        public string VideoUrl { get; set; }
        public string CmafVideoUrl { get; set; }
        public string HlsVideoUrl { get; set; }
        public string VideoThumbUrl { get; set; }

        /// <summary>
        /// Creates a new StudioAppPublicInfo with default values
        /// </summary>
        public StudioAppPublicInfo() {
            Clear();
        }

        public StudioAppPublicInfo(JObject json) {
            if (json == null) {
                throw new ArgumentNullException(nameof(json));
            }
            FromJson(json);
        }

        void Clear() {
            Version = string.Empty;
            WhatsNew = string.Empty;
            Summary = string.Empty;
            Description = string.Empty;
            CoverImageURI = string.Empty;
            Category = string.Empty;
            Categories = new List<string>();
            Keywords = new List<string>();
            ImageURIs = new List<string>();
            VideoURIs = new List<string>();
            DeviceLinks = new List<StudioDeviceLink>();
            WarmStartValues = new List<StudioWarmStartValue>();
            VideoUrl = string.Empty;
            HlsVideoUrl = string.Empty;
            CmafVideoUrl = string.Empty;
            VideoThumbUrl = string.Empty;
            Attachments = new List<Attachment>();
        }

        public void FromJson(JObject json) {

            Version = json.StringOrEmpty(VersionKey);
            WhatsNew = json.StringOrEmpty(WhatsNewKey);
            Summary = json.StringOrEmpty(SummaryKey);
            Description = json.StringOrEmpty(DescriptionKey);
            CoverImageURI = json.StringOrEmpty(CoverImageURIKey);
            Category = json.StringOrEmpty(CategoryKey);
            // The same JSON value is also read into the matching HLS or CMAF property below. For
            // example, on Android, VideoUrl equals HlsVideoUrl after this method.
            VideoUrl = json.StringOrEmpty(VideoUrlKey);
            HlsVideoUrl = json.StringOrEmpty(VideoHlsUrlKey);
            CmafVideoUrl = json.StringOrEmpty(VideoCmafUrlKey);
            VideoThumbUrl = json.StringOrEmpty(VideoThumbUrlKey);

            // Each string list falls back to a new empty list when its key is absent, so none of
            // them is ever null after loading. A value that is not an array makes the cast throw.
            if (json[CategoriesKey] != null) {
                Categories = ((JArray)json[CategoriesKey]).ToObject<List<string>>();
            } else {
                Categories = new List<string>();
            }

            if (json[KeywordsKey] != null) {
                Keywords = ((JArray)json[KeywordsKey]).ToObject<List<string>>();
            } else {
                Keywords = new List<string>();
            }

            if (json[ImageURIsKey] != null) {
                ImageURIs = ((JArray)json[ImageURIsKey]).ToObject<List<string>>();
            } else {
                ImageURIs = new List<string>();
            }

            if (json[VideoURIsKey] != null) {
                VideoURIs = ((JArray)json[VideoURIsKey]).ToObject<List<string>>();
            } else {
                VideoURIs = new List<string>();
            }

            // Device links, customizable values and attachments are rebuilt from empty lists, and
            // every array element must be a JSON object. The "customizableValues" key feeds
            // WarmStartValues.
            DeviceLinks = new List<StudioDeviceLink>();
            if (json[DeviceLinksKey] != null) {
                foreach (JToken dlToken in (JArray)json[DeviceLinksKey]) {
                    var link = new StudioDeviceLink((JObject)dlToken);
                    DeviceLinks.Add(link);
                }
            }

            WarmStartValues = new List<StudioWarmStartValue>();
            if (json[CustomizableValuesKey] != null) {
                foreach (JToken token in (JArray)json[CustomizableValuesKey]) {
                    var val = new StudioWarmStartValue((JObject)token);
                    WarmStartValues.Add(val);
                }
            }

            Attachments = new List<Attachment>();
            if (json[AttachmentsKey] != null) {
                // Declaring the loop variable as JObject casts each element, so a non-object entry
                // throws InvalidCastException.
                foreach (JObject attachment in (JArray)json[AttachmentsKey]) {
                    Attachments.Add(new Attachment(attachment));
                }
            }
        }

        public JObject ToJson() {
            var devicelinks = new JArray();
            foreach (var dl in DeviceLinks) {
                devicelinks.Add(dl.ToJson());
            }

            var warmStartValues = new JArray();
            foreach (var val in WarmStartValues) {
                warmStartValues.Add(val.ToJson());
            }

            // WarmStartValues go back out under "customizableValues", the same key FromJson reads
            // them from.
            var json = new JObject {
                [VersionKey] = Version,
                [WhatsNewKey] = WhatsNew,
                [SummaryKey] = Summary,
                [DescriptionKey] = Description,
                [CoverImageURIKey] = CoverImageURI,
                [CategoryKey] = Category,
                [KeywordsKey] = new JArray(Keywords),
                [ImageURIsKey] = new JArray(ImageURIs),
                [VideoURIsKey] = new JArray(VideoURIs),
                [DeviceLinksKey] = devicelinks,
                [CustomizableValuesKey] = warmStartValues
            };

            var attachmentsArr = new JArray();
            foreach (var attachment in Attachments) {
                attachmentsArr.Add(attachment.ToJson());
            }
            json[AttachmentsKey] = attachmentsArr;
            // An empty VideoUrl switches the three video keys as a group. When VideoUrl has text,
            // the HLS and CMAF keys are written from their own properties rather than from
            // VideoUrl, and VideoUrl itself has no key of its own.
            if (!string.IsNullOrEmpty(VideoUrl)) {
                json[VideoHlsUrlKey] = HlsVideoUrl;
                json[VideoCmafUrlKey] = CmafVideoUrl;
                json[VideoThumbUrlKey] = VideoThumbUrl;
            } else { // in Update this means reset
                // Assigning null writes the keys as explicit JSON nulls rather than leaving them
                // out.
                json[VideoHlsUrlKey] = null;
                json[VideoCmafUrlKey] = null;
                json[VideoThumbUrlKey] = null;
            }
            return json;
        }

        public override string ToString() {
            return Util.SerializeObject(ToJson(), false);
        }
    }
}
