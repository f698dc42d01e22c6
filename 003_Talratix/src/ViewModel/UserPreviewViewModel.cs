/*
 * Presents a user's public profile and badge icons. The profile properties read a UserPublicInfo
 * that may be null, and give null, 0 or false when it is absent. InitInternalAsync makes sure the
 * badge icon map is populated. It then picks, for each of the five badges, the active icon if the
 * user holds it or the default icon otherwise.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;

namespace Talratix.ViewModel
{
    internal class UserPreviewViewModel : ConnectedViewModel, IUserPreview
    {
        public string? Username { get { return model?.Username; } }

        public bool UserIsViewer
        {
            // Compares this profile's username with the signed-in user's username.
            get { return Username == AppContext.CurrentUserUsername; }
        }

        public string DisplayName
        {
            get { return Util.GetPublicUserDisplayName(model?.FullName); }
        }

        public string? IconUrl { get { return model?.IconURI; } }

        public string? Bio { get { return model?.Bio; } }

        public string? ShareLink { get { return model?.ShareLink; } }

        public long DevicesAdded { get { return model?.DevicesAdded ?? 0; } }

        public long AppsAdded { get { return model?.AppsAdded ?? 0; } }

        public long MakerWantedFulfilled { get { return model?.MakerWantedFulfilled ?? 0; } }

        public long AppsPublishedForDevices { get { return model?.AppsPublishedForDevices ?? 0; } }

        /// <summary>
        /// IsCreator and IsInnovator always return false, so HasBadges depends only on the other
        /// three flags, and their two badge URLs always take the default icon.
        /// </summary>
        public bool IsCreator { get { return false; } }

        public bool IsMaker { get { return model?.IsMaker ?? false; } }

        public bool IsInnovator { get { return false; } }

        public bool IsEarlyAccess { get { return model?.IsEarlyAccess ?? false; } }

        public bool IsPioneerClub { get { return model?.IsPioneerClub ?? false; } }

        public bool HasBadges
        {
            get { return IsCreator || IsMaker || IsInnovator || IsEarlyAccess || IsPioneerClub; }
        }

        public string? CreatorBadgeIconUrl { get; private set; }
        public string? MakerBadgeIconUrl { get; private set; }
        public string? InnovatorBadgeIconUrl { get; private set; }
        public string? EarlyAccessBadgeIconUrl { get; private set; }
        public string? PioneerClubBadgeIconUrl { get; private set; }

        private readonly Model.UserPublicInfo? model;

        public UserPreviewViewModel(Model.UserPublicInfo? model)
        {
            this.model = model;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var iconRes = await DataBroker.PopulateIconMapAsync(DefaultErrorHandler, cancellationToken);
            if (!iconRes.Succeeded)
                return false;

            // Read only after the populate call succeeds; each badge is looked up by its fixed
            // display key.
            var icons = AppContext.DataModel.GetBadgeIcons();
            var creator = icons["Creator"];
            var maker = icons["Maker"];
            var innovator = icons["Innovation Circle"];
            var earlyAccess = icons["Early Access"];
            var pioneer = icons["Pioneer Club"];
            // For example, IsMaker true gives maker.ActiveIcon and IsMaker false gives
            // maker.DefaultIcon; the other badges follow the same rule.
            CreatorBadgeIconUrl = IsCreator ? creator.ActiveIcon : creator.DefaultIcon;
            MakerBadgeIconUrl = IsMaker ? maker.ActiveIcon : maker.DefaultIcon;
            InnovatorBadgeIconUrl = IsInnovator ? innovator.ActiveIcon : innovator.DefaultIcon;
            EarlyAccessBadgeIconUrl = IsEarlyAccess ? earlyAccess.ActiveIcon : earlyAccess.DefaultIcon;
            PioneerClubBadgeIconUrl = IsPioneerClub ? pioneer.ActiveIcon : pioneer.DefaultIcon;

            return true;
        }
    }
}
