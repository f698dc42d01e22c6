/// <summary>Where the bridge service keeps its files (settings, stores) and its cache (logs, crash reports).</summary>
internal static class StoragePaths
{
    /// <summary>
    /// Falls back to a folder under the system temp path when there is no app context or directory.
    /// </summary>
    public static string FilesRoot => AppHost.AppContext?.FilesDir?.AbsolutePath ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LanriLio", "files");

    public static string CacheRoot => AppHost.AppContext?.CacheDir?.AbsolutePath ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LanriLio", "cache");
}
