namespace Talratix
{
    public static class CloudDefaults
    {
		/// <summary>
		/// The main APIurl, history, notes, anything. 
		/// </summary>
		public const string CentralURI = "https://api.appcloud.example";



		// ReSharper disable InconsistentNaming

		/// <summary>
		/// Used for AndroidManifest.xml, AppLinks
		/// </summary>
		public const string AppLinksHost1 = "applinks.appcloud.example";
		/// <summary>
		/// Used for AppLinks overflow 1
		/// </summary>
		public const string AppLinksHost2 = "applinks2.appcloud.example";
		/// <summary>
		/// Used for AppLinks overflow 2
		/// </summary>
		public const string AppLinksHost3 = "applinks3.appcloud.example";
		// ReSharper restore InconsistentNaming
	}
}
