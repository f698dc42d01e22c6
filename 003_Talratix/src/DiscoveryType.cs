namespace Talratix
{
    /// <summary>
    /// Which devices a scan lists.
    /// </summary>
    internal enum DiscoveryType
    {
        Full,
        AllAutoDiscoverable,
        FilteredAutoDiscoverable,
        NonDiscoverable,
    }
}
