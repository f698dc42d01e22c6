/*
 * A template entry filled by Json.NET by its JSON names. The owner arrives as a raw object, and
 * its setter builds the UserPublicInfo view at the same moment, so Owner and RawOwner stay paired.
 * The from string is private and is read only through Origin.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    internal class DAppTemplate
    {
        [JsonProperty("name")]
        public readonly string Name;

        [JsonIgnore]
        private string iconUrl;
        [JsonIgnore]
        private string coverImageURI;
        [JsonIgnore]
        private JObject rawOwner;
        [JsonIgnore]
        private UserPublicInfo owner;

        [JsonProperty("version")]
        public readonly string Version;
        [JsonProperty("from")]
        private readonly string From;
        [JsonProperty("releaseStatus")]
        public readonly string ReleaseStatus;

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

        [JsonProperty("owner")]
        public JObject RawOwner
        {
            get { return this.rawOwner; }
            set
            {
                this.rawOwner = value;
                this.owner = new UserPublicInfo(value);
            } 
        }

        [JsonIgnore]
        public UserPublicInfo Owner
        {
            get { return this.owner; }
        }

        public AppOrigin Origin
        {
            get
            {
                // Unknown values and a null From both reach the default branch; for example
                // favorite maps to Bookmark, while library would give None.
                switch (From)
                {
                    case "home":
                        return AppOrigin.Home;
                    case "studio":
                        return AppOrigin.Studio;
                    case "favorite":
                        return AppOrigin.Bookmark;
                    default:
                        return AppOrigin.None;
                }
            }
        }
    }
}
