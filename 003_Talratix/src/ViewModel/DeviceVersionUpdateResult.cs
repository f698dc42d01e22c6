namespace Talratix.ViewModel
{
    /// <summary>
    /// Outcome of moving a device to another version (DeviceDetailVersionViewModel.UpdateDeviceVersionAsync).
    /// </summary>
    enum DeviceVersionUpdateResult
    {
        SUCCESSFUL_UPDATE,
        SUCCESSFUL_UPDATE_WITH_EA_VOTE,
        FAILED
    }
}
