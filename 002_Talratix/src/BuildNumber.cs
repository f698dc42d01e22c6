namespace Talratix
{
    /// <summary>
    /// Get information about the build
    /// </summary>
    public static class BuildNumber
    {
		/// <summary>
		/// Build Date (UTC) - generate during build
		/// </summary>
		public const string Date = "20191003095935";
		/// <summary>
		/// identifies the host, on which the build was done. Can be used to find possible issues with the build
		/// </summary>
		public const string Hostname = "";
		/// <summary>
		/// identifies the user, on which the build was done. Can be used to find possible issues with the build
		/// </summary>
		public const string Username = "";
		/// <summary>
		/// This is the id, by which all apps are identified.
		/// </summary>
		public const string HockeyAppId = "YOUR_HOCKEYAPP_ID";
		/// <summary>
		/// Identifies the build as debug/store/sideload/etc.
		/// </summary>
		public const string BuildType = "store";

		/// <summary>
		/// Returns whether this is a DEBUG build.
		/// </summary>
		/// <value><c>true</c> if this is a debug build; otherwise, <c>false</c>.</value>
		public static bool IsDebug => false;
		/// <summary>
		/// Returns whether this is a PLAYGROUND build.
		/// </summary>
		/// <value><c>true</c> if this is a playground build; otherwise, <c>false</c>.</value>
		public static bool IsPlayground => false;
		/// <summary>
		/// Returns whether this is a STORE build.
		/// </summary>
		/// <value><c>true</c> if this is a store build; otherwise, <c>false</c>.</value>
		public static bool IsStore => true;
		/// <summary>
		/// Returns whether this is a SIDELOAD build.
		/// </summary>
		/// <value><c>true</c> if this is a side-load build; otherwise, <c>false</c>.</value>
		public static bool IsSideLoad => false;
    }
}
