/*
 * Presents one showroom version summary for display. Version, release date, change log and author
 * details are read from the wrapped model each time they are accessed. The constructor looks up
 * the shared badge icon table once. For each of the five badges it picks the active icon when the
 * author holds that badge and the default icon otherwise, and these URLs are not recomputed
 * afterwards.
 */
using System;

namespace Talratix.ViewModel
{
    class ShowroomVersionSummaryViewModel : BaseViewModel, IAppVersionViewModel, IUserPreview
    {
        private Model.VersionSummary model;

        public string Version
        {
            get
            {
                // A release status of "experimental" appends a localized early-access label, so
                // version "2.1" becomes "2.1 (label)"; RawVersion always keeps the bare string.
                return VersionIsEarlyAccess ? $"{model.Version} ({I18N.String(I18N.DdeStatusEarlyAccess)})" : model.Version;
            }
        }

        public string RawVersion => model.Version;

        public string ReleaseDate => Util.GenerateTimestampString(Util.ConvertFromCloudTime(model.ReleaseDate));

        public string ChangeLog => model.ChangeLog;

        public bool VersionIsEarlyAccess => model.ReleaseStatus == "experimental";

        public string ReleaseStatus => model.ReleaseStatus;

        public string UserIcon => model.Author.IconURI;

        public string FullName => model.Author.FullName;

        public string Username => model.Author.Username;

        public string IconUrl => UserIcon;

        public string DisplayName => Util.GetPublicUserDisplayName(model.Author.FullName, "");
        public string CreatorBadgeIconUrl { get; private set; }
        public string MakerBadgeIconUrl { get; private set; }
        public string InnovatorBadgeIconUrl { get; private set; }
        public string EarlyAccessBadgeIconUrl { get; private set; }
        public string PioneerClubBadgeIconUrl { get; private set; }
        public bool IsCreator => model.Author.IsCreator;

        public bool IsMaker => model.Author.IsMaker;

        public bool IsInnovator => model.Author.IsInnovator;

        public bool IsEarlyAccess => model.Author.IsEarlyAccess;

        public bool IsPioneerClub => model.Author.IsPioneerClub;

        /// <summary>
        /// True when the author holds at least one of the five badges below.
        /// </summary>
        public bool HasBadges => IsCreator || IsMaker || IsInnovator || IsEarlyAccess || IsPioneerClub;

        public ShowroomVersionSummaryViewModel(Model.VersionSummary model)
        {
            this.model = model;
            var badgeIconDic = AppContext.DataModel.GetBadgeIcons();
            var creatorBadgeIcon = badgeIconDic["Creator"];
            var makerBadgeIcon = badgeIconDic["Maker"];
            var innovatorBadgeIcon = badgeIconDic["Innovation Circle"];
            var earlyAccessBadgeIcon = badgeIconDic["Early Access"];
            var pioneerClubBadgeIcon = badgeIconDic["Pioneer Club"];
            // Each badge URL depends only on the author's matching flag. A maker with no other
            // badges gets one ActiveIcon and four DefaultIcon URLs.
            CreatorBadgeIconUrl = IsCreator ? creatorBadgeIcon.ActiveIcon : creatorBadgeIcon.DefaultIcon;
            MakerBadgeIconUrl = IsMaker ? makerBadgeIcon.ActiveIcon : makerBadgeIcon.DefaultIcon;
            InnovatorBadgeIconUrl = IsInnovator ? innovatorBadgeIcon.ActiveIcon : innovatorBadgeIcon.DefaultIcon;
            EarlyAccessBadgeIconUrl = IsEarlyAccess ? earlyAccessBadgeIcon.ActiveIcon : earlyAccessBadgeIcon.DefaultIcon;
            PioneerClubBadgeIconUrl = IsPioneerClub ? pioneerClubBadgeIcon.ActiveIcon : pioneerClubBadgeIcon.DefaultIcon;
        }
    }
}
