/*
 * Presents one device version with its release label, date, change log and author details,
 * including five badge flags and their icon URLs. The badge icon URLs are chosen once, in the
 * constructor, from the app's badge icon set. Construct marks a version as new by comparing it
 * with another version of the same release status.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class VersionViewModel : BaseViewModel, IUserPreview
    {
        private bool isLatest;

        public DeviceVersion DeviceVersion { get; }

        public string Version
        {
            get
            {
                // Maps the release status to a label. Development shows a fixed text without the
                // number, experimental and abandoned wrap the number in a formatted text, and
                // production shows the bare number. Any other status gives an empty string.
                switch (DeviceVersion.ReleaseStatus)
                {
                    case "development":
                        return I18N.String(I18N.DdsMakerModeVersion);
                    case "experimental":
                        return I18N.Format(I18N.DdsEarlyAccessVersion, DeviceVersion.Version);
                    case "production":
                        return DeviceVersion.Version ?? "";
                    case "abandoned":
                        return I18N.Format(I18N.DdsAbandonedVersion, DeviceVersion.Version);
                    default:
                        return "";
                }
            }
        }

        public string ReleaseDate
        {
            get
            {
                // The release date is converted from cloud time before formatting.
                return Util.GenerateTimestampString(Util.ConvertFromCloudTime(DeviceVersion.ReleaseDate));
            }
        }

        public string ReleaseStatus
        {
            get
            {
                return DeviceVersion.ReleaseStatus;
            }
        }

        public bool IsDevelopment
        {
            get
            {
                return DeviceVersion.ReleaseStatus == "development";
            }
        }

        public string UserIcon
        {
            get
            {
                return DeviceVersion.Author.IconURI;
            }
        }

        public string IconUrl => UserIcon;

        public string FullName
        {
            get
            {                
                return DeviceVersion.Author.FullName;
            }
        }

        public string DisplayName
        {
            get
            {
                return Util.GetPublicUserDisplayName(FullName, "");
            }
        }

        public string Username
        {
            get
            {
                return DeviceVersion.Author.Username;
            }
        }
        
        public bool IsCreator
        {
            get
            {
                return DeviceVersion.Author.IsCreator;
            }
        }

        public bool IsMaker
        {
            get
            {
                return DeviceVersion.Author.IsMaker;
            }
        }

        public bool IsInnovator
        {
            get
            {
                return DeviceVersion.Author.IsInnovator;
            }
        }

        public bool IsEarlyAccess
        {
            get
            {
                return DeviceVersion.Author.IsEarlyAccess;
            }
        }

        public bool IsPioneerClub
        {
            get
            {
                return DeviceVersion.Author.IsPioneerClub;
            }
        }

        public bool HasBadges
        {
            get
            {
                return IsCreator || IsMaker || IsInnovator || IsEarlyAccess || IsPioneerClub;
            }
        }

        public string CreatorBadgeIconUrl { get; }

        public string MakerBadgeIconUrl { get; }

        public string InnovatorBadgeIconUrl { get; }

        public string EarlyAccessBadgeIconUrl { get; }
        
        public string PioneerClubBadgeIconUrl { get; }

        public string ChangeLog
        {
            get 
            {
                return DeviceVersion.ChangeLog;
            }
        }

        /// <summary>
        /// Fixed at construction; Construct computes it by comparing with another version.
        /// </summary>
        public bool IsNew { get; }

        public bool IsLatest
        {
            get
            {
                return isLatest;
            }
            // Only code in the same assembly can set it, and each set raises the change notice
            // even when the value is unchanged.
            internal set
            {
                isLatest = value;
                OnPropertyChanged("IsLatest");
            }
        }

        public VersionViewModel(DeviceVersion deviceVersion, bool isNew)
        {
            DeviceVersion = deviceVersion;
            IsNew = isNew;
            // An empty icon set leaves all five badge URLs null. Otherwise each of the five named
            // entries is read by key, so a non-empty set must hold all of them.
            var badgeIcons = AppContext.DataModel.GetBadgeIcons();
            if (badgeIcons.Count > 0)
            {               
                var creator = badgeIcons["Creator"];
                var maker = badgeIcons["Maker"];
                var innovator = badgeIcons["Innovation Circle"];
                var earlyAccess = badgeIcons["Early Access"];
                var pioneerClub = badgeIcons["Pioneer Club"];

                // Each URL is the active icon when the author holds that badge, and the default
                // icon otherwise.
                this.CreatorBadgeIconUrl = IsCreator ? creator.ActiveIcon : creator.DefaultIcon;
                this.MakerBadgeIconUrl = IsMaker ? maker.ActiveIcon : maker.DefaultIcon;
                this.InnovatorBadgeIconUrl = IsInnovator ? innovator.ActiveIcon : innovator.DefaultIcon;
                this.EarlyAccessBadgeIconUrl = IsEarlyAccess ? earlyAccess.ActiveIcon : earlyAccess.DefaultIcon;
                this.PioneerClubBadgeIconUrl = IsPioneerClub ? pioneerClub.ActiveIcon : pioneerClub.DefaultIcon;
            }
        }

        public static VersionViewModel Construct (DeviceVersion deviceVersion, DeviceVersion otherVersion)
        {
            // A version counts as new only when the release statuses are equal and
            // VersionComparison returns a value above zero. A status mismatch alone makes it not
            // new, whatever the version numbers.
            bool isNew = deviceVersion.ReleaseStatus == otherVersion.ReleaseStatus 
                && HomeDeviceDetail.VersionComparison(deviceVersion.Version, otherVersion.Version) > 0;
            return new VersionViewModel(deviceVersion, isNew);
        }
    }
}
