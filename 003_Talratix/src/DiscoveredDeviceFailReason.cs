namespace Talratix
{
    /// <summary>
    /// Why a discovered device cannot be added.
    /// </summary>
    internal enum DiscoveredDeviceFailReason
    {
        None,
        Unprovisioned,
        Unknown,
    }
}
