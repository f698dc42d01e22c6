namespace Talratix
{
    /// <summary>
    /// Receives the discovery events SwitcherClient hands on from a bridge scan (see AddReceiver).
    /// </summary>
    internal interface IDiscoveryReceiver
    {
        void AddDebugMessage(EventMessage msg);
        void BridgeDeviceDiscovered(BridgeDiscoveredDevice device);
        void BridgeDeviceUndiscovered(string discoveryId);
        void BridgeDiscoveryError(EventMessage msg);
        void BridgeDiscoveryEnded();
    }
}
