using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// The cloud's answer to the app version check: the latest version, the releases since, and
    /// when (cloud time, ms) the running version stops being accepted, if ever.
    /// </summary>
    internal class CheckVersionResponse
    {
        private const string LatestVersionKey = "latestVersion";
        private const string ExpiresAtKey = "expiresAt";
        private const string ChangeLogKey = "changeLog";

        public string LatestVersion { get; }
        public bool HasExpiresAt { get; }
        public long ExpiresAt { get; }
        public List<ClientVersionRelease> ChangeLog { get; }

        public CheckVersionResponse(JObject json)
        {
            LatestVersion = json.StringOrEmpty(LatestVersionKey);
            HasExpiresAt = json[ExpiresAtKey] != null && json[ExpiresAtKey].Type != JTokenType.Null;
            ExpiresAt = json.LongOrZero(ExpiresAtKey);
            ChangeLog = (json[ChangeLogKey] as JArray)?.OfType<JObject>().Select(j => new ClientVersionRelease(j)).ToList()
                        ?? new List<ClientVersionRelease>();
        }
    }
}
