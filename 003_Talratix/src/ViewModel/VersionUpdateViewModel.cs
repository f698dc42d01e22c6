/*
 * Turns a version check response into an update result and a list of change log entries for
 * display.
 */
using System;
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Version information which is displayed when an update is available.
    /// </summary>
    internal class VersionUpdateViewModel : BaseViewModel
    {
        private Model.CheckVersionResponse versionInfo;

        private string currVersion;

        public VersionResult Result { get; }

        public List<VersionItemViewModel> Versions { get; } = new List<VersionItemViewModel>();

        public string LatestVersion
        {
            get
            {
                if(versionInfo == null)
                {
                    return "";
                }
                return versionInfo.LatestVersion;
            }
        }

        public VersionUpdateViewModel(CheckVersionResponse versionRsp)
        {
            currVersion = PackageVersion.GetVersion();
            versionInfo = versionRsp;
            // The version strings are compared for equality, not order, so any difference from the
            // installed version counts as an update.
            if(currVersion != versionRsp.LatestVersion)
            {
                // Only responses with an expiry date fill Versions. The update stays optional
                // until the expiry passes, e.g. an expiry in the future gives UPDATE_AVAILABLE and
                // one in the past gives UPDATE_REQUIRED.
                if (versionRsp.HasExpiresAt)
                {
                    foreach (var ver in versionRsp.ChangeLog)
                    {
                        Versions.Add(new VersionItemViewModel(ver));
                    }
                    Result = Util.ConvertFromCloudTime(versionRsp.ExpiresAt) >= DateTime.Now ? VersionResult.UPDATE_AVAILABLE : VersionResult.UPDATE_REQUIRED;
                }
                else
                {
                    Result = VersionResult.UPDATE_AVAILABLE;
                }
            }
            else
            {
                Result = VersionResult.UP_TO_DATE;
            }
        }

        /// <summary>
        /// Sets the result alone; Versions stays empty and LatestVersion returns an empty string.
        /// </summary>
        public VersionUpdateViewModel(VersionResult result)
        {
            Result = result;
        }
    }
}
