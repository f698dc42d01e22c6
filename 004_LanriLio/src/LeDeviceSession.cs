/*
 * Wraps one Bluetooth LE GATT connection as a device store. TryVerifyAsync either takes a supplied
 * identity or connects once, reads the services and the status, and records HwId, manufacturer and
 * model number. After StartMonitoring, a polling loop repeatedly runs StartAsync, which discovers
 * the peripheral and checks its fresh status against HwId. Connection changes and characteristic
 * notifications are handled one at a time under a shared async lock. A match pauses polling and a
 * disconnect resumes it, while the overridden read, write and notify methods turn failed GATT
 * calls into LanriLioException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.Bluetooth;

using Nito.AsyncEx;

using Newtonsoft.Json.Linq;

using LanriLio.Util;

internal sealed class LeDeviceSession : StoreBase
{
    private const bool _LOG_DISCOVERY_ = true;

    private static readonly Logger LOGGER = Logger.GetInstance("E.py", "DeviceAndroid");

    private GattConnection peripheral;
    /// <summary>
    /// Incremented at the start of every connecting TryVerifyAsync and reset to zero only when that
    /// attempt fully succeeds, so it counts consecutive failed attempts; it also appears in log
    /// messages.
    /// </summary>
    private int pairAttempt;
    private int priority;
    private bool isConnectable;
    /// <summary>
    /// Runs StartAsync at the discovery interval; ValidateDeviceAsync pauses it on a match and
    /// StopAsync resumes it.
    /// </summary>
    private PollingLoop pollingLoop;
    private ServiceContainer services;
    /// <summary>
    /// Serializes OnConnectionChanged and OnCharacteristicChanged, so a notification is not applied
    /// while a connection change is validating or stopping the device.
    /// </summary>
    private readonly AsyncLock gattLock = new AsyncLock();
    /// <summary>
    /// Outcome of the most recent ValidateDeviceAsync; before any validation it holds the enum
    /// default, Cancelled.
    /// </summary>
    private VerificationResult verification;

    public void Log(string msg)
    {
        LOGGER.Debug(" :" + msg);
    }

    // Property:
    //      Peripheral:     GATT connection of this device.
    public GattConnection Peripheral
    {
        get { return peripheral; }
        private set { peripheral = value; }
    }

    // Property:
    //      PairAttempt:        Number of pairing attempts.
    public int PairAttempt
    {
        get { return pairAttempt; }
        set { pairAttempt = value; }
    }

    // Property:
    //      Priority:       Validation order among candidates; failed verifications lower it.
    public int Priority
    {
        get { return priority; }
        set { priority = value; }
    }

    // Property:
    //      IsConnectable:      Whether the last advertisement said the device accepts connections.
    public bool IsConnectable
    {
        get { return isConnectable; }
        set { isConnectable = value; }
    }

    // Property:
    //      Model:   GATT services offered by this device
    protected override ServiceContainer Model
    {
        get { return services; }
    }

    /// <summary>
    /// The store key is the uppercased address, so "aa:bb" and "AA:BB" name the same device.
    /// </summary>
    public LeDeviceSession(GattConnection peripheral, BleDeviceScanner scanner) : base(peripheral.Device.Address.ToUpper(), scanner)
    {
        Peripheral = peripheral;
        // Subscribed here rather than in StartMonitoring, so notifications reach SetValueAsync
        // from construction on.
        Peripheral.CharacteristicChanged += OnCharacteristicChanged;

        DisplayName = peripheral.Device.Name;

        pollingLoop = new PollingLoop(new PollingLoop.LoopAction(StartAsync), AppConstants.DiscoveryInterval);
    }

    /// <summary>
    /// Waits for service discovery and then replaces the service container, so Model stays null
    /// until the first successful call.
    /// </summary>
    private async Task InitializeAsync(CancellationToken token)
    {
        await Peripheral.WaitForServicesAsync(token);
        BuildServices();
    }

    /// <summary>
    /// A non-null identity becomes HwId and the method returns true with no radio traffic;
    /// otherwise it connects, reads the identity and releases the connection in every outcome.
    /// </summary>
    public async Task<bool> TryVerifyAsync(SortedJsonObject identity, CancellationToken token)
    {
        if (identity != null)
        {
            HwId = identity;
            return true;
        }

        try
        {
            PairAttempt++;
            // The connect is bounded by both the caller's token and SettleDelay; either
            // cancellation throws and ends in the catch below as false.
            using (var timeout = new CancellationTokenSource(AppConstants.SettleDelay))
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token))
            {
                if (!await Peripheral.ConnectAsync(false, linked.Token))
                {
                    throw new InvalidOperationException("Pairing error: task returned false.");
                }
            }

            // A separate AuthenticationTimeout budget covers service discovery plus the status
            // read, so a slow connect does not eat into it.
            using (var timeout = new CancellationTokenSource(AppConstants.AuthenticationTimeout))
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout.Token))
            {
                await InitializeAsync(linked.Token);
                HwId = await CollectStatusAsync(linked.Token);
                // The null-conditional chain leaves Manufacturer null, instead of throwing, when
                // an inner key is absent.
                Manufacturer = (string)HwId[ResourceStrings.Lookup(7080)]?[ResourceStrings.Lookup(39632)]?[ResourceStrings.Lookup(39622)];
                ModelNumber = (string)HwId[ResourceStrings.Lookup(7080)]?[ResourceStrings.Lookup(39632)]?[ResourceStrings.Lookup(17405)];
            }

            // Reached only when connect, discovery and status read all succeeded.
            PairAttempt = 0;
        }
        catch (Exception e)
        {
            // Every failure, including cancellation or a false connect result, is reported as
            // false instead of being thrown.
            LOGGER.Debug("connectDone:" + PairAttempt + " " + e.Message);
            return false;
        }
        finally
        {
            // Runs after success and failure alike, so no GATT connection is left open by
            // verification.
            await Peripheral.DisconnectAsync();
            await Peripheral.CloseAsync(false, false);
        }
        return true;
    }

    /// <summary>
    /// Reads the status again with only a SettleDelay timeout and compares it structurally with the
    /// stored HwId; only a match activates the device, and everything else throws so the caller can
    /// disconnect.
    /// </summary>
    private async Task ValidateDeviceAsync()
    {
        try
        {
            using (var timeout = new CancellationTokenSource(AppConstants.SettleDelay))
            {
                await InitializeAsync(timeout.Token);
                var status = await CollectStatusAsync(timeout.Token);
                verification = JToken.DeepEquals(HwId, status) ? VerificationResult.Match : VerificationResult.Mismatch;
            }
        }
        catch (OperationCanceledException)
        {
            // Records the cancellation and rethrows, so OnConnectionChanged still disconnects.
            verification = VerificationResult.Cancelled;
            Log("first connect connectFail " + PairAttempt);
            throw;
        }

        if (verification == VerificationResult.Mismatch)
        {
            string message = "bs-base auth-skip " + PairAttempt;
            LOGGER.Warning(message);
            throw new InvalidOperationException(message);
        }

        // Polling is paused before activation so the loop does not rediscover a device that is
        // already active.
        pollingLoop.Pause();
        await ActivateAsync(null);
    }

    private void BuildServices()
    {
        // Snapshots the currently discovered services into a new list.
        services = new ServiceContainer(new System.Collections.Generic.List<GattService>(Peripheral.Services.Values));
    }

    /// <summary>
    /// Counterpart of the pause in ValidateDeviceAsync: marks the device unreachable and lets
    /// polling look for it again.
    /// </summary>
    private async Task StopAsync()
    {
        await SetReachableAsync(false, null);
        pollingLoop.Resume();
    }

    /// <summary>
    /// As an async void handler its exceptions cannot reach the raiser, so the outer catch logs
    /// them.
    /// </summary>
    private async void OnConnectionChanged(object sender, bool connected)
    {
        try
        {
            using (await gattLock.LockAsync())
            {
                Log(Peripheral.Device.Address + ResourceStrings.Lookup(11862) + (connected ? ResourceStrings.Lookup(7607) : ResourceStrings.Lookup(7562)));
                if (connected)
                {
                    try
                    {
                        await ValidateDeviceAsync();
                    }
                    catch
                    {
                        // Any validation failure, whether mismatch, cancellation or error, drops
                        // the link instead of leaving an unverified connection open.
                        await Peripheral.DisconnectAsync();
                    }
                }
                else
                {
                    await StopAsync();
                }
            }
        }
        catch (Exception e)
        {
            LOGGER.Error("connectANDAtt failed: " + e);
        }
    }

    /// <summary>
    /// The polling loop's action; a failed discovery throws so the iteration counts as failed, and
    /// a found device is validated directly.
    /// </summary>
    public async Task StartAsync()
    {
        Log(ResourceStrings.Lookup(39520) + Peripheral.Device.Address);
        bool found = await ((BleDeviceScanner)Protocol).DiscoverDeviceAsync(Peripheral, true);
        if (!found)
        {
            throw new InvalidOperationException("");
        }
        await ValidateDeviceAsync();
    }

    protected override Task StartMonitoring()
    {
        // Removing before adding keeps exactly one subscription if StartMonitoring runs more than
        // once.
        Peripheral.ConnectionChanged -= OnConnectionChanged;

        Peripheral.ConnectionChanged += OnConnectionChanged;

        // Resumed before starting so a loop paused by an earlier validation runs again.
        pollingLoop.Resume();
        pollingLoop.Start();
        return Task.CompletedTask;
    }

    protected override async Task ShutdownAsync()
    {
        // Unsubscribed first so the disconnect below does not fire OnConnectionChanged and resume
        // polling.
        Peripheral.ConnectionChanged -= OnConnectionChanged;

        await pollingLoop.StopAsync();
        // After stopping, the loop is left unpaused, matching the state StartMonitoring expects.
        pollingLoop.Resume();
        await Peripheral.DisconnectAsync();
        await Peripheral.CloseAsync(false, false);
    }

    private async void OnCharacteristicChanged(object sender, GattConnection.CharacteristicChangedEventArgs e)
    {
        try
        {
            using (await gattLock.LockAsync())
            {
                var characteristic = e.Characteristic;
                // Notifications without a characteristic are dropped without touching the store.
                if (characteristic == null)
                {
                    return;
                }
                await SetValueAsync(characteristic, e.Value);
            }
        }
        catch (Exception err)
        {
            LOGGER.Error("OOB PREP FAIL pingResponse err: " + err);
        }
    }

    /// <summary>
    /// Turns notifications on or off for one characteristic; a false result becomes a NetworkError
    /// naming the attribute.
    /// </summary>
    protected override async Task RegisterService(DescriptorSet attribute, bool enable)
    {
        var characteristic = attribute as GattCharacteristicEntry;
        bool succeeded;
        if (enable)
        {
            succeeded = await Peripheral.EnableNotificationsAsync(characteristic);
        }
        else
        {
            succeeded = await Peripheral.DisableNotificationsAsync(characteristic);
        }

        if (!succeeded)
        {
            throw new LanriLioException(new NetworkError(string.Format("Gatt operation error, {0}", attribute), false));
        }
    }

    protected override async Task<byte[]> ReadRaw(DescriptorSet attribute)
    {
        var characteristic = attribute as GattCharacteristicEntry;
        // The read is refused before any radio traffic unless the characteristic reports Flag2.
        if (!characteristic.Capabilities.HasFlag(Capabilities.Flag2))
        {
            throw new LanriLioException(new NetworkError(string.Format("Gatt operation error, {0} should have method READ or WRITE", attribute), false));
        }

        var result = await Peripheral.ReadCharacteristicAsync(characteristic);
        if (result.Status != GattStatus.Success)
        {
            // The failing GATT status is put in the message for diagnosis.
            throw new LanriLioException(new NetworkError(string.Format("Gatt operation error, {0} value=[{1}]", attribute, result.Status), false));
        }
        return result.Value;
    }

    protected override async Task WriteWithEncoding(DescriptorSet attribute, ToggleState io, byte[] data)
    {
        var characteristic = attribute as GattCharacteristicEntry;
        // Off requires Flag4 and On requires Flag3; any other value is rejected before writing.
        switch (io)
        {
            case ToggleState.Off:
                if (!characteristic.Capabilities.HasFlag(Capabilities.Flag4))
                {
                    throw new LanriLioException(new AuthenticationError(string.Format("Gatt operation error, {0} should have method NOTIFY", attribute), true));
                }
                break;
            case ToggleState.On:
                if (!characteristic.Capabilities.HasFlag(Capabilities.Flag3))
                {
                    throw new LanriLioException(new AuthenticationError(string.Format("Gatt operation error, {0} should have method NOTIFY", attribute), true));
                }
                break;
            default:
                throw new LanriLioException(new AuthenticationError(string.Format("Gatt operation error, {0} io={1} should choose from CliIO methods", attribute, io), true));
        }

        // A non-success status after a permitted write is raised as a TimeoutError.
        var result = await Peripheral.WriteCharacteristicAsync(characteristic, io, data);
        if (result.Status != GattStatus.Success)
        {
            throw new LanriLioException(new TimeoutError(string.Format("Gatt operation error, {0}", attribute), true));
        }
    }

    protected override async Task WriteValue(Descriptor descriptor, byte[] data)
    {
        var entry = descriptor as GattDescriptorEntry;
        // Descriptor writes skip capability checks; only the returned status decides success.
        var result = await Peripheral.WriteDescriptorAsync(entry, data);
        if (result.Status != GattStatus.Success)
        {
            throw new LanriLioException(new TimeoutError(string.Format("Gatt operation error, {0}", descriptor), true));
        }
    }

    protected override async Task<byte[]> ReadValue(Descriptor descriptor)
    {
        var entry = descriptor as GattDescriptorEntry;
        // As with writes, a non-success status becomes a TimeoutError and no value is returned.
        var result = await Peripheral.ReadDescriptorAsync(entry);
        if (result.Status != GattStatus.Success)
        {
            throw new LanriLioException(new TimeoutError(string.Format("Gatt operation error, {0}", descriptor), true));
        }
        return result.Value;
    }

    private enum VerificationResult : int
    {
        /// <summary>
        /// Being zero, Cancelled is also the value the verification field holds before any
        /// validation.
        /// </summary>
        Cancelled = 0,
        Mismatch = 1,
        Match = 2,
    }
}
