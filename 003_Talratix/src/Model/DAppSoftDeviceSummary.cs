/*
 * A lighter listing entry for a soft device. Json.NET fills it by the attributed JSON names,
 * including the owner's public info, the origin string in from, and the icon and cover image links
 * set through private setters.
 */
using System.Reflection;
using Newtonsoft.Json;

namespace Talratix.Model
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    internal class DAppSoftDeviceSummary
    {
        [JsonProperty("username")]
        public readonly string UserName;
        [JsonProperty("owner")]
        public readonly UserPublicInfo Owner;
        [JsonIgnore]
        private string iconUrl;
        [JsonIgnore]
        private string coverImageURI;
        [JsonProperty("name")]
        public readonly string Name;
        [JsonProperty("version")]
        public readonly string Version;
        [JsonProperty("deviceDefVerCreatedAt")]
        public readonly long TimeStamp;
        [JsonProperty("from")]
        public readonly string From;
        [JsonProperty("releaseStatus")]
        public readonly string ReleaseStatus;

        [JsonIgnore]
        public string SoftDeviceUniqueName => Name;
        /// <summary>
        /// Built with the same helper as DAppSoftDeviceDef.VersionHash, so a summary and a full
        /// definition of the same device version give equal strings and can be matched against each
        /// other.
        /// </summary>
        [JsonIgnore]
        public string VersionHash => DAppSoftDeviceDef.GetSoftDeviceVersionHash(ReleaseStatus, Name, Version, UserName, TimeStamp);

        [JsonProperty("icon")]
        public string IconUrl
        {
            get { return this.iconUrl; }
            private set { this.iconUrl = value; }
        }

        [JsonProperty("coverImageURI")]
        public string CoverImageURI
        {
            get { return this.coverImageURI; }
            private set { this.coverImageURI = value; }
        }

    }
}
