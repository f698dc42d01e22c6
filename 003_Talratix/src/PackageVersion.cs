namespace Talratix
{
    /// <summary>
    /// The app's version as shown to the user and sent to the cloud (user agent, version check):
    /// the version of this assembly, major.minor.build.
    /// </summary>
    static class PackageVersion
    {
        public static string GetVersion()
        {
            return typeof(PackageVersion).Assembly.GetName().Version.ToString(3);
        }
    }
}
