using System.IO;

internal static class StoragePaths
{
    private static readonly string filesDir;
    private static readonly string cacheDir;
    public static readonly string CacheRoot;
    public static readonly string FilesRoot;

    static StoragePaths()
    {
        filesDir = AppHost.AppContext.FilesDir.ToString();
        cacheDir = AppHost.AppContext.CacheDir.ToString();
        CacheRoot = Path.Combine(cacheDir, ResourceStrings.Lookup(15221), ResourceStrings.Lookup(4726));
        FilesRoot = Path.Combine(filesDir, ResourceStrings.Lookup(4726));
    }
}
