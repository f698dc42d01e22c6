/*
 * Represents one entry in a soft device's version history: a localized version title, a status
 * string, a publisher line, and the version's panel, adapter and public info. One constructor
 * fills it from a history item alone, the other from a device detail plus its history item, and
 * both map the abandon reason text to an enum. InitInternalAsync then fetches the version's data
 * for every status except "development". AbandonVersionAsync asks the service to abandon the
 * device.
 */
using Talratix.Model;
using Talratix.Cloud;
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel
{
    class StudioDeviceHistoryViewModel : ConnectedViewModel
    {
        public StudioDeviceHistoryItem HistoryItem { get; }

        public string Version => I18N.Format(I18N.DcrVersionTitle, RawVersion);

        /// <summary>
        /// Checks run in a fixed order: production first, then experimental, then abandoned split
        /// by reason; any other status is shown as private.
        /// </summary>
        public string ReleaseStatusString
        {
            get
            {
                if (IsPublic)
                {
                    // A production version equal to LatestVersion gets the latest label; while
                    // LatestVersion is unset it is null and matches no non-null version.
                    if (LatestVersion == RawVersion)
                    {
                        return I18N.String(I18N.StudioDetailVersionLatestPublic);
                    }
                    return I18N.String(I18N.StudioDetailVersionPublic);
                }

                if (IsVetting)
                {
                    return I18N.String(I18N.StudioDetailVersionVetting);
                }

                if (IsAbandoned)
                {
                    return I18N.String(I18N.StudioDetailVersionAbandoned);
                }

                if (IsFailed)
                {
                    return I18N.String(I18N.StudioDetailVersionFailed);
                }

                return I18N.String(I18N.StudioDetailVersionPrivate);
            }
        }

        public bool IsPublic => ReleaseStatus == "production";

        public bool IsVetting => ReleaseStatus == "experimental";

        /// <summary>
        /// An abandoned version with a missing or unrecognized reason counts as abandoned, not
        /// failed, because SetAbandonReason maps such text to Unknown.
        /// </summary>
        public bool IsAbandoned => ReleaseStatus == "abandoned" && (abandonReason == AbandonReason.MakerDiscarded || abandonReason == AbandonReason.Unknown);

        public bool IsPrivate => ReleaseStatus == "development";

        /// <summary>
        /// Abandoned versions with a vetting reason are reported as failed instead.
        /// </summary>
        public bool IsFailed => ReleaseStatus == "abandoned" && (abandonReason == AbandonReason.VettingFailed || abandonReason == AbandonReason.VettingExpired);

        public string PublishedOnString
        {
            get
            {
                // When the current user published the version, the "me" format shows only the
                // date; otherwise the publisher's display name is included. The date is converted
                // from cloud time and formatted with the localized history date format.
                return currentUsername == authorUsername 
                    ? I18N.Format(I18N.DcrVersionPublisherMe, Util.ConvertFromCloudTime(releaseDate).ToString(I18N.String(I18N.AcrVersionHistoryDateFormat)))
                    : I18N.Format(I18N.DcrVersionPublisherUser, Util.GetPublicUserDisplayName(authorName, ""), Util.ConvertFromCloudTime(releaseDate).ToString(I18N.String(I18N.AcrVersionHistoryDateFormat)));
            }
        }

        public string SoftDeviceName { get; }
        public string RawVersion { get; private set; }
        public JObject SoftPanel { get; private set; }
        public JObject Adapter { get; private set; }
        public StudioSoftDevicePublicInfo PublicInfo { get; private set; }
        /// <summary>
        /// Set from outside after construction; ReleaseStatusString compares it with RawVersion to
        /// choose the latest label.
        /// </summary>
        public string LatestVersion { get; internal set; }
        public string ReleaseStatus { get; }
        public string ProtocolId { get; }

        private readonly long releaseDate;
        private readonly string authorName;
        private readonly string authorUsername;
        private readonly string currentUsername;
        private readonly bool isPublished;

        /// <summary>
        /// Derived once, at construction, from the item's reason text.
        /// </summary>
        StudioDeviceHistoryViewModel.AbandonReason abandonReason;

        enum AbandonReason
        {
            Unknown,
            MakerDiscarded,
            VettingFailed,
            VettingExpired
        }

        /// <summary>
        /// SoftPanel, Adapter and PublicInfo stay null here until initialization fetches them, and
        /// remain null for development versions.
        /// </summary>
        public StudioDeviceHistoryViewModel(StudioDeviceHistoryItem item, string softDeviceName, string protocolId, bool isPublished)
        {
            ProtocolId = protocolId;
            this.isPublished = isPublished;
            SoftDeviceName = softDeviceName;
            HistoryItem = item;
            RawVersion = item.Version;
            ReleaseStatus = item.ReleaseStatus;
            releaseDate = item.PublishedDate;
            SetAbandonReason(item.AbandonReason);
            authorName = item.PublishedBy.FullName;
            authorUsername = item.PublishedBy.Username;
            // Captured at construction, so a later change of user is not reflected in
            // PublishedOnString.
            currentUsername = AppContext.CurrentUserUsername;
        }

        private void SetAbandonReason(string reason)
        {
            // Null or unrecognized text falls to default: "vettingFailed" gives VettingFailed,
            // while "other" gives Unknown.
            switch (reason)
            {
                case "makerDiscarded":  abandonReason = AbandonReason.MakerDiscarded;   break;
                case "vettingFailed":   abandonReason = AbandonReason.VettingFailed;    break;
                case "vettingExpired":  abandonReason = AbandonReason.VettingExpired;   break;

                default:                abandonReason = AbandonReason.Unknown;          break;
            }
        }

        /// <summary>
        /// Built from a detail object: RawVersion and releaseDate are taken from the history item.
        /// </summary>
        public StudioDeviceHistoryViewModel(StudioSoftDeviceDetail item, StudioDeviceHistoryItem historyItem, bool isPublished)
        {
            ProtocolId = item.ProtocolId;
            SoftDeviceName = item.Name;
            // Prefilled from the detail; initialization replaces these with the fetched version
            // data unless the status is "development".
            SoftPanel = item.SoftPanel;
            Adapter = item.Adapter;
            PublicInfo = item.PublicInfo;
            HistoryItem = historyItem;
            RawVersion = historyItem.Version;
            // ReleaseStatus comes from the detail, not from historyItem.
            ReleaseStatus = item.ReleaseStatus;
            releaseDate = historyItem.PublishedDate;
            currentUsername = AppContext.CurrentUserUsername;
            SetAbandonReason(historyItem.AbandonReason);
            authorName = historyItem.PublishedBy.FullName;
            authorUsername = historyItem.PublishedBy.Username;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Development versions skip the request and keep whatever the constructor set.
            if (ReleaseStatus != "development")
            {
                var res = await DataBroker.GetStudioSoftDeviceHistoryAsync(SoftDeviceName, RawVersion, DefaultErrorHandler, cancellationToken);
                if (!res.Succeeded)
                {
                    return false;
                }
                var serviceRes = res.Data;

                SoftPanel = serviceRes.SoftPanel;
                Adapter = serviceRes.Adapter;
                PublicInfo = serviceRes.PublicInfo;

                OnAllPropertiesChanged();
            }

            return true;
        }

        public async Task<bool> AbandonVersionAsync(CancellationToken ctoken)
        {
            // Sends only the device name and reports only success; ReleaseStatus is read-only, so
            // this entry is not updated locally.
            var res = await DataBroker.AbandonSoftDeviceAsync(SoftDeviceName, DefaultErrorHandler, ctoken);
            return res.Succeeded;
        }
    }
}
