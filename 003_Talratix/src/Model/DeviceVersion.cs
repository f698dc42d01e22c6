/*
 * A read-only snapshot of one device version, built from a JSON object. The version string,
 * release status, name, change log and release date are read through the JSON helpers, and the
 * author is read as a nested UserPublicInfo. HomeDeviceDetail builds these for its available,
 * current and historical versions.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class DeviceVersion
    {
        private const string VersionKey = "version";
        private const string ReleaseStatusKey = "releaseStatus";
        private const string NameKey = "name";
        private const string AuthorKey = "author";
        private const string ChangeLogKey = "changeLog";
        private const string ReleaseDateKey = "releaseDate";

        public string Version { get; }

        public string ReleaseStatus { get; }

        public string Name { get; }

        public UserPublicInfo Author { get; }

        public string ChangeLog { get; }

        public long ReleaseDate { get; }

        public DeviceVersion(JObject json)
        {
            Version = json.StringOrEmpty(VersionKey);
            ReleaseStatus = json.StringOrEmpty(ReleaseStatusKey);
            Name = json.StringOrEmpty(NameKey);
            // The author entry is cast straight to JObject. A missing key passes null to
            // UserPublicInfo, and a non-object value throws InvalidCastException.
            Author = new UserPublicInfo((JObject)json[AuthorKey]);
            ChangeLog = json.StringOrEmpty(ChangeLogKey);
            ReleaseDate = json.LongOrZero(ReleaseDateKey);
        }
    }
}
