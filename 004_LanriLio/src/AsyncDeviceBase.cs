/*
 * Device base that starts at medium signal range, runs by making one RefreshAsync(null) call, and
 * stops by doing nothing and completing at once.
 */
using LanriLio.Bridge.DeviceRegistry;
using System.Threading.Tasks;

internal abstract class AsyncDeviceBase : DeviceBase
{
    public AsyncDeviceBase(ProtocolBase protocol, bool reacquire) : base(protocol, reacquire)
    {
        SignalRange = RegistryDevice.Range.Medium;
    }

    protected override async Task ExecuteAsync()
    {
        await RefreshAsync(null);
    }

    protected override Task StopAsync() { return Task.CompletedTask; }
}
