using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	/// <summary>
	/// Create an app summary object that is used to present the details of a single app version in the app details screen.
	/// </summary>
	internal class VersionSummary
	{
		private const string VersionKey = "version";

		private const string ReleaseDateKey = "releaseDate";

		private const string ChangeLogKey = "changeLog";

		private const string AuthorKey = "author";

		private const string ReleaseStatusKey = "releaseStatus";

		public string Version { get; }

		public long ReleaseDate { get; }

		public string ChangeLog { get; }

		public UserPublicInfo Author { get; }

		public string ReleaseStatus { get; }
		public VersionSummary(JObject config)
		{
			Version = config.StringOrEmpty(VersionKey);
			// releaseDate is required: a missing key makes GetValue return null and this call
			// throw.
			ReleaseDate = config.GetValue(ReleaseDateKey).ToObject<long>();
			ChangeLog = config.StringOrEmpty(ChangeLogKey);
			// Unlike ShowroomItem, author is taken unconditionally here, so a missing author
			// passes null to UserPublicInfo.
			Author = new UserPublicInfo((JObject) config.GetValue(AuthorKey));
			ReleaseStatus = config.StringOrEmpty(ReleaseStatusKey);
		}
	}
}
