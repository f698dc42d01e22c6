namespace Talratix
{
    /// <summary>
    /// Connection state of a bridge as the app sees it.
    /// </summary>
    internal enum BridgeStatus
    {
        Unknown,
        Online,
        Offline,
    }
}
