/*
 * Formats one app version for display: a localized title chosen by release status, a localized
 * release date line and the change log.
 */
using System;
using Talratix.Model;

namespace Talratix.ViewModel
{
    class AppVersionViewModel: BaseViewModel, IAppVersionViewModel
    {
        private AppVersion version;
        private string releaseStatus;

        public string Version
        {
            get
            {
                // Only "development" and "production" produce a title; any other status, including
                // null, yields an empty string.
                switch (releaseStatus)
                {
                    case "development":
                        return I18N.Format(I18N.AdsVersionItemDevelopmentTitle, version.Version);
                    case "production":
                        return I18N.Format(I18N.AdsVersionItemTitle, version.Version);
                    default:
                        return "";
                }
            }
        }
        public bool IsDevelopment => releaseStatus == "development";
        /// <summary>
        /// Set from elsewhere in the assembly, not by this class.
        /// </summary>
        public bool IsLatest { get; internal set; }

        public string ReleaseDate
        {
            get
            {
                // The cloud timestamp is converted first, then formatted with the localized short
                // date pattern; development builds read as last updated, others as published.
                var cloudDate = Util.ConvertFromCloudTime(version.ReleaseDate);
                var localReleaseDate = cloudDate.ToString(I18N.String(I18N.CommonShortDateStringFormat));
                if (!IsDevelopment)
                {
                    return I18N.Format(I18N.AdsVersionPublishedOn, localReleaseDate);
                }
                else
                {
                    return I18N.Format(I18N.AdsVersionLastUpdated, localReleaseDate);
                }
            }
        }

        public string ChangeLog => version.ChangeLog;

        public AppVersionViewModel(AppVersion version, string releaseStatus)
        {
            this.version = version;
            this.releaseStatus = releaseStatus;
        }
    }
}
