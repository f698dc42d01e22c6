/*
 * Exposes bonded classic Bluetooth devices that advertise the SPP UUID as SppConnection devices,
 * stored in the shared devices dictionary under their upper-cased address. Configuration acquires
 * the shared BluetoothController and watches adapter state. OpenBluetoothAdapterAsync then
 * subscribes to bond and connection events and starts the protocol, and CloseBluetoothAdapterAsync
 * undoes this and disconnects and disposes every stored device. Each scan waits for
 * configurationDone, then walks bonded devices under deviceLock through ProcessDeviceAsync, which
 * ends in MakeDeviceAvailableAsync. The async void event handlers log exceptions instead of
 * rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content.PM;
using Android.OS;
using Java.Util;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Util;
using Nito.AsyncEx;

internal class PkSppDeviceProvider : SppProtocol
{
    private const string Tag = "DroidSppProtocol";

    private static readonly Logger Logger = Logger.GetInstance(ResourceStrings.Get(26229), ResourceStrings.Get(7670));

    /// <summary>
    /// Serial Port Profile (SPP) service UUID.
    /// </summary>
    public static readonly UUID SppUuid = UUID.FromString(ResourceStrings.Get(26218));

    /// <summary>
    /// Serializes opening and closing, so the IsStarted check, the event subscriptions and the
    /// start or stop happen as one step.
    /// </summary>
    private AsyncLock adapterLock = new AsyncLock();

    /// <summary>
    /// Set when the adapter first opens and never reset here, so only scans that run before a
    /// successful open have to wait.
    /// </summary>
    private AsyncManualResetEvent configurationDone = new AsyncManualResetEvent(false);

    /// <summary>
    /// Taken only by OnBluetoothStateChanged, so adapter on/off transitions are handled one at a
    /// time.
    /// </summary>
    private AsyncLock connectionLock = new AsyncLock();

    /// <summary>
    /// Taken only in DisposeDeviceAsync, so ConnectAsync calls coming from different connections
    /// run one at a time.
    /// </summary>
    private readonly AsyncLock availableDevicesLock = new AsyncLock();

    public PkSppDeviceProvider(ProtocolHost host) : base(host)
    {
        // Fails fast when the system feature is missing or no adapter exists, so an instance only
        // exists where Bluetooth hardware is present.
        if (!AppHost.AppContext.PackageManager.HasSystemFeature(ResourceStrings.Get(10052)))
        {
            throw new InvalidOperationException(ResourceStrings.Get(26149));
        }

        if (((BluetoothManager)AppHost.AppContext.GetSystemService(ResourceStrings.Get(22664))).Adapter == null)
        {
            throw new InvalidOperationException(ResourceStrings.Get(26176));
        }
    }

    public override bool ShouldPeriodicallyScan => true;

    private BluetoothController Protocol { get; set; }
    private CancellationTokenSource ScanCancellationTokenSource { get; set; }
    private bool IsScanning { get; set; }

    private async Task OpenBluetoothAdapterAsync()
    {
        try
        {
            using (await this.adapterLock.LockAsync())
            {
                // When the adapter is disabled, configurationDone stays unset. Scans then wait
                // until OnBluetoothStateChanged reopens the adapter after it turns on, or until
                // their token is cancelled.
                if (this.IsStarted || !this.Protocol.IsEnabled)
                {
                    return;
                }

                // Set before StartAsync so that RunScanAsync calls already waiting are released.
                this.configurationDone.Set();

                // Attached only here and detached in CloseBluetoothAdapterAsync, so each
                // open/close pair leaves at most one subscription per handler.
                this.Protocol.DeviceBonded += this.OnDeviceBonded;
                this.Protocol.DeviceBondRemoved += this.OnDeviceBondRemoved;
                this.Protocol.DeviceStatusChanged += this.OnDeviceStatusChanged;

                await this.StartAsync(null);
            }
        }
        catch (Exception e)
        {
            Logger.Error(ResourceStrings.Get(26511) + e);
        }
    }

    protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
    {
        // On Android 6 and later, a denied runtime permission aborts configuration before the
        // controller is acquired, so no matching Release is owed.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.M && AppHost.AppContext.CheckSelfPermission(ResourceStrings.Get(9299)) == Permission.Denied)
        {
            throw new LanriLioException(new SessionError(ResourceStrings.Get(26530), false));
        }

        // Paired with BluetoothController.Release in UnconfigureAsyncLocked.
        this.Protocol = BluetoothController.Acquire();
        this.Protocol.AdapterStateChanged += this.OnBluetoothStateChanged;

        ConfigureProtocolResponse response = await base.ConfigureAsyncLocked(cmd);
        // Runs after base configuration. It returns quietly if the adapter is off, and
        // OnBluetoothStateChanged opens it later.
        await this.OpenBluetoothAdapterAsync();

        return response;
    }

    async void OnDeviceBonded(object sender, BluetoothDevice device)
    {
        try
        {
            using (await this.deviceLock.LockAsync())
            {
                // A newly bonded device is processed first, which may create its connection. Any
                // stored connection for that address is then disconnected with the flag true,
                // whereas bond removal passes false.
                await this.ProcessDeviceAsync(device, CancellationToken.None);

                string deviceAddress = device.Address.ToUpper();
                if (this.devices.TryGetValue(deviceAddress, out ProtocolDevice sppDevice))
                {
                    await ((SppConnection)sppDevice).DisconnectAsync(true);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(ResourceStrings.Get(26564) + e);
        }
    }

    async void OnDeviceBondRemoved(object sender, BluetoothDevice device)
    {
        try
        {
            using (await this.deviceLock.LockAsync())
            {
                string deviceAddress = device.Address.ToUpper();
                if (this.devices.TryGetValue(deviceAddress, out ProtocolDevice storedDevice))
                {
                    SppConnection sppDevice = (SppConnection)storedDevice;
                    // After disconnecting, the device is marked Unreachable and its pairing is
                    // cleared. It is disposed last because those calls still use it.
                    this.devices.Remove(deviceAddress);

                    await sppDevice.DisconnectAsync(false);

                    await this.DeviceKey.SetRangeAsync(sppDevice, sppDevice.DeviceId, RegistryDevice.Range.Unreachable, null);

                    await this.UpdateDevicePairingAsync(sppDevice, false);

                    sppDevice.Dispose();
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(ResourceStrings.Get(26390) + e);
        }
    }

    async void OnDeviceStatusChanged(object sender, BluetoothController.DeviceConnectionEventArgs e)
    {
        try
        {
            // Only disconnections are acted on: a known device is asked to reconnect, and unknown
            // addresses are ignored.
            if (e.IsConnected)
            {
                return;
            }

            using (await this.deviceLock.LockAsync())
            {
                string deviceAddress = e.Device.Address.ToUpper();
                if (this.devices.TryGetValue(deviceAddress, out ProtocolDevice sppDevice))
                {
                    await ((SppConnection)sppDevice).ReconnectAsync();
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ResourceStrings.Get(26406) + ex);
        }
    }

    private async Task ReconnectAllDevicesAsync()
    {
        using (await this.deviceLock.LockAsync())
        {
            // Starts every reconnect at once. WhenAll waits for all of them and then surfaces any
            // failure.
            List<Task> actions = new List<Task>();
            foreach (ProtocolDevice device in this.devices.Values)
            {
                actions.Add(((SppConnection)device).ReconnectAsync());
            }

            await Task.WhenAll(actions);
        }
    }

    private async Task CloseBluetoothAdapterAsync(ProtocolError reason = null)
    {
        try
        {
            using (await this.adapterLock.LockAsync())
            {
                if (!this.IsStarted)
                {
                    return;
                }

                // Stops before unsubscribing. Locks are taken as adapterLock then deviceLock, the
                // same order OpenBluetoothAdapterAsync and the handlers imply.
                await this.StopAsync(reason);

                this.Protocol.DeviceBonded -= this.OnDeviceBonded;
                this.Protocol.DeviceBondRemoved -= this.OnDeviceBondRemoved;
                this.Protocol.DeviceStatusChanged -= this.OnDeviceStatusChanged;

                using (await this.deviceLock.LockAsync())
                {
                    foreach (ProtocolDevice storedDevice in this.devices.Values)
                    {
                        SppConnection device = storedDevice as SppConnection;
                        await device.DisconnectAsync(false);
                        device.Dispose();
                    }

                    // Cleared after every device is disconnected and disposed, so the next open
                    // starts with an empty dictionary.
                    this.devices.Clear();
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(ResourceStrings.Get(19207) + e);
        }
    }

    protected async override Task UnconfigureAsyncLocked()
    {
        // Unsubscribing first keeps an adapter change during teardown from reopening the adapter.
        this.Protocol.AdapterStateChanged -= this.OnBluetoothStateChanged;
        await this.CloseBluetoothAdapterAsync(null);
        BluetoothController.Release();
        this.Protocol = null;

        await base.UnconfigureAsyncLocked();
    }

    public override async Task<DeviceBase> AddDevice(string deviceId, SortedJsonObject hwId)
    {
        ProtocolDevice device;
        // The address is read from nested hwId fields and used as the dictionary key.
        var addr = (string)hwId[ResourceStrings.Get(7104)][ResourceStrings.Get(9557)];

        using (await this.deviceLock.LockAsync())
        {
            // This will be called by the device registration process.
            // The device might already have been created when the device was discovered.
            if (!this.devices.TryGetValue(addr, out device))
            {
                // Created without a BluetoothDevice. MakeDeviceAvailableAsync later sees
                // BluetoothDevice as null, so its condition becomes !(false) = true, and it calls
                // Device(device) and flags the device as new.
                device = new SppConnection(this, null);
                this.devices[addr] = device;
            }

            device.HwId = hwId;
            ((RegistryDevice)device).DeviceId = deviceId;
        }

        return device;
    }

    protected override async Task RunScanAsync(PowerState.PowerStateKind power, CancellationToken token, Func<bool> periodicScansWereCancelled)
    {
        using (var cancelled = new CancellationTokenTaskSource<object>(token))
        {
            // Waits for either configuration or cancellation. If cancelled, the loop below breaks
            // on its first device.
            await Task.WhenAny(this.configurationDone.WaitAsync(), cancelled.Task);
        }

        using (await this.deviceLock.LockAsync())
        {
            // Filters out LE-only bonded devices, since SPP runs over classic RFCOMM.
            foreach (BluetoothDevice device in this.Protocol.BondedDevices.Where(d => d.Type == BluetoothDeviceType.Classic || d.Type == BluetoothDeviceType.Dual))
            {
                if (token.IsCancellationRequested)
                {
                    Logger.Debug(ResourceStrings.Get(26495));
                    break;
                }

                await this.ProcessDeviceAsync(device, token);
            }
        }
    }

    private bool IsConnectedRfcommSocketAvailable(BluetoothDevice device)
    {
        // GetUuids returns the device's cached service UUIDs; null means none are known, which is
        // treated as no SPP support.
        ParcelUuid[] localUuids = device.GetUuids();
        if (localUuids == null)
        {
            return false;
        }

        for (int i = 0; i < localUuids.Length; i++)
        {
            if (localUuids[i].Uuid.Equals(SppUuid))
            {
                return true;
            }
        }

        return false;
    }

    private async Task ProcessDeviceAsync(BluetoothDevice device, CancellationToken token)
    {
        string deviceAddress = device.Address.ToUpper();
        // A known address, or cached UUIDs that include SPP, makes the device available at once.
        // Otherwise Protocol.Adapter(device, token) is awaited and the UUIDs are checked again. A
        // device still lacking SPP is skipped.
        if (this.devices.TryGetValue(deviceAddress, out ProtocolDevice _) || (device.GetUuids() != null && this.IsConnectedRfcommSocketAvailable(device)))
        {
            Logger.Debug(ResourceStrings.Get(26478), device);

            await this.MakeDeviceAvailableAsync(device);
        }
        else
        {
            await this.Protocol.Adapter(device, token);

            if (this.IsConnectedRfcommSocketAvailable(device))
            {
                Logger.Debug(ResourceStrings.Get(39052), device);

                await this.MakeDeviceAvailableAsync(device);
            }
        }
    }

    async void OnBluetoothStateChanged(object sender, BluetoothController.AdapterStateChangedEventArgs e)
    {
        try
        {
            using (await this.connectionLock.LockAsync())
            {
                // Only transitions that cross State.On are acted on. For example, Off to TurningOn
                // is ignored, TurningOn to On opens the adapter, and On to TurningOff closes it.
                if (e.PreviousState != Android.Bluetooth.State.On && e.NewState == Android.Bluetooth.State.On)
                {
                    Logger.Debug(ResourceStrings.Get(39084));
                    await this.OpenBluetoothAdapterAsync();
                }
                else if (e.PreviousState == Android.Bluetooth.State.On && e.NewState != Android.Bluetooth.State.On)
                {
                    Logger.Debug(ResourceStrings.Get(39107));
                    await this.CloseBluetoothAdapterAsync(null);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ResourceStrings.Get(25927) + ex);
        }
    }

    // Called only by SppConnection's status monitor loop (PollAsync), which retries until a
    // connect succeeds; the device is therefore connected here, not disposed.
    public async Task DisposeDeviceAsync(SppConnection device)
    {
        // Holding the lock while awaiting makes every caller wait until the current connect
        // finishes.
        using (await this.availableDevicesLock.LockAsync())
        {
            await device.ConnectAsync();
        }
    }

    async private Task MakeDeviceAvailableAsync(BluetoothDevice device)
    {
        bool newSppDevice = false;
        string deviceAddress = device.Address.ToUpper();
        SppConnection sppDevice;
        if (this.devices.TryGetValue(deviceAddress, out ProtocolDevice storedDevice))
        {
            sppDevice = (SppConnection)storedDevice;
            // An existing entry is rebound through Device(device) when it has no BluetoothDevice,
            // or when it is registered but offline. For example, BluetoothDevice set, IsRegistered
            // true and Online false gives !(true && false) = true, so it is rebound. If registered
            // and online, or if unregistered, it is kept as is.
            if (!(sppDevice.BluetoothDevice != null && (!sppDevice.IsRegistered || sppDevice.Online)))
            {
                await sppDevice.Device(device);
                newSppDevice = true;
            }
        }
        else
        {
            // A brand-new entry starts with newSppDevice false unless TryAssignHwIdentity reports
            // a change.
            sppDevice = new SppConnection(this, device);
            this.devices[deviceAddress] = sppDevice;
        }

        // The OR keeps the flag true if either the rebind or the identity assignment marked the
        // device as new.
        newSppDevice |= this.TryAssignHwIdentity(deviceAddress, sppDevice);
        Logger.Info(ResourceStrings.Get(39156), sppDevice);
        await this.UpdateDeviceAsync(sppDevice, newSppDevice);
    }
}
