namespace Talratix
{
    /// <summary>
    /// Which devices a scan lists.
    /// </summary>
    internal enum DiscoveryType
    {
        AllAutoDiscoverable,
        FilteredAutoDiscoverable,
        NonDiscoverable,
    }
}
