namespace Talratix
{
    /// <summary>
    /// Where the add-device flow was started from.
    /// </summary>
    internal enum DdiScanSource
    {
        All,
        HomeApps,
        HomeDevices,
        Showroom,
        Store,
        Studio,
        Remote,
        DevelopmentDefinition,
    }
}
