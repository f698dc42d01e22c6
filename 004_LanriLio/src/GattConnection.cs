/*
 * Wraps one Android BLE GATT link and turns its callback-based API into awaitable connect,
 * disconnect, read, write and notification calls. Public calls check State under operationLock,
 * resolve an entry to the live Android object, and push a GattOperation onto a queue guarded by
 * queueLock. Only the operation at the head of the queue is running on the device; each read or
 * write callback completes the head and starts the next. After the link comes up, service
 * discovery builds the Services, ServicesByGattKey and Characteristics maps, and only then does
 * State become Connected. Disconnect callbacks, adapter shutdown and CloseAsync all go through
 * HandleDisconnectAsync, which fails any queued work and settles the pending connect and
 * disconnect tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Android.Bluetooth;
using Android.Bluetooth.LE;
using Nito.AsyncEx;

using LanriLio.Util;


internal class GattConnection : Android.Bluetooth.BluetoothGattCallback
{
	private static readonly LanriLio.Util.Logger logger = LanriLio.Util.Logger.GetInstance("BLUETOOTH", "Driver");

	/// <summary>
	/// Supplies the Handler that ConnectGatt uses to deliver this object's callbacks.
	/// </summary>
	private BleDeviceScanner scanner;
	public Android.Bluetooth.BluetoothDevice Device { get; }
	/// <summary>
	/// Null until ConnectAsync runs and again after CloseGattAsync; the operations reach the device
	/// through it.
	/// </summary>
	private Android.Bluetooth.BluetoothGatt Gatt { get; set; }
	/// <summary>
	/// Guards the operations field and every change to the queue; it is separate from operationLock
	/// so callbacks can advance the queue while a public call is waiting on its result.
	/// </summary>
	private readonly AsyncLock queueLock = new AsyncLock();
	/// <summary>
	/// Pending GATT operations; the head is the one running on the device. It is replaced with an
	/// empty queue by ConnectAsync and set to null by CloseGattAsync, and null means new work fails
	/// at once.
	/// </summary>
	private Queue<GattOperation> operations;


	public event EventHandler<bool> ConnectionChanged;
	public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

	/// <summary>
	/// Keyed by each entry's Id, while ServicesByGattKey holds the same entries under
	/// GattKeys.ServiceKeyOf; both are rebuilt on each successful discovery.
	/// </summary>
	public Dictionary<string, GattServiceEntry> Services { get; } = new Dictionary<string, GattServiceEntry>();
	public Dictionary<string, GattServiceEntry> ServicesByGattKey { get; } = new Dictionary<string, GattServiceEntry>();
	/// <summary>
	/// Keyed by GattKeys.CharacteristicKeyOf so OnCharacteristicChanged can map an Android
	/// characteristic back to its entry.
	/// </summary>
	public Dictionary<string, GattCharacteristicEntry> Characteristics { get; } = new Dictionary<string, GattCharacteristicEntry>();
	/// <summary>
	/// Completed true when services are discovered, false on timeout or final disconnect;
	/// TrySetResult means only the first of these counts.
	/// </summary>
	private TaskCompletionSource<bool> connectCompletion;
	private TaskCompletionSource<bool> disconnectCompletion;

	public ConnectionState State { get; private set; } = ConnectionState.Disconnected;
	/// <summary>
	/// Serializes the public calls, the connection callbacks' state changes and the timeout
	/// handler, so State checks and transitions never interleave.
	/// </summary>
	private readonly AsyncLock operationLock = new AsyncLock();
	/// <summary>
	/// When true, a lost link goes back to Connecting instead of Disconnected; DisconnectAsync
	/// clears it.
	/// </summary>
	private bool autoConnect;
	/// <summary>
	/// Acquired when the object is built and released only by CloseGattAsync with releaseAdapter
	/// true.
	/// </summary>
	private BluetoothController adapter = BluetoothController.Acquire();
	private readonly AsyncLock adapterLock = new AsyncLock();
	/// <summary>
	/// Reset when the link connects and set when discovery finishes; WaitForServicesAsync waits on
	/// it.
	/// </summary>
	private AsyncManualResetEvent servicesDiscovered = new AsyncManualResetEvent();


	public GattConnection(BluetoothDevice bluetoothDevice, BleDeviceScanner deviceScanner)
	{
		this.Device = bluetoothDevice;
		scanner = deviceScanner;
		adapter.AdapterStateChanged += OnAdapterStateChanged;
	}

	/// <summary>
	/// async void, so every failure is caught and logged here rather than lost; adapterLock keeps
	/// overlapping adapter events from closing the link twice.
	/// </summary>
	private async void OnAdapterStateChanged(object sender, BluetoothController.AdapterStateChangedEventArgs args)
	{
		try
		{
			using (await this.adapterLock.LockAsync())
			{
				// Only a change out of TurningOff closes the link. The forced disconnect ends in
				// Disconnected even with autoConnect set, and releaseAdapter false keeps this
				// handler subscribed for later adapter changes.
				if (args.PreviousState != Android.Bluetooth.State.TurningOff)
					return;

				await CloseAsync(false, true);
			}
		}
		catch (Exception ex)
		{
			logger.Error("OnNetworkConnectionAddressChanged:" + ex);
		}
	}

	/// <summary>
	/// Resolves an entry to the live Android characteristic by first matching the service on UUID
	/// and InstanceId against the entry's service, then matching a characteristic on UUID and
	/// InstanceId. Returns null if either search finds nothing.
	/// </summary>
	private Android.Bluetooth.BluetoothGattCharacteristic FindCharacteristic(GattCharacteristicEntry entry)
	{
		var service = this.Gatt.Services.Where(s => UuidExtensions.ToGuid(s.Uuid) == ((ServiceIdentity)((DescriptorSet)entry).Service).ServiceUuid && s.InstanceId == (((DescriptorSet)entry).Service as GattServiceEntry).Instance).FirstOrDefault();
		if (service == null)
			return null;
		return service.Characteristics.Where(c => UuidExtensions.ToGuid(c.Uuid) == ((ServiceIdentity)entry).ServiceUuid && c.InstanceId == entry.Instance).FirstOrDefault();
	}

	private Android.Bluetooth.BluetoothGattDescriptor FindDescriptor(GattDescriptorEntry entry)
	{
		Android.Bluetooth.BluetoothGattCharacteristic bluetoothGattCharacteristic = FindCharacteristic((GattCharacteristicEntry)entry.Characteristic);
		if (bluetoothGattCharacteristic == null)
			return null;
		// Counts only descriptors whose UUID matches, so the entry's Instance is its position
		// among same-UUID descriptors; for descriptors A, B, A and an entry with UUID A and
		// Instance 1, the third descriptor is returned.
		int index = 0;
		foreach (Android.Bluetooth.BluetoothGattDescriptor descriptor in bluetoothGattCharacteristic.Descriptors)
		{
			if (UuidExtensions.ToGuid(descriptor.Uuid) == ((ServiceIdentity)entry).ServiceUuid)
			{
				if (index == ((ServiceIdentity)entry).Instance)
					return descriptor;
				++index;
			}
		}
		return null;
	}

	/// <summary>
	/// The device is only reached through the queue; the result comes from the read callback via
	/// Completion.
	/// </summary>
	private async Task<GattResult> ReadCharacteristicCoreAsync(GattCharacteristicEntry entry)
	{
		CharacteristicReadOperation operation;
		using (await this.operationLock.LockAsync())
		{
			if (State != ConnectionState.Connected)
				return new GattReadResult(GattStatus.Failure, null);
			var charac = FindCharacteristic(entry);
			if (charac == null)
				return new GattReadResult(GattStatus.Failure, null);
			operation = new CharacteristicReadOperation(this, charac);
			await this.EnqueueOperationAsync(operation);
		}
		// Awaited after leaving operationLock so other callers, and the disconnect path that also
		// takes that lock and fails queued work, can run while the device answers.
		return await operation.Completion.Task;
	}

	public async Task<GattReadResult> ReadCharacteristicAsync(GattCharacteristicEntry entry)
	{
		return (await this.ReadCharacteristicCoreAsync(entry)) as GattReadResult;
	}

	/// <summary>
	/// On success decodes the bytes from offset to the end as UTF-8: a 5-byte value with offset 2
	/// decodes the last 3 bytes. On failure returns (false, null).
	/// </summary>
	public async Task<Tuple<bool, string>> ReadCharacteristicStringAsync(GattCharacteristicEntry entry, int offset)
	{
		string text = null;
		GattReadResult result = await this.ReadCharacteristicAsync(entry);
		if (result.Status == GattStatus.Success)
			text = Encoding.UTF8.GetString(result.Value, offset, result.Value.Length - offset);
		return Tuple.Create(result.Status == GattStatus.Success, text);
	}

	/// <summary>
	/// Calls SetCharacteristicNotification directly rather than through the queue and writes no
	/// descriptor itself; false means not connected, not found, or refused by Android.
	/// </summary>
	private async Task<bool> SetNotificationAsync(GattCharacteristicEntry entry, bool enable)
	{
		using (await this.operationLock.LockAsync())
		{
			if (State != ConnectionState.Connected)
				return false;
			Android.Bluetooth.BluetoothGattCharacteristic characteristic = FindCharacteristic(entry);
			if (characteristic == null)
				return false;
			return this.Gatt.SetCharacteristicNotification(characteristic, enable);
		}
	}

	public async Task<bool> EnableNotificationsAsync(GattCharacteristicEntry entry)
	{
		return await this.SetNotificationAsync(entry, true);
	}

	public async Task<bool> DisableNotificationsAsync(GattCharacteristicEntry entry)
	{
		return await this.SetNotificationAsync(entry, false);
	}

	private async Task<GattResult> WriteCharacteristicCoreAsync(GattCharacteristicEntry entry, ToggleState writeMode, byte[] value)
	{
		CharacteristicWriteOperation operation;
		using (await this.operationLock.LockAsync())
		{
			if (this.State != ConnectionState.Connected)
				return new GattWriteResult(GattStatus.Failure);
			Android.Bluetooth.BluetoothGattCharacteristic characteristic = this.FindCharacteristic(entry);
			if (characteristic == null)
				return new GattWriteResult(GattStatus.Failure);
			GattWriteType writeType;
			// Off maps to a write with response and On to a write without response; any other
			// ToggleState fails without touching the device.
			switch (writeMode)
			{
				case ToggleState.Off:
					writeType = GattWriteType.Default;
					break;
				case ToggleState.On:
					writeType = GattWriteType.NoResponse;
					break;
				default:
					return new GattWriteResult(GattStatus.Failure);
			}
			operation = new CharacteristicWriteOperation(this, characteristic, writeType, value);
			await this.EnqueueOperationAsync(operation);
		}
		return await operation.Completion.Task;
	}

	public async Task<GattWriteResult> WriteCharacteristicAsync(GattCharacteristicEntry entry, ToggleState writeMode, byte[] value)
	{
		return (await this.WriteCharacteristicCoreAsync(entry, writeMode, value)) as GattWriteResult;
	}

	private async Task<GattResult> ReadDescriptorCoreAsync(GattDescriptorEntry entry)
	{
		DescriptorReadOperation operation;
		using (await this.operationLock.LockAsync())
		{
			if (State != ConnectionState.Connected)
				return new GattReadResult(GattStatus.Failure, null);
			var bluetoothGattDescriptor = FindDescriptor(entry);
			if (bluetoothGattDescriptor == null)
				return new GattReadResult(GattStatus.Failure, null);
			operation = new DescriptorReadOperation(this, bluetoothGattDescriptor);
			await this.EnqueueOperationAsync(operation);
		}
		return await operation.Completion.Task;
	}

	public async Task<GattReadResult> ReadDescriptorAsync(GattDescriptorEntry entry)
	{
		return (await this.ReadDescriptorCoreAsync(entry)) as GattReadResult;
	}

	private async Task<GattResult> WriteDescriptorCoreAsync(GattDescriptorEntry entry, byte[] value)
	{
		DescriptorWriteOperation operation;
		using (await this.operationLock.LockAsync())
		{
			if (State != ConnectionState.Connected)
				return new GattWriteResult(GattStatus.Failure);
			var bluetoothGattDescriptor = FindDescriptor(entry);
			if (bluetoothGattDescriptor == null)
				return new GattWriteResult(GattStatus.Failure);
			operation = new DescriptorWriteOperation(this, bluetoothGattDescriptor, value);
			await this.EnqueueOperationAsync(operation);
		}
		return await operation.Completion.Task;
	}

	public async Task<GattWriteResult> WriteDescriptorAsync(GattDescriptorEntry entry, byte[] value)
	{
		return (await this.WriteDescriptorCoreAsync(entry, value)) as GattWriteResult;
	}

	/// <summary>
	/// Returns true at once if already connected and false while another connect or disconnect is
	/// in progress or the adapter is off. Otherwise the task completes when discovery finishes, the
	/// token fires, or the link is finally lost.
	/// </summary>
	public async Task<bool> ConnectAsync(bool autoConnect, CancellationToken cancellationToken)
	{
		Task<bool> task;
		using (await this.operationLock.LockAsync())
		{
			if (State == ConnectionState.Connected)
				return true;
			if (State != ConnectionState.Disconnected)
			{
				logger.Warning("BluetoothAdapterが不安定です、処理はすでに実施中の恐れがあります");
				return false;
			}
			if (!adapter.IsEnabled)
				return false;
			SetState(ConnectionState.Connecting);
			connectCompletion = new TaskCompletionSource<bool>();
			// Cancellation runs OnConnectTimeout, which aborts a non-auto connect still in
			// Connecting and completes the task false.
			cancellationToken.Register(OnConnectTimeout);
			task = connectCompletion.Task;
			this.autoConnect = autoConnect;
			// With autoConnect the caller's task completes true right away, before any link
			// exists; Android keeps trying in the background and ConnectionChanged reports when
			// services are ready.
			if (autoConnect)
			{
				logger.Debug("連続した自動再接続は行いません:" + this.Device.Address);
				connectCompletion.SetResult(true);
			}

			using (await this.queueLock.LockAsync())
			{
				// A fresh queue per connect drops anything left from a closed link and lets new
				// operations be accepted again.
				operations = new Queue<GattOperation>();
			}

			this.Gatt = this.Device.ConnectGatt(AppHost.AppContext, autoConnect, (Android.Bluetooth.BluetoothGattCallback) this,
				Android.Bluetooth.BluetoothTransports.Auto, Android.Bluetooth.LE.ScanSettingsPhy.Le1m, scanner.callbackHandler);
		}
		// Awaited outside operationLock because OnServicesDiscovered needs that lock to complete
		// it.
		return await task;
	}

	public Task<bool> ConnectAsync(bool autoConnect)
	{
		return this.ConnectAsync(autoConnect, CancellationToken.None);
	}

	public async Task<bool> DisconnectAsync(CancellationToken cancellationToken)
	{
		Task<bool> task;
		using (await this.operationLock.LockAsync())
		{
			if (State == ConnectionState.Disconnected)
				return true;
			// Cleared so the coming disconnect callback settles in Disconnected instead of
			// reconnecting.
			autoConnect = false;
			disconnectCompletion = new TaskCompletionSource<bool>();
			cancellationToken.Register(OnDisconnectCancelled);
			task = disconnectCompletion.Task;
			// The task completes true when the disconnect callback reaches HandleDisconnectAsync,
			// or false through OnDisconnectCancelled when the token fires first.
			this.Gatt?.Disconnect();
		}
		return await task;
	}

	public Task<bool> DisconnectAsync()
	{
		return this.DisconnectAsync(AppConstants.ShutdownGrace);
	}

	/// <summary>
	/// Gives up with false once timeout elapses; the link may still disconnect later.
	/// </summary>
	public async Task<bool> DisconnectAsync(TimeSpan timeout)
	{
		using (CancellationTokenSource tokenSource = new CancellationTokenSource(timeout))
		{
			return await this.DisconnectAsync(tokenSource.Token);
		}
	}

	/// <summary>
	/// Sets Disconnected before asking Android to disconnect, so the later disconnect callback
	/// finds wasConnected false and raises no ConnectionChanged. The callers run it only when
	/// autoConnect is off.
	/// </summary>
	private void AbortConnection()
	{
		if (this.State == ConnectionState.Disconnected)
			return;
		this.SetState(ConnectionState.Disconnected);
		this.Gatt?.Disconnect();
	}

	/// <summary>
	/// Holds operationLock around CloseGattAsync, which takes no operationLock itself.
	/// </summary>
	public async Task CloseAsync(bool releaseAdapter, bool forceDisconnect = false)
	{
		using (await this.operationLock.LockAsync())
		{
			await this.CloseGattAsync(releaseAdapter, forceDisconnect);
		}
	}

	public async Task CloseGattAsync(bool releaseAdapter, bool forceDisconnect)
	{
		// Runs the disconnect handling first so queued work fails and pending connect and
		// disconnect tasks settle before the Android object goes away.
		await this.HandleDisconnectAsync(forceDisconnect, true);
		if (this.Gatt != null)
		{
			logger.Debug(ResourceStrings.Lookup(39420) + this.Device.Address);
			using (await this.queueLock.LockAsync())
			{
				// With the queue null, later operations fail as soon as they are enqueued and late
				// read or write callbacks are ignored.
				operations = null;
			}
			this.Gatt.Close();
			this.Gatt = (Android.Bluetooth.BluetoothGatt) null;
		}
		// The adapter reference is released once; after that, a later call skips this part because
		// adapter is null.
		if (!releaseAdapter || this.adapter == null)
			return;
		this.adapter.AdapterStateChanged -= this.OnAdapterStateChanged;
		BluetoothController.Release();
		this.adapter = (BluetoothController) null;
	}

	/// <summary>
	/// Failure results are built from the operation's own characteristic or descriptor; for a read
	/// the value is whatever that object holds at the time. TrySetResult leaves an already
	/// completed operation alone.
	/// </summary>
	private void FailOperation(GattOperation operation)
	{
		var characteristicOperation = operation as CharacteristicOperation;
		if (characteristicOperation != null)
		{
			characteristicOperation.Completion.TrySetResult(characteristicOperation.BuildResult(characteristicOperation.Characteristic, GattStatus.Failure));
			return;
		}
		var descriptorOperation = operation as DescriptorOperation;
		if (descriptorOperation != null)
			descriptorOperation.Completion.TrySetResult(descriptorOperation.BuildResult(descriptorOperation.Descriptor, GattStatus.Failure));
	}

	/// <summary>
	/// Runs under queueLock; empties the queue so no awaiting caller is left hanging after the link
	/// drops.
	/// </summary>
	private void FailPendingOperations()
	{
		if (operations == null)
			return;
		while (operations.Count > 0)
			this.FailOperation(operations.Dequeue());
	}

	private async Task DisconnectLockedAsync(bool forceDisconnect, bool notify)
	{
		using (await this.operationLock.LockAsync())
			await this.HandleDisconnectAsync(forceDisconnect, notify);
	}

	/// <summary>
	/// wasConnected is read before the state changes so ConnectionChanged(false) is raised only for
	/// a link that had reached Connected. Not forced with autoConnect on, the state returns to
	/// Connecting and the pending tasks stay open; otherwise it ends in Disconnected, completes
	/// disconnect true and connect false. ConnectionChanged handlers run while queueLock is still
	/// held.
	/// </summary>
	private async Task HandleDisconnectAsync(bool forceDisconnect, bool notify)
	{
		using (await this.queueLock.LockAsync())
		{
			this.FailPendingOperations();
			bool wasConnected = this.State == ConnectionState.Connected;
			if (!forceDisconnect && autoConnect)
			{
				logger.Debug("再接続を行います:" + this.Device.Address);
				SetState(ConnectionState.Connecting);
			}
			else
			{
				SetState(ConnectionState.Disconnected);
				disconnectCompletion?.TrySetResult(true);
				connectCompletion?.TrySetResult(false);
			}

			if (notify & wasConnected)
			{
				this.ConnectionChanged?.Invoke(this, false);
			}
		}
	}

	public override void OnConnectionStateChange(Android.Bluetooth.BluetoothGatt gatt, Android.Bluetooth.GattStatus status, Android.Bluetooth.ProfileState newState)
	{
		// Android delivers this on the scanner's handler; the work moves to a task so it can await
		// the locks.
		TaskExtensions2.ObserveExceptions(Task.Run(async () =>
		{
			switch (newState)
			{
				case Android.Bluetooth.ProfileState.Connected:
					logger.Debug("BluetoothGattを取得完了:" + this.Device.Address + " サービスディスカバリー待機==>");
					using (await this.operationLock.LockAsync())
					{
						// Reset for each new link so WaitForServicesAsync waits for this link's
						// discovery, not a previous one.
						this.servicesDiscovered.Reset();
						// State stays Connecting until OnServicesDiscovered; if discovery cannot
						// even start on a non-auto connect, the link is dropped.
						if (!this.Gatt.DiscoverServices() && !autoConnect)
							this.AbortConnection();
					}
					break;
				// A lost link is handled as not forced with notify true, so an autoConnect link goes
				// back to Connecting and a lost Connected link raises ConnectionChanged(false).
				case Android.Bluetooth.ProfileState.Disconnected:
					logger.Debug("BluetoothGattを失いました:" + this.Device.Address);
					await this.DisconnectLockedAsync(false, true);
					break;
			}
		}), true);
	}

	public override void OnCharacteristicRead(Android.Bluetooth.BluetoothGatt gatt, Android.Bluetooth.BluetoothGattCharacteristic characteristic, Android.Bluetooth.GattStatus status)
	{
		// Reads and writes share one completion path because only the head of the queue is in
		// flight.
		TaskExtensions2.ObserveExceptions(this.CompleteCharacteristicAsync(characteristic, status), true);
	}

	public override void OnCharacteristicWrite(Android.Bluetooth.BluetoothGatt gatt, Android.Bluetooth.BluetoothGattCharacteristic characteristic, Android.Bluetooth.GattStatus status)
	{
		TaskExtensions2.ObserveExceptions(this.CompleteCharacteristicAsync(characteristic, status), true);
	}

	public override void OnCharacteristicChanged(Android.Bluetooth.BluetoothGatt gatt, Android.Bluetooth.BluetoothGattCharacteristic characteristic)
	{
		// The indexer throws if the characteristic has no entry from the last discovery; the value
		// is copied into the event args.
		GattCharacteristicEntry entry = this.Characteristics[GattKeys.CharacteristicKeyOf(characteristic)];
		this.CharacteristicChanged?.Invoke(this, new CharacteristicChangedEventArgs(entry, characteristic.GetValue()));
	}

	public override void OnDescriptorRead(Android.Bluetooth.BluetoothGatt gatt, Android.Bluetooth.BluetoothGattDescriptor descriptor, Android.Bluetooth.GattStatus status)
	{
		TaskExtensions2.ObserveExceptions(this.CompleteDescriptorAsync(descriptor, status), true);
	}

	public override void OnDescriptorWrite(Android.Bluetooth.BluetoothGatt gatt, Android.Bluetooth.BluetoothGattDescriptor descriptor, Android.Bluetooth.GattStatus status)
	{
		TaskExtensions2.ObserveExceptions(this.CompleteDescriptorAsync(descriptor, status), true);
	}

	public async Task WaitForServicesAsync(CancellationToken cancellationToken)
	{
		// Task.Delay(-1, token) finishes only on cancellation; the outer await yields the task
		// that won and the inner await rethrows its cancellation, so this ends normally only when
		// discovery completes.
		await await Task.WhenAny(this.servicesDiscovered.WaitAsync(), Task.Delay(-1, cancellationToken));
	}

	public override void OnServicesDiscovered(Android.Bluetooth.BluetoothGatt gatt, Android.Bluetooth.GattStatus status)
	{
		TaskExtensions2.ObserveExceptions(Task.Run(async () =>
		{
			// Failed discovery is ignored here; the connect task then settles only through timeout
			// or disconnect.
			if (status != Android.Bluetooth.GattStatus.Success)
				return;
			logger.Debug(Device.Address + " サービスを正常に発見");
			using (await this.operationLock.LockAsync())
			{
				// Discovery results are used only while connecting, so a result arriving after an
				// abort or on an already connected link changes nothing.
				if (this.State != ConnectionState.Connecting)
					return;
				this.Services.Clear();
				this.ServicesByGattKey.Clear();
				this.Characteristics.Clear();
				// Counts each service UUID seen so far to give repeated services an instance
				// number: services with UUIDs A, B, A get 0, 0 and 1.
				Dictionary<Guid, int> source = new Dictionary<Guid, int>();
				foreach (Android.Bluetooth.BluetoothGattService service in gatt.Services)
				{
					int num;
					Guid guid = UuidExtensions.ToGuid(service.Uuid);
					if (!source.TryGetValue(guid, out num))
						num = 0;
					source[guid] = num + 1;
					var list1 = new List<DescriptorSet>();
					GattServiceEntry serviceEntry = new GattServiceEntry(service, num);
					serviceEntry.Characteristics = list1;
					// Add throws on a key that is already present.
					this.Services.Add(serviceEntry.Id, serviceEntry);
					this.ServicesByGattKey.Add(GattKeys.ServiceKeyOf(service), serviceEntry);

					// Characteristic instances are numbered per UUID within each service, and
					// descriptor instances per UUID within each characteristic, in the order
					// Android lists them.
					Dictionary<Guid, int> source1 = new Dictionary<Guid, int>();
					foreach (BluetoothGattCharacteristic characteristic in service.Characteristics)
					{
						int num2;
						Guid guid1 = UuidExtensions.ToGuid(characteristic.Uuid);
						if (!source1.TryGetValue(guid1, out num2))
							num2 = 0;
						source1[guid1] = num2 + 1;
						var list2 = new List<Descriptor>();
						GattCharacteristicEntry characteristicEntry = new GattCharacteristicEntry(characteristic, num2);
						characteristicEntry.Service = serviceEntry;
						// The Android property bits are cast straight to Capabilities.
						characteristicEntry.Capabilities = (Capabilities)characteristic.Properties;
						characteristicEntry.Descriptors = list2;
						list1.Add(characteristicEntry);
						this.Characteristics.Add(GattKeys.CharacteristicKeyOf(characteristic), characteristicEntry);
						Dictionary<Guid, int> source2 = new Dictionary<Guid, int>();
						foreach (BluetoothGattDescriptor descriptor in characteristic.Descriptors)
						{
							int num3;
							Guid guid2 = UuidExtensions.ToGuid(descriptor.Uuid);
							if (!source2.TryGetValue(guid2, out num3))
								num3 = 0;
							source2[guid2] = num3 + 1;
							GattDescriptorEntry descriptorEntry = new GattDescriptorEntry(descriptor, num3){Characteristic = characteristicEntry};
							list2.Add(descriptorEntry);
						}
					}
				}
				// Included services are linked in a second pass because an included service may be
				// listed after the service that includes it; the indexer throws if one is not
				// among gatt.Services.
				foreach (BluetoothGattService service in gatt.Services)
				{
					GattServiceEntry serviceEntry = this.ServicesByGattKey[GattKeys.ServiceKeyOf(service)];
					List<GattServiceEntry> includedList = new List<GattServiceEntry>();
					foreach (Android.Bluetooth.BluetoothGattService includedService in service.IncludedServices)
					{
						var includedEntry = this.ServicesByGattKey[GattKeys.ServiceKeyOf(includedService)];
						includedList.Add(includedEntry);
					}

					serviceEntry.IncludedServices = includedList;
				}
				// The event is set before State becomes Connected, and the connect task completes
				// before ConnectionChanged(true) is raised.
				this.servicesDiscovered.Set();
				this.SetState(ConnectionState.Connected);
				this.connectCompletion?.TrySetResult(true);
				this.ConnectionChanged?.Invoke(this, true);
			}
		}), true);
	}

	/// <summary>
	/// Starts the head operation; if Android accepts it, the loop stops and the operation stays at
	/// the head until its callback. A rejected operation is dequeued and failed and the next is
	/// tried. For [R1, W2] with R1 rejected and W2 accepted, R1 fails and W2 is left running. The
	/// count read at entry bounds the loop.
	/// </summary>
	private void ProcessQueue()
	{
		int count = this.operations.Count;
		for (int index = 0; index < count; ++index)
		{
			GattOperation operation = this.operations.Peek();
			if (!operation.Execute())
			{
				this.operations.Dequeue();
				this.FailOperation(operation);
			}
			else
				break;
		}
	}

	/// <summary>
	/// Starts processing only when this operation is the only one queued; otherwise the completion
	/// callback of the current head will reach it.
	/// </summary>
	private async Task EnqueueOperationAsync(GattOperation operation)
	{
		bool isFirst = false;
		using (await this.queueLock.LockAsync())
		{
			if (this.operations == null)
			{
				// The queue is null after close, so the caller gets a failure result instead of
				// waiting forever.
				this.FailOperation(operation);
				return;
			}
			this.operations.Enqueue(operation);
			if (this.operations.Count == 1)
				isFirst = true;
		}
		if (isFirst)
			this.ProcessQueue();
	}

	/// <summary>
	/// Assumes the callback belongs to the head operation, which holds because only one operation
	/// is started at a time; it then starts the next one.
	/// </summary>
	private async Task CompleteCharacteristicAsync(BluetoothGattCharacteristic characteristic, GattStatus status)
	{
		using (await this.queueLock.LockAsync())
		{
			if (this.operations == null)
				return;
			var operation = this.operations.Dequeue() as CharacteristicOperation;
			operation.Completion.TrySetResult(operation.BuildResult(characteristic, status));
			this.ProcessQueue();
		}
	}

	private async Task CompleteDescriptorAsync(BluetoothGattDescriptor descriptor, GattStatus status)
	{
		using (await this.queueLock.LockAsync())
		{
			if (this.operations == null)
				return;
			var operation = this.operations.Dequeue() as DescriptorOperation;
			operation.Completion.TrySetResult(operation.BuildResult(descriptor, status));
			this.ProcessQueue();
		}
	}

	/// <summary>
	/// async void and run from the token registration; it also fires for autoConnect, where the
	/// connect task has already completed true and TrySetResult does nothing.
	/// </summary>
	private async void OnConnectTimeout()
	{
		using (await this.operationLock.LockAsync())
		{
			if (!this.autoConnect && this.State == ConnectionState.Connecting)
			{
				logger.Debug("BluetoothGattの開始に時間がかかったため、切断します:" + this.Device.Address);
				this.AbortConnection();
			}
			this.connectCompletion?.TrySetResult(false);
		}
	}

	/// <summary>
	/// Settles the disconnect task as false without changing State.
	/// </summary>
	private void OnDisconnectCancelled()
	{
		this.disconnectCompletion?.TrySetResult(false);
	}

	/// <summary>
	/// Repeated transitions to the same state are dropped; changing State raises no event, only a
	/// log line.
	/// </summary>
	private void SetState(ConnectionState state)
	{
		if (state == this.State)
			return;
		logger.Debug(this.Device.Address + ": " + this.State + " => " + state);
		this.State = state;
	}

	/// <summary>
	/// Base of the results returned through each operation's Completion, carrying Android's status.
	/// </summary>
	internal abstract class GattResult
	{
		public GattStatus Status { get; }

		public GattResult(GattStatus status)
		{
			this.Status = status;
		}
	}

	internal class GattReadResult : GattResult
	{
		public byte[] Value { get; }

		/// <summary>
		/// Copies the bytes so later changes to the Android buffer do not alter the result; Value
		/// stays null when null is passed, as for failures.
		/// </summary>
		public GattReadResult(GattStatus status, byte[] value)
			: base(status)
		{
			if (value == null)
				return;
			this.Value = new byte[value.Length];
			value.CopyTo((Array)this.Value, 0);
		}
	}

	internal class GattWriteResult : GattResult
	{
		public GattWriteResult(GattStatus status)
			: base(status)
		{
		}
	}

	/// <summary>
	/// One queued GATT request; Execute returns whether Android accepted it, and Completion is
	/// finished by the callback or by FailOperation.
	/// </summary>
	private abstract class GattOperation
	{
		public TaskCompletionSource<GattResult> Completion { get; } = new TaskCompletionSource<GattResult>();

		public GattConnection Connection { get; }

		public GattOperation(GattConnection connection)
		{
			this.Connection = connection;
		}

		public abstract bool Execute();
	}

	private abstract class CharacteristicOperation : GattOperation
	{
		public BluetoothGattCharacteristic Characteristic { get; }

		public CharacteristicOperation(GattConnection connection, BluetoothGattCharacteristic characteristic)
			: base(connection)
		{
			this.Characteristic = characteristic;
		}

		public abstract GattResult BuildResult(BluetoothGattCharacteristic characteristic, GattStatus status);
	}

	private class CharacteristicReadOperation : CharacteristicOperation
	{
		public CharacteristicReadOperation(GattConnection connection, BluetoothGattCharacteristic characteristic)
			: base(connection, characteristic)
		{
		}

		public override GattResult BuildResult(BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			return new GattReadResult(status, characteristic.GetValue());
		}

		public override bool Execute()
		{
			return this.Connection.Gatt.ReadCharacteristic(this.Characteristic);
		}
	}

	private class CharacteristicWriteOperation : CharacteristicOperation
	{
		public byte[] Value { get; }

		public GattWriteType WriteType { get; }

		/// <summary>
		/// Copies value when built, so the caller can reuse its array while the write waits in the
		/// queue; value must not be null.
		/// </summary>
		public CharacteristicWriteOperation(GattConnection connection, Android.Bluetooth.BluetoothGattCharacteristic characteristic, GattWriteType writeType, byte[] value)
			: base(connection, characteristic)
		{
			this.WriteType = writeType;
			this.Value = new byte[value.Length];
			value.CopyTo((Array)this.Value, 0);
		}

		public override GattResult BuildResult(BluetoothGattCharacteristic characteristic, GattStatus status)
		{
			return new GattWriteResult(status);
		}

		public override bool Execute()
		{
			// The write type is set on the shared characteristic just before writing, because
			// Android reads it from that object.
			this.Characteristic.WriteType = this.WriteType;
			// If SetValue fails, the write is never started and ProcessQueue fails the operation.
			return this.Characteristic.SetValue(this.Value) && this.Connection.Gatt.WriteCharacteristic(this.Characteristic);
		}
	}

	private abstract class DescriptorOperation : GattOperation
	{
		public BluetoothGattDescriptor Descriptor { get; }

		public DescriptorOperation(GattConnection connection, Android.Bluetooth.BluetoothGattDescriptor descriptor)
			: base(connection)
		{
			this.Descriptor = descriptor;
		}

		public abstract GattResult BuildResult(BluetoothGattDescriptor descriptor, GattStatus status);
	}

	private class DescriptorReadOperation : DescriptorOperation
	{

		public DescriptorReadOperation(GattConnection connection, BluetoothGattDescriptor descriptor)
			: base(connection, descriptor)
		{
		}

		public override GattResult BuildResult(BluetoothGattDescriptor descriptor, GattStatus status)
		{
			return new GattReadResult(status, descriptor.GetValue());
		}

		public override bool Execute()
		{
			return this.Connection.Gatt.ReadDescriptor(this.Descriptor);
		}
	}

	private class DescriptorWriteOperation : DescriptorOperation
	{

		public byte[] Value { get; }

		public DescriptorWriteOperation(GattConnection connection, BluetoothGattDescriptor descriptor, byte[] value)
			: base(connection, descriptor)
		{
			this.Value = new byte[value.Length];
			value.CopyTo((Array)this.Value, 0);
		}

		public override GattResult BuildResult(BluetoothGattDescriptor descriptor, GattStatus status)
		{
			return new GattWriteResult(status);
		}

		public override bool Execute()
		{
			// If SetValue fails, the descriptor write is not attempted.
			return this.Descriptor.SetValue(this.Value) && this.Connection.Gatt.WriteDescriptor(this.Descriptor);
		}
	}

	internal class CharacteristicChangedEventArgs : EventArgs
	{

		public GattCharacteristicEntry Characteristic { get; }

		public byte[] Value { get; }

		public CharacteristicChangedEventArgs(GattCharacteristicEntry characteristic, byte[] value)
		{
			this.Characteristic = characteristic;
			this.Value = new byte[value.Length];
			value.CopyTo((Array)this.Value, 0);
		}
	}

	/// <summary>
	/// Connecting also covers an autoConnect link waiting to come back after a loss.
	/// </summary>
	public enum ConnectionState
	{
		Disconnected,
		Connecting,
		Connected,
	}
}
