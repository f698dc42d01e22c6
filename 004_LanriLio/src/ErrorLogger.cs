using Newtonsoft.Json.Linq;

/// <summary>
/// Logs a failed panel request together with the value the script sent; a null error (success)
/// logs nothing.
/// </summary>
internal static class ErrorLogger
{
	private static readonly LanriLio.Util.Logger log = LanriLio.Util.Logger.GetInstance(nameof(ErrorLogger), ResourceStrings.Lookup(7670));

	public static void LogError(LanriLio.LanriLioError error, JToken value)
	{
		if (error == null)
			return;
		log.Warning(error.Name + ": " + error.Message + " (" + value?.ToString(Newtonsoft.Json.Formatting.None) + ")");
	}
}
