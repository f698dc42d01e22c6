namespace Talratix
{
    /// <summary>
    /// Where the add-device flow was started from. An app's device slots start it under four
    /// names of their own, all the Home apps source (the state reads the release status itself).
    /// </summary>
    internal enum DdiScanSource
    {
        HomeApps,
        HomeDevices,
        Showroom,
        Studio,
        All = HomeApps,
        Store = HomeApps,
        Remote = HomeApps,
        DevelopmentDefinition = HomeApps,
    }
}
