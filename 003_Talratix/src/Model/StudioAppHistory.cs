/*
 * Reads one published version of a studio app from JSON: its version string, publish date, preview
 * image URI and public info parsed into StudioAppPublicInfo. The key names are public constants,
 * so other code can reuse them.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioAppHistory
    {
        public const string VersionKey = "version";
        public const string PublishedDateKey = "publishedDate";
        public const string PreviewImageURIKey = "previewImageURI";
        public const string PublicInfoKey = "publicInfo";

        public string Version { get; }

        public long PublishedDate { get; }

        public string PreviewImageURI { get; }

        public StudioAppPublicInfo PublicInfo { get; }

        public StudioAppHistory(JObject json)
        {
            Version = json.StringOrEmpty(VersionKey);
            PublishedDate = json.LongOrZero(PublishedDateKey);
            PreviewImageURI = json.StringOrEmpty(PreviewImageURIKey);
            // Public info is cast with no presence check, unlike the scalar fields, which go
            // through the helpers.
            PublicInfo = new StudioAppPublicInfo((JObject)json[PublicInfoKey]);
        }
    }
}
