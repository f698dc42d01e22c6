/*
 * Describes an existing device that can serve as a template, read from JSON. The raw source and
 * release-status strings are kept private and are exposed only through boolean checks against
 * fixed values. Callers therefore test SourceIsBookmark, SourceIsHome, SourceIsStudio or the three
 * release-status flags instead of comparing strings.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioExistingDeviceTemplate
    {
        const string NameKey = "name";
        const string IconURIKey = "iconURI";
        const string CoverImageURIKey = "coverImageURI";
        const string ReleaseStatusKey = "releaseStatus";
        const string SourceKey = "source";
        const string VersionKey = "version";
        const string ProtocolIdKey = "protocolId";

        const string SourceBookmark = "bookmark";
        const string SourceHome = "home";
        const string SourceStudio = "studio";

        /// <summary>
        /// A value that matches none of the constants leaves all three flags for it false. For
        /// example, source "studio" sets only SourceIsStudio, while an unrecognised source sets
        /// none.
        /// </summary>
        readonly string source;
        readonly string releaseStatus;

        public string Name { get; }

        public string IconURI { get; }

        public string CoverImageURI { get; }

        public string Version { get; }

        public string ProtocolId { get; }

        public bool SourceIsBookmark
        {
            get { return source == SourceBookmark; }
        }

        public bool SourceIsHome
        {
            get { return source == SourceHome; }
        }

        public bool SourceIsStudio
        {
            get { return source == SourceStudio; }
        }

        /// <summary>
        /// The comparisons are exact and case-sensitive, so "Production" would not set
        /// IsProduction.
        /// </summary>
        public bool IsDevelopment
        {
            get { return releaseStatus == "development"; }
        }
        public bool IsExperimental
        {
            get { return releaseStatus == "experimental"; }
        }
        public bool IsProduction
        {
            get { return releaseStatus == "production"; }
        }

        public StudioExistingDeviceTemplate(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            IconURI = json.StringOrEmpty(IconURIKey);
            CoverImageURI = json.StringOrEmpty(CoverImageURIKey);
            Version = json.StringOrEmpty(VersionKey);
            ProtocolId = json.StringOrEmpty(ProtocolIdKey);
            releaseStatus = json.StringOrEmpty(ReleaseStatusKey);
            source = json.StringOrEmpty(SourceKey);
        }
    }
}
