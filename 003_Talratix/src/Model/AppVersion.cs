/*
 * Holds one release entry read from JSON: a name, a version string, change log text and a numeric
 * release date, all fixed once the constructor has run.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class AppVersion
    {
        private const string NameKey = "name";
        private const string VersionKey = "version";
        private const string ChangeLogKey = "changeLog";
        private const string ReleaseDateKey = "releaseDate";

        public string Name { get; }
        public string Version { get; }
        public string ChangeLog { get; }
        public long ReleaseDate { get; }

        public AppVersion(JObject json) {
            Name = json.StringOrEmpty(NameKey);
            Version = json.StringOrEmpty(VersionKey);
            ChangeLog = json.StringOrEmpty(ChangeLogKey);
            // Read as a long through LongOrZero, with no unit conversion done here.
            ReleaseDate = json.LongOrZero(ReleaseDateKey);
        }
    }
}
