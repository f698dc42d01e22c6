/*
 * Bundles the outcome of the checks run before an app is published: the devices that need an
 * upgrade, the devices that need publishing, and flags for use of a vetting soft device and for a
 * pending video upload.
 */
#nullable enable

using System.Collections.Generic;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Header class for helping the client check certain conditions before making the
    /// publish-to-public attempt from anapp.
    /// </summary>
    internal class AppPrePublishCheckResult
    {
        public List<StudioAppDeviceViewModel> NeedsUpgrade { get; }

        public List<StudioAppDeviceViewModel> NeedsPublish { get; }

        public bool UsesVettingSoftDevice { get; }

        public bool VideoUploadPending { get; }

        public AppPrePublishCheckResult(List<StudioAppDeviceViewModel> needsUpgrade,
            List<StudioAppDeviceViewModel> needsPublish,
            bool usesVetting,
            bool videoUploadPending)
        {
            NeedsUpgrade = needsUpgrade;
            NeedsPublish = needsPublish;
            UsesVettingSoftDevice = usesVetting;
            VideoUploadPending = videoUploadPending;
        }

        /// <summary>
        /// Default result, with both device lists empty and both flags false.
        /// </summary>
        public AppPrePublishCheckResult()
        {
            NeedsUpgrade = new List<StudioAppDeviceViewModel>();
            NeedsPublish = new List<StudioAppDeviceViewModel>();
            UsesVettingSoftDevice = false;
            VideoUploadPending = false;
        }
    }
}
