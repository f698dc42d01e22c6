/*
 * Parses a studio app's detail from a JSON object: name, last update time, release status, publish
 * and change flags, version history, public info, preview image and API version. The history is
 * built as one StudioAppHistoryItem per array entry and exposed read-only. Derived properties
 * report whether any version exists in the history and whether the status is production or
 * development. StudioAppHistoryItem, the element type of that history, can also be created for a
 * private app without a version through GetPrivateHistoryItem.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioAppDetail
    {
        private const string NameKey = "name";
        private const string LastUpdatedKey = "lastUpdated";
        private const string ReleaseStatusKey = "releaseStatus";
        private const string IsPublishedKey = "isPublished";
        private const string HasChangesKey = "hasChanges";
        private const string VersionHistoryKey = "versionHistory";
        private const string PublicInfoKey = "publicInfo";
        private const string PreviewImageURIKey = "previewImageURI";
        private const string ProductionReleaseStatus = "production";
        private const string DevelopmentReleaseStatus = "development";
        private const string ApiVersionKey = "apiVersion";

        public string Name { get; }

        public long LastUpdated { get; }

        public string ReleaseStatus { get; }

        public bool IsPublished { get; }

        public bool HasChanges { get; }

        /// <summary>
        /// True when the history has at least one entry. The constructor always assigns a list, so
        /// an app with no versionHistory key reports false.
        /// </summary>
        public bool HasPublicVersion => this.VersionHistory?.Count != 0;

        /// <summary>
        /// This is in increasing order of version.
        /// </summary>
        public IReadOnlyList<StudioAppHistoryItem> VersionHistory { get; }

        public StudioAppPublicInfo PublicInfo { get; }

        public string PreviewImageURI { get; }

        public int ApiVersion { get; }

        /// <summary>
        /// An exact, case-sensitive comparison with the lowercase status strings, so "Production"
        /// or an empty status makes both properties false.
        /// </summary>
        public bool IsProduction => this.ReleaseStatus == ProductionReleaseStatus;

        public bool IsDevelopment => this.ReleaseStatus == DevelopmentReleaseStatus;

        public StudioAppDetail(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            LastUpdated = json.LongOrZero(LastUpdatedKey);
            ReleaseStatus = json.StringOrEmpty(ReleaseStatusKey);
            IsPublished = json.BoolOrDefault(IsPublishedKey, false);
            HasChanges = json.BoolOrDefault(HasChangesKey, false);

            // The list is filled from versionHistory when present and keeps the JSON array's
            // order. Each entry must be an object or the cast throws.
            List<StudioAppHistoryItem> hist = new List<StudioAppHistoryItem>();
            if (json[VersionHistoryKey] != null)
            {
                JArray jhist = (JArray)json[VersionHistoryKey];
                foreach (JToken t in jhist)
                {
                    hist.Add(new StudioAppHistoryItem((JObject)t));
                }
            }
            VersionHistory = hist;

            // Public info is cast with no presence check, so a missing key passes null to
            // StudioAppPublicInfo.
            PublicInfo = new StudioAppPublicInfo((JObject)json[PublicInfoKey]);
            PreviewImageURI = json.StringOrEmpty(PreviewImageURIKey);
            ApiVersion = json.IntOrZero(ApiVersionKey);
        }
    }

    /// <summary>
    /// One version entry of a studio app, either read from JSON or made for a private app. The
    /// setters are private so the static factory can fill an instance built through the private
    /// constructor.
    /// </summary>
    internal class StudioAppHistoryItem
    {
        private const string VersionKey = "version";
        private const string PublishedDateKey = "publishedDate";
        private const string PreviewImageURIKey = "previewImageURI";
        private const string WhatsNewKey = "whatsNew";

        public string Version { get; private set; }

        public long PublishedDate { get; private set; }

        public string PreviewImageURI { get; private set; }

        public string WhatsNew { get; private set; }

        /// <summary>
        /// This constructor is parameterless and private, so only GetPrivateHistoryItem can create
        /// an item without JSON.
        /// </summary>
        private StudioAppHistoryItem()
        {
        }

        public StudioAppHistoryItem(JObject json)
        {
            Version = json.StringOrEmpty(VersionKey);
            PublishedDate = json.LongOrZero(PublishedDateKey);
            PreviewImageURI = json.StringOrEmpty(PreviewImageURIKey);
            WhatsNew = json.StringOrEmpty(WhatsNewKey);
        }

        /// <summary>
        /// Creates history item for private console app. Doesn't set any version
        /// for this item.
        /// </summary>
        /// <returns>StudioAppHistoryItem for private app</returns>
        /// <param name="previewImageURI">Preview image URL</param>
        public static StudioAppHistoryItem GetPrivateHistoryItem(string previewImageURI)
        {
            // PublishedDate is -1 rather than a timestamp, and Version and WhatsNew are null,
            // which sets this item apart from items read from JSON.
            return new StudioAppHistoryItem()
            {
                Version = null,
                PublishedDate = -1,
                PreviewImageURI = previewImageURI,
                WhatsNew = null
            };
        }
    }
}
