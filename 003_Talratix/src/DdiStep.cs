namespace Talratix
{
    /// <summary>
    /// Steps of the add-device flow.
    /// </summary>
    internal enum DdiStep
    {
        Discover,
        SelectBridge,
        SoftDeviceSelect,
        VersionSelect,
        ConnectionInfo,
        Config,
        Add,
        Progress,
        ApiMismatch,
        Development,
        Debug,
        Exit,
    }
}
