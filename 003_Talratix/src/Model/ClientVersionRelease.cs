using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// One released version of the app with its release notes.
    /// </summary>
    internal class ClientVersionRelease
    {
        private const string VersionKey = "version";
        private const string ReleaseNotesKey = "releaseNotes";

        public string Version { get; }
        public string ReleaseNotes { get; }

        public ClientVersionRelease(JObject json)
        {
            Version = json.StringOrEmpty(VersionKey);
            ReleaseNotes = json.StringOrEmpty(ReleaseNotesKey);
        }
    }
}
