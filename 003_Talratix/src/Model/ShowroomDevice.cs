/*
 * Models a device entry in the showroom, read from JSON after the base class takes the shared
 * fields, or built as a local preview of a studio soft device. The release status string drives
 * three flags. A preview is always marked "experimental", so its IsEarlyAccess is true.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talratix.Model
{
    class ShowroomDevice : ShowroomItem
    {
        const string DeviceCountKey = "deviceCount";
        const string ReleaseStatusKey = "releaseStatus";
        const string ProtocolIdKey = "protocolId";
        const string ContributorsKey = "contributors";
        const string ApiVersionKey = "apiVersion";

        public long DeviceCount { get; }
        public String ReleaseStatus { get; private set; }
        public String ProtocolId { get; }
        public int ApiVersion { get; }

        /// <summary>
        /// Only the exact strings "wanted", "experimental" and "production" set a flag; an empty or
        /// any other status leaves all three false.
        /// </summary>
        public bool IsMakerWanted => ReleaseStatus == "wanted";
        public bool IsEarlyAccess => ReleaseStatus == "experimental";
        public bool IsProduction => ReleaseStatus == "production";

        public List<UserPublicInfo> Contributors { get; }

        public override ShowroomItemType ItemType => ShowroomItemType.Device;

        public ShowroomDevice(JObject config) : base(config)
        {
            DeviceCount = config.LongOrZero(DeviceCountKey);
            ReleaseStatus = config.StringOrEmpty(ReleaseStatusKey);
            ProtocolId = config.StringOrEmpty(ProtocolIdKey);
            JToken contributorsJArray = config.GetValue(ContributorsKey);
            // Contributors is null, not empty, when the key is missing or does not hold an array.
            // An element that is not an object reaches UserPublicInfo as null.
            Contributors = (contributorsJArray as JArray)?.Select(x => new UserPublicInfo(x as JObject)).ToList();
            ApiVersion = config.IntOrZero(ApiVersionKey);
        }

        /// <summary>
        /// Used only by GetPreview. DeviceCount stays 0, and ProtocolId and Contributors stay null.
        /// </summary>
        private ShowroomDevice(int apiVersion)
        {
            ApiVersion = apiVersion;
        }

        /// <summary>
        /// The author comes from the caller's argument, not from the soft device.
        /// </summary>
        public static ShowroomDevice GetPreview(StudioSoftDevice studioSoftDevice, UserPublicInfo authorPublicInfo) =>
            new ShowroomDevice(studioSoftDevice.ApiVersion)
            {
                Author = authorPublicInfo,
                CoverImageURI = studioSoftDevice.CoverImageUri,
                IconURI = studioSoftDevice.IconUri,
                Name = studioSoftDevice.Name,
                ReleaseStatus = "experimental",
                ShortDescription = studioSoftDevice.ShortDescription
            };
    }
}
