/*
 * Presents one version entry from a studio app's history: its version, published state and date,
 * what's-new text and code preview. Public info comes with the detail passed to the second
 * constructor. Otherwise, InitInternalAsync fetches it for this app name and version.
 * GetShowroomItemAsync opens the showroom view of the same app.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class StudioAppHistoryViewModel : ConnectedViewModel
    {
        private readonly long releaseDate;
        private readonly string appName;

        public StudioAppHistoryItem HistoryItem { get; }

        public StudioAppPublicInfo? PublicInfo { get; private set; }
            
        public string Version { get { return I18N.Format(I18N.AcrVersionTitle, RawVersion); } }

        public string ReleaseStatusString
        {
            get { return IsPublic ? I18N.String(I18N.StudioDetailVersionPublic) : I18N.String(I18N.StudioDetailVersionPrivate); }
        }

        public string PublishedOnString
        {
            get
            {
                var d = Util.ConvertFromCloudTime(releaseDate);
                return I18N.Format(I18N.AcrSummaryPublishedOn, d.ToString(I18N.String(I18N.AcrVersionHistoryDateFormat)));
            }
        }

        public string WhatsNew { get; }

        public string CodePreview { get; }

        public bool IsLatest { get; }

        public string RawVersion { get; }

        /// <summary>
        /// The sign of the release date encodes the state: a positive value is public, -1 is
        /// private, and 0 or any other negative value is neither.
        /// </summary>
        public bool IsPublic { get { return releaseDate > 0; } }

        public bool IsPrivate { get { return releaseDate == -1; } }

        public StudioAppHistoryViewModel(StudioAppHistoryItem item, string appName, bool isLatest)
        {
            this.appName = appName;
            HistoryItem = item;
            RawVersion = item.Version;
            releaseDate = item.PublishedDate;
            IsLatest = isLatest;
            CodePreview = item.PreviewImageURI!;
            WhatsNew = item.WhatsNew;
        }

        /// <summary>
        /// Takes public info from the app detail, so InitInternalAsync skips its fetch; IsLatest is
        /// always false here.
        /// </summary>
        public StudioAppHistoryViewModel(StudioAppHistoryItem item, StudioAppDetail detail)
        {
            appName = detail.Name;
            HistoryItem = item;
            PublicInfo = detail.PublicInfo;
            CodePreview = item.PreviewImageURI!;
            WhatsNew = item.WhatsNew;
            RawVersion = item.Version;
            releaseDate =  item.PublishedDate;
            IsLatest = false;
        }

        /// <summary>
        /// Builds and initialises a showroom detail view model for this app by name, and returns
        /// null when its init fails.
        /// </summary>
        public async Task<ShowroomAppDetailViewModel?> GetShowroomItemAsync(CancellationToken ctoken)
        {
            var item = new ShowroomAppDetailViewModel(appName, null);
            return await item.InitAsync(ctoken) ? item : null;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Fetches only when no public info was supplied; a failed fetch returns false and
            // leaves PublicInfo null.
            if (PublicInfo == null)
            {
                var res = await DataBroker.GetStudioAppHistoryAsync(appName, RawVersion, DefaultErrorHandler, cancellationToken);
                if (!res.Succeeded)
                    return false;

                var history = res.Data!;
                PublicInfo = history.PublicInfo!;
                OnAllPropertiesChanged();
            }

            return true;
        }
    }
}
