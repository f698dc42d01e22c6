namespace Talratix
{
    /// <summary>
    /// Why a device scan stopped early.
    /// </summary>
    internal enum ScanInterruptedReason
    {
        Unknown,
        AnotherScan,
        NotConnected,
        NeedsUpdate,
        ProtocolNotKnown,
        ProtocolNotSupported,
        ProtocolNotEnabled,
    }
}
