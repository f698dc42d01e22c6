namespace Talratix
{
	internal static class ClientDefaults
	{
		/// <summary>
		/// Settable at runtime, so readers see whatever was last assigned, not always this initial
		/// value.
		/// </summary>
		public static string InitialCentralUri { get; set; } = "https://api.central-service.example";

		/// <summary>
		/// The storage service that video uploads go to; null means the storage service's own address (set it, as
		/// InitialCentralUri, to store them on another server).
		/// </summary>
		public static string VideoUploadStorageUri { get; set; }
	}
}
