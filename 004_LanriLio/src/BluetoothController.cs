/*
 * Keeps one shared, reference-counted Bluetooth receiver that turns adapter, bond, ACL and UUID
 * broadcasts into .NET events and awaitable tasks. Acquire creates the instance, which registers
 * for five broadcast actions on its own handler thread, and the last Release unregisters it. SDP
 * UUID fetches are queued and run one at a time: the queue head's fetch is started, and the UUID
 * broadcast for that device completes its task and starts the next live request. Enable and
 * disable calls return tasks that the state-changed broadcast completes, and turning the adapter
 * off cancels every queued UUID request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.OS;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Content;
using Android.Content.PM;

using Nito.AsyncEx;

using LanriLio.Util;

using static Android.Bluetooth.BluetoothAdapter;

/// <summary>
/// Manages Bluetooth.
/// </summary>
internal class BluetoothController : BroadcastReceiver
{
    private const string LogTag = "TalratixBluetoothManager";

    private static readonly Logger Log = Logger.GetInstance(
        typeof(BluetoothController).FullName, LogTag);


    //
    // Singleton implementation
    //

    private static volatile BluetoothController instance;
    /// <summary>
    /// Guards creation, counting and teardown of the shared instance so Acquire and Release from
    /// different threads see one consistent count.
    /// </summary>
    private static object instanceLock = new object();

    /// <summary>
    /// Changed only under instanceLock; when Release brings it to zero the instance is unregistered
    /// and discarded.
    /// </summary>
    private int referenceCount;  // Number of activities holding an instance


    /// <summary>
    /// Acquires a reference and returns an instance of
    /// the Bluetooth manager.
    /// </summary>
    /// <remarks>
    /// <see cref="Release"/> should be called when
    /// the activity holding the instance is to be destroyed.
    /// </remarks>
    /// <returns>The Bluetooth manager instance.</returns>
    public static BluetoothController Acquire()
    {
        lock (instanceLock)
        {
            // A new instance is built only after the previous one was fully released, so each
            // instance registers its receiver once; the constructor's NotSupportedException
            // reaches the caller here.
            if (instance == null)
                instance = new BluetoothController();

            instance.referenceCount++;

            return instance;
        }
    }


    /// <summary>
    /// Releases a reference.
    /// </summary>
    public static void Release()
    {
        lock (instanceLock)
        {
            if (instance.referenceCount <= 0)
                throw new InvalidOperationException("No active instance");

            // Example: two Acquire calls give a count of 2; the first Release leaves 1, and the
            // second reaches 0, unregisters the receiver and clears instance so the next Acquire
            // builds a fresh one.
            if (--instance.referenceCount == 0)
            {
                // All references to this object removed.
                instance.Unregister();
                instance = null;
            }
        }
    }


    /// <summary>
    /// Checks whether Bluetooth is supported.
    /// </summary>
    /// <returns><c>true</c> if Bluetooth is supported; otherwise <c>false</c>.</returns>
    public static bool IsBluetoothSupported()
    {
        // Both the platform feature and a non-null adapter are required; a device that reports the
        // feature but has no adapter still yields false.
        if (AppHost.AppContext.PackageManager.HasSystemFeature(
            PackageManager.FeatureBluetooth))
        {
            if (((BluetoothManager)AppHost.AppContext
                 .GetSystemService(Context.BluetoothService))
                .Adapter != null)
            {
                return true;
            }

            Log.Debug("Adapter = null");
        }
        else
        {
            Log.Debug("BLUETOOTH feature = false");
        }

        return false;
    }


    private readonly BluetoothManager manager;


    private BluetoothManager Manager
    {
        get { return manager; }
    }


    internal class AdapterStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// PreviousState comes from the broadcast's previous-state extra and NewState from its
        /// current-state extra.
        /// </summary>
        public Android.Bluetooth.State PreviousState, NewState;
        public AdapterStateChangedEventArgs(Android.Bluetooth.State previousState, Android.Bluetooth.State newState)
        {
            PreviousState = previousState; NewState = newState;
        }
    }
    /// <summary>
    /// A dual-mode device produces one of these for DeviceConnectionChanged and another for
    /// DeviceStatusChanged on the same ACL broadcast.
    /// </summary>
    internal class DeviceConnectionEventArgs : EventArgs
    {
        public BluetoothDevice Device;
        public bool IsConnected;
        public DeviceConnectionEventArgs(BluetoothDevice device, bool isConnected)
        {
            Device = device; IsConnected = isConnected;
        }
    }


    /// <summary>
    /// Raised on <see cref="BluetoothAdapter.ActionStateChanged"/>.
    /// </summary>
    public event EventHandler<AdapterStateChangedEventArgs> AdapterStateChanged;


    /// <summary>
    /// Raised when a classic or dual-mode device is connected or disconnected.
    /// </summary>
    public event EventHandler<DeviceConnectionEventArgs> DeviceConnectionChanged;


    public event EventHandler<BluetoothDevice> DeviceBonded;
    public event EventHandler<BluetoothDevice> DeviceBondRemoved;


    /// <summary>
    /// Raised when an LE or dual-mode device is connected or disconnected.
    /// </summary>
    public event EventHandler<DeviceConnectionEventArgs> DeviceStatusChanged;


    private readonly AsyncLock queueLock = new AsyncLock();

    /// <summary>
    /// FIFO of SDP requests; the head is the one whose fetch has been started, and every access
    /// happens under queueLock.
    /// </summary>
    private Queue<PendingUuidRequest> uuidRequests = new Queue<PendingUuidRequest>();

    private readonly AsyncLock sdpLock = new AsyncLock();


    private HandlerThread handlerThread;

    public Handler callbackHandler;


    private TaskCompletionSource<bool> enableCompletion;
    private TaskCompletionSource<bool> disableCompletion;


    /// <summary>
    /// Serializes OnReceive so one broadcast is handled fully, including its awaits, before the
    /// next starts.
    /// </summary>
    private AsyncLock receiveLock = new AsyncLock();

    private bool unregistered;


    private class PendingUuidRequest
    {
        private readonly TaskCompletionSource<bool> completion;


        private readonly BluetoothDevice device;

        private CancellationToken token;


        public TaskCompletionSource<bool> Completion
        {
            get { return completion; }
        }

        public BluetoothDevice Device
        {
            get { return device; }
        }

        public bool IsCanceled
        {
            get { return token.IsCancellationRequested; }
        }


        public PendingUuidRequest(BluetoothDevice requestDevice, CancellationToken cancellationToken)
        {
            device = requestDevice;

            completion = new TaskCompletionSource<bool>();

            token = cancellationToken;
            // If the token is already canceled, Register runs Cancel at once, so the request's
            // task is canceled before it is queued.
            cancellationToken.Register(Cancel);
        }


        private void Cancel()
        {
            Completion.TrySetCanceled();
        }
    }


    /// <summary>
    /// Asynchronously schedule a SDP protocol service
    /// discovery run for a remote ACL device.
    /// </summary>
    /// <remarks>
    /// The task will be canceled when <paramref name="cancellationToken"/> is canceled.
    /// </remarks>
    /// <param name="device"></param>
    /// <param name="cancellationToken"></param>
    /// <returns>
    /// A task that completes when the UUIDs of the device have been fetched.
    /// </returns>
    public async Task Adapter(BluetoothDevice device,
                              CancellationToken cancellationToken)
    {
        // Queued requests are handled strictly in order, so this task also waits for every request
        // queued ahead of it.
        var request = new PendingUuidRequest(device, cancellationToken);

        await EnqueueAsync(request);

        // Completes when the UUID broadcast for this device reaches the head of the queue; a
        // canceled token or CancelAllAsync makes this await throw TaskCanceledException.
        await request.Completion.Task;
    }


    // Adds a request to the queue and starts it when no other request is pending.
    private async Task EnqueueAsync(PendingUuidRequest request)
    {
        using (await queueLock.LockAsync())
        {
            uuidRequests.Enqueue(request);

            // A count of one means the queue was empty and no fetch is running, so this request
            // starts now; otherwise StartNextRequest starts it when its turn comes.
            if (uuidRequests.Count == 1)
                request.Device.FetchUuidsWithSdp();
        }
    }


    public bool IsEnabled
    {
        get
        {
            // IsBluetoothSupported runs first, so Manager.Adapter is only read once it is known to
            // be non-null.
            return IsBluetoothSupported() && Manager.Adapter.IsEnabled;
        }
    }


    public ICollection<BluetoothDevice> BondedDevices
    {
        get
        {
            if (Manager.Adapter == null)
                return null;

            return Manager.Adapter.BondedDevices;
        }
    }


    public Task<bool> EnableAdapterAsync()
    {
        if (!IsBluetoothSupported())
            return Task.FromResult(false);

        if (Manager.Adapter.IsEnabled)
            return Task.FromResult(true);

        // This task completes only when a state-changed broadcast reports On. When Enable()
        // returns false, the method returns false at once.
        enableCompletion = new TaskCompletionSource<bool>();
        // The completion is created before Enable is called so a fast state-changed broadcast
        // already finds it.
        if (!Manager.Adapter.Enable()) return Task.FromResult(false);

        return enableCompletion.Task;
    }


    public BluetoothLeScanner LeScanner
    {
        get { return Manager.Adapter.BluetoothLeScanner; }
    }

    public BluetoothAdapter LocalAdapter
    {
        get { return Manager.Adapter; }
    }


    public async Task<bool> DisableAdapterAsync()
    {
        if (Manager.Adapter == null)
            return false;

        if (!Manager.Adapter.IsEnabled)
            return true;

        // Queued UUID requests are canceled before the adapter goes down, so their callers are
        // released instead of waiting for broadcasts.
        await CancelAllAsync();

        disableCompletion = new TaskCompletionSource<bool>();
        if (!Manager.Adapter.Disable()) return false;
        // Resumes when OnReceive sees the Off state and sets this completion.
        await disableCompletion.Task;

        return true;
    }


    private void StartNextRequest()
    {
        // Looks at no more than the current number of entries. Example: with A and B canceled and
        // C live, A and B are dropped and C's fetch starts; if every entry is canceled the queue
        // ends empty and nothing starts.
        for (var count = uuidRequests.Count; count > 0; --count)
        {
            // Called only from the UUID broadcast handling, which already holds queueLock.
            var request = uuidRequests.Peek();

            if (request.IsCanceled)
            {
                uuidRequests.Dequeue();
                continue;
            }

            request.Device.FetchUuidsWithSdp();

            break;
        }
    }


    // Cancels all pending UUID requests.
    private async Task CancelAllAsync()
    {
        using (await queueLock.LockAsync())
        {
            // TrySetCanceled does nothing for requests already canceled through their token, so
            // each entry is drained without error.
            while (uuidRequests.Count > 0)
                uuidRequests.Dequeue().Completion.TrySetCanceled();
        }
    }


    // The actual Android receiver event handler of events broadcasted to this component
    public override async void OnReceive(Context context, Intent intent)
    {
        // The method is async void, so any exception is caught and logged here instead of escaping
        // onto the receiver thread.
        try
        {
            using (await receiveLock.LockAsync())
            {
                Android.Bluetooth.State s1, s2;

                switch (intent.Action)
                {
                    case BluetoothAdapter.ActionStateChanged:
                        // A missing extra falls back to int.MinValue, which matches none of the
                        // states tested below.
                        s1 = (Android.Bluetooth.State)intent.GetIntExtra(ExtraState, int.MinValue);
                        s2 = (Android.Bluetooth.State)intent.GetIntExtra(ExtraPreviousState, int.MinValue);

                        AdapterStateChanged
                             ?.Invoke(this, new AdapterStateChangedEventArgs(s2, s1));


                        // On completes a pending enable; TurningOff and Off both cancel queued
                        // UUID requests, and only Off completes a pending disable.
                        if (s1 == Android.Bluetooth.State.On)
                            enableCompletion?.TrySetResult(true);
                        else if (s1 == Android.Bluetooth.State.TurningOff)
                            await CancelAllAsync();
                        else if (s1 == Android.Bluetooth.State.Off)
                        {
                            await CancelAllAsync();

                            disableCompletion?.TrySetResult(true);
                        }
                        break;

                    case BluetoothDevice.ActionBondStateChanged:
                        var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                        // Bond changes are reported only for classic and dual-mode devices; other
                        // bond states such as bonding raise no event.
                        if (device.Type == BluetoothDeviceType.Classic || device.Type == BluetoothDeviceType.Dual)
                        {
                            var bondState = device.BondState;

                            if (bondState == Bond.None)
                            {
                                Log.Debug("Bond bonding: {0}", device);
                                DeviceBondRemoved?.Invoke(this, device);
                            }
                            else if (bondState == Bond.Bonded)
                            {
                                Log.Debug("Bond bonded: {0}", device);
                                DeviceBonded?.Invoke(this, device);
                            }
                        }

                        break;

                    case BluetoothDevice.ActionAclConnected:
                    case BluetoothDevice.ActionAclDisconnected:

                        device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                        Log.Debug("Device: {0} {1}", device,
                                 intent.Action == BluetoothDevice.ActionAclConnected ? "connected" : "disconnected");

                        // Classic and LE checks are separate, so a dual-mode device raises both
                        // DeviceConnectionChanged and DeviceStatusChanged.
                        if (device.Type == BluetoothDeviceType.Classic || device.Type == BluetoothDeviceType.Dual)
                        {
                            DeviceConnectionChanged
                                 ?.Invoke(this, new DeviceConnectionEventArgs(device, intent.Action == BluetoothDevice.ActionAclConnected));
                        }

                        if (device.Type == BluetoothDeviceType.Le || device.Type == BluetoothDeviceType.Dual)
                        {
                            DeviceStatusChanged
                                 ?.Invoke(this, new DeviceConnectionEventArgs(device, intent.Action == BluetoothDevice.ActionAclConnected));
                        }

                        break;

                    case BluetoothDevice.ActionUuid:
                        var sdpDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                        // LE-only devices are ignored because only classic and dual-mode devices
                        // are ever queued for SDP.
                        if (sdpDevice.Type != BluetoothDeviceType.Dual && sdpDevice.Type != BluetoothDeviceType.Classic)
                            break;

                        // queueLock guards this dequeue against a concurrent EnqueueAsync or
                        // CancelAllAsync.
                        using (await queueLock.LockAsync())
                        {
                            if (uuidRequests.Count > 0)
                            {
                                var service = uuidRequests.Peek();

                                // Only a broadcast for the queue head's device completes a
                                // request; broadcasts for any other device leave the queue
                                // untouched, and a canceled head stays queued until its device's
                                // broadcast arrives.
                                if (service.Device.Equals(sdpDevice))
                                {
                                    Log.Debug("Service: {0}, Complete", sdpDevice);

                                    uuidRequests.Dequeue();
                                    service.Completion.TrySetResult(true);

                                    // Starts the next live request's fetch while the lock is still
                                    // held, so no new EnqueueAsync can start a second fetch at the
                                    // same time.
                                    StartNextRequest();
                                }
                            }
                        }

                        break;
                }
            }
        }
        catch (Exception e)
        {
            Log.Error("ReceiverError: " + e);
        }
    }


    public void Unregister()
    {
        // The flag makes a repeated call do nothing, so the receiver is unregistered and the
        // thread stopped once.
        if (!unregistered)
        {
            AppHost
                 .AppContext.UnregisterReceiver(this);

            unregistered = true;

            // A null token removes every pending callback and message before the looper thread is
            // quit.
            callbackHandler.RemoveCallbacksAndMessages(null);
            handlerThread.Quit();
        }
    }


    private BluetoothController()
    {
        // Fails construction, and so Acquire, when the platform feature or the adapter is absent.
        if (!IsBluetoothSupported())
            throw new NotSupportedException("Bluetooth not supported or turned off");


        manager = (BluetoothManager)AppHost.AppContext.GetSystemService(Context.BluetoothService);


        // These five actions are exactly the ones OnReceive handles; any action not listed is
        // never delivered to it.
        IntentFilter filter = new IntentFilter();
        filter.AddAction(BluetoothAdapter.ActionStateChanged);
        filter.AddAction(BluetoothDevice.ActionAclConnected);
        filter.AddAction(BluetoothDevice.ActionAclDisconnected);
        filter.AddAction(BluetoothDevice.ActionUuid);
        filter.AddAction(BluetoothDevice.ActionBondStateChanged);


        handlerThread = new HandlerThread("BluetoothManagerReceiver");
        handlerThread.Start();

        callbackHandler = new Handler(handlerThread.Looper);

        // Passing callbackHandler makes OnReceive run on the dedicated handler thread instead of
        // the main thread; the null argument means no broadcaster permission is required.
        AppHost
             .AppContext.RegisterReceiver(this, filter, null, callbackHandler);
    }
}
