/// <summary>Build settings of the service's package (Android generates this class from the build).</summary>
internal static class BuildConfig
{
    public const string APPLICATION_ID = "bridgeService";
}
