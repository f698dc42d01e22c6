/*
 * Describes one entry of a device's version history, either parsed from JSON or built by
 * GetPrivateHistoryItem as a placeholder for the unpublished development copy, attributed to a
 * given user.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioDeviceHistoryItem
    {
        public const string VersionKey = "version";
        public const string ReleaseStatusKey = "releaseStatus";
        public const string PublishedDateKey = "publishedDate";
        public const string PublishedByKey = "publishedBy";
        public const string AbandonReasonKey = "abandonReason";

        public string Version { get; private set; }

        public string ReleaseStatus { get; private set; }

        public long PublishedDate { get; private set; }

        public UserPublicInfo PublishedBy { get; private set; }

        public string AbandonReason { get; }

        /// <summary>
        /// Used only by GetPrivateHistoryItem, which needs the private setters to fill the fields.
        /// </summary>
        StudioDeviceHistoryItem()
        {

        }

        public StudioDeviceHistoryItem(JObject json)
        {
            Version = json.StringOrEmpty(VersionKey);
            ReleaseStatus = json.StringOrEmpty(ReleaseStatusKey);
            PublishedDate = json.LongOrZero(PublishedDateKey);
            PublishedBy = new UserPublicInfo((JObject)json[PublishedByKey]);
            AbandonReason = json.StringOrEmpty(AbandonReasonKey);
        }

        /// <summary>
        /// Builds an entry with status "development", a null Version and a PublishedDate of -1,
        /// which sets it apart from parsed entries; AbandonReason is left null.
        /// </summary>
        public static StudioDeviceHistoryItem GetPrivateHistoryItem(UserPublicInfo currentUserInfo)
        {
            var result = new StudioDeviceHistoryItem();
            result.PublishedBy = currentUserInfo;
            result.ReleaseStatus = "development";
            result.Version = null;
            result.PublishedDate = -1;
            return result;
        }
    }
}
