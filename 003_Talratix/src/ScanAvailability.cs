namespace Talratix
{
    /// <summary>
    /// Whether a device scan can run on the bridge for a protocol.
    /// </summary>
    internal enum ScanAvailability
    {
        Available,
        NotConnected,
        NeedsUpdate,
        ProtocolNotKnown,
        ProtocolNotSupported,
        ProtocolNotEnabled,
    }
}
