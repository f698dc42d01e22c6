namespace Talratix.ViewModel
{
    /// <summary>
    /// Why a controller's devices cannot be managed right now.
    /// </summary>
    enum DeviceManagementDisabledReason
    {
        BridgeDisconnected,
        ProtocolDisabled
    }
}
