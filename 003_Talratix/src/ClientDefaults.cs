namespace Talratix
{
	internal static class ClientDefaults
	{
		/// <summary>
		/// Settable at runtime, so readers see whatever was last assigned, not always this initial
		/// value.
		/// </summary>
		public static string InitialCentralUri { get; set; } = "https://api.central-service.example";
	}
}
