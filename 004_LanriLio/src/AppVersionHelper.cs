using Android.Content;
using Android.Content.PM;

static class AppVersionHelper
{
    /// <summary>
    /// Returns the package version name followed by a fixed suffix.
    /// </summary>
    public static string GetVersionName(Context context)
    {
        string versionName;
        try
        {
            versionName = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
        catch (PackageManager.NameNotFoundException)
        {
            versionName = ResourceStrings.Lookup(6147);
        }

        return $"{versionName}{ResourceStrings.Lookup(6149)}";
    }

    public static string GetAppVersionName()
    {
        return GetVersionName(AppHost.AppContext);
    }
}
