namespace Talratix
{
    /// <summary>
    /// Hands the switcher the connection to the bridge, made on demand.
    /// </summary>
    internal delegate BridgeAsyncConnection GetBridgeConnectionFn();
}
