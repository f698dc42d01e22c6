/*
 * Runs the LAN protocol: configuring stores the config, subscribes to network-change events and
 * starts services, and unconfiguring reverses those steps. Start and stop both run under one async
 * lock and check IsStarted first, so a repeated call returns early. Starting builds an HTTP
 * transport, starts the two sync helpers and the resource host, then calls the base StartAsync.
 * Devices live in two concurrent maps, one keyed by hardware id and one by device id; AddDevice
 * fills them, and stopping closes and clears both. Network changes work out added and removed
 * addresses and pass them to paired devices in the hardware-id map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Bridge;
using LanriLio.Bridge.Protocols;
using Nito.AsyncEx;
using Newtonsoft.Json.Linq;
using Square.OkHttp3;
using Java.Util.Concurrent;
using LanriLio.Util;

sealed class DeviceBridgeProtocol : ProtocolBase {
	public override string ProtocolId => ProtocolIds.LAN;

	public override string Version => ResourceStrings.Get(19346);

	public override bool ShouldPeriodicallyScan => true;
	public override bool SupportsPairing => false;
	public override bool SupportsUnpairing => false;

	static readonly Logger log = Logger.GetInstance(ResourceStrings.Get(19429), ResourceStrings.Get(7670));

	JObject config;
	/// <summary>
	/// Serializes StartServicesAsync and StopServicesAsync, so each one's IsStarted check and the
	/// steps that follow it don't interleave with the other.
	/// </summary>
	private AsyncLock asyncLock = new AsyncLock();
	/// <summary>
	/// Holds devices that have a hardware id; RegisterDeviceAsync, AddDevice and the network-change
	/// handler all work on this map.
	/// </summary>
	private ConcurrentDictionary<SortedJsonObject, DeviceClient> devicesByHwId = new ConcurrentDictionary<SortedJsonObject, DeviceClient>();
	/// <summary>
	/// Holds devices added without a hardware id, keyed by device id; only AddDevice puts entries
	/// here.
	/// </summary>
	private ConcurrentDictionary<string, DeviceClient> devicesById = new ConcurrentDictionary<string, DeviceClient>();
	/// <summary>
	/// StartServicesAsync sets this and StopServicesAsync sets it to null; InitializeDevice copies
	/// whatever value it holds at that moment into each new device.
	/// </summary>
	public NetworkHttpClient Transport;
	private IServiceBrowserFactory browserFactory;
	private IServiceBrowserFactory BrowserFactory {
		get => browserFactory;
		set => browserFactory = value;
	}
	private ResourceHost resourceHost = new ResourceHost();
	private readonly DeviceSyncManager syncManager;
	private readonly DeviceSync deviceSync;

	// This is the single source of truth about whether LanriLio is
	// supported on this phone. Older phones don't support LanriLio,
	// and so all of LanriLio is unavailable, causing the feature to
	// be "disabled".
	public NetworkMonitor2 Monitor = NetworkMonitor2.NetworkMonitorFactory.Create();

	private DeviceSyncManager SyncManager => syncManager;
	private DeviceSync DeviceSync => deviceSync;

	public DeviceBridgeProtocol(ProtocolHost host) : base(host) {
		this.syncManager = new DeviceSyncManager(this);
		this.deviceSync = new DeviceSync(this);
	}

	/// <summary>
	/// AddDevice calls this inside its GetOrAdd factory, so each new device shares the protocol's
	/// transport, resource host and browser factory.
	/// </summary>
	internal void InitializeDevice(DeviceClient device) {
		device.Transport = this.Transport;
		device.Channel = resourceHost;
		device.Config = this.BrowserFactory;
	}

	/// <summary>
	/// TryAdd keeps any existing entry for the same hardware id, but the update still runs with the
	/// device passed in.
	/// </summary>
	internal async Task RegisterDeviceAsync(DeviceClient device, bool force = false) {
		this.devicesByHwId.TryAdd(device.HwId, device);
		await this.UpdateDeviceAsync((DeviceBase)device, force);
	}

	/// <summary>
	/// Removes the device from the hardware-id map without closing it, then reports it as unpaired.
	/// </summary>
	internal async Task UnregisterDeviceAsync(DeviceClient device) {
		this.devicesByHwId.TryRemove(device.HwId, out _);
		await this.UpdateDevicePairingAsync((DeviceBase)device, false);
	}

	/// <summary>
	/// The message's Command value is used as the hardware-id key; an unknown key returns the
	/// response carrying a validation error instead of throwing.
	/// </summary>
	private Task<InvokeProtocolActionResponse> GetHardwareInfoAsync(TargetedActionCommand action) {
		var message = action as ActionCommandMessage;
		var response = ((TargetedActionCommand)message).CreateRequest();

		if (!this.devicesByHwId.TryGetValue(message.Command, out DeviceClient device)) {
			response.Error = new ValidationError(ResourceStrings.Get(19348), true);
			return Task.FromResult(response);
		}
		var result = new JObject();
		result[ResourceStrings.Get(19333)] = device.CreateHardwareInfo();
		response.result = result;
		return Task.FromResult(response);
	}

	/// <summary>
	/// Chooses the command type by action name: one name goes to the hardware-info handler, another
	/// to the sync manager's device query, and any other name gets a plain TargetedActionCommand.
	/// </summary>
	public override TargetedActionCommand CreateProtocolAction(InvokeProtocolActionCommand req, ActionCommandData act) {
		var action = act.Action;
		if (action == ResourceStrings.Get(19376)) {
			// In theory, this should look at act.PeripheralType or something like that.
			// However, Display and Sound both have a single peripheral type of "Audio Receiver",
			// so my hands are currently tied. We can use a different property once we get to the
			// configure step.
			return new ActionCommandMessage(new AsyncActionCommand.ActionHandler(this.GetHardwareInfoAsync), req, act);
		} else if (action == ResourceStrings.Get(19361)) {
			return new DeviceIdActionCommand(new AsyncActionCommand.ActionHandler(this.SyncManager.QueryDeviceAsync), req, act);
		} else {
			return new TargetedActionCommand(req, act);
		}
	}

	private async Task StartServicesAsync() {
		try {
			using(await asyncLock.LockAsync()) {
				// Returning here keeps a second configure from building another transport and
				// starting the helpers twice.
				if(this.IsStarted) {
					return;
				}
				var spec = new ConnectionSpec.Builder(ConnectionSpec.CompatibleTls).AllEnabledTlsVersions().AllEnabledCipherSuites().Build();
				// OkHttp treats zero timeouts as no timeout; with retry on connection failure off,
				// a failed connect surfaces at once instead of being retried.
				var client = new OkHttpClient.Builder().WriteTimeout(0, TimeUnit.Seconds).ReadTimeout(0, TimeUnit.Seconds).ConnectTimeout(0, TimeUnit.Seconds).ConnectionSpecs(new List<ConnectionSpec> { spec }).RetryOnConnectionFailure(false).Build();
				this.Transport = new NetworkHttpClient(client);
				// Both sync helpers receive the config stored by ConfigureAsyncLocked, so that
				// method must set it before this runs.
				await this.SyncManager.StartAsync(this.config);
				await this.DeviceSync.Start(this.config);
				// When the resource host fails to start, the base StartAsync is not called,
				// although the transport and both helpers were already started.
				if (!await this.resourceHost.StartAsync()) {
					return;
				}
				await this.StartAsync((ProtocolState)null);
			}
		} catch(Exception ex) {
			log.Error(ResourceStrings.Get(19217) + ex);
		}
	}

	private async Task StopServicesAsync(ProtocolError error = null) {
		try {
			using(await asyncLock.LockAsync()) {
				if(!this.IsStarted) {
					return;
				}
				// The base StopAsync runs first, then the helpers and the resource host stop, and
				// only after that are the devices in both maps closed.
				await this.StopAsync((ProtocolError)null);
				await this.DeviceSync.StopAsync();
				await this.SyncManager.StopAsync();
				await this.resourceHost.StopAsync();

				foreach(var device in this.devicesByHwId.Values) {
					await device.CloseAsync();
				}

				this.devicesByHwId.Clear();

				foreach(var device in this.devicesById.Values) {
					await device.CloseAsync();
				}

				this.devicesById.Clear();
				// The transport is disposed only after every device in both maps has been closed.
				this.Transport.Dispose();
				this.Transport = null;
			}
		} catch(Exception ex) {
			log.Error(ResourceStrings.Get(19207) + ex);
		}
	}

	protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd) {
		this.config = cmd.protocolConfig;

		Monitor.ServiceDiscovered += OnNetworksChanged;
		Monitor.StartSearch();

		// Right now, v3 and v4 have the same implementation, so always
		// use v3.
		this.BrowserFactory = new LanSessionFactory();
		await this.StartServicesAsync();
		return new ConfigureProtocolResponse(cmd);
	}

	protected override async Task UnconfigureAsyncLocked() {
		// Search stops and the handler is detached before services stop; the config is cleared
		// last.
		Monitor.StopSearch();
		Monitor.ServiceDiscovered -= OnNetworksChanged;
		await this.StopServicesAsync(null);
		this.config = null;
	}

	protected override async Task RunScanAsync(PowerState.PowerStateKind power, CancellationToken token, Func<bool> periodicScansWereCancelled) {
		// Both scans share the same token and run concurrently; WhenAll completes once both finish
		// and rethrows any exception either one raised.
		await Task.WhenAll(
			this.SyncManager.SynchronizeAsync(power, token, periodicScansWereCancelled),
			this.DeviceSync.ExecuteWithRetryAsync(power, token, periodicScansWereCancelled)
		);
	}

	/// <summary>
	/// Splits on ';' and then on '='. A part with no '=' or more than one, or with an empty key or
	/// value after trimming, is skipped, and a repeated key keeps its last value. Example: "a=1; b
	/// = 2;c=;d=e=f" yields a→1 and b→2.
	/// </summary>
	private Dictionary<string, string> ParseKeyValues(string text) {
		var result = new Dictionary<string, string>();
		text = text.Trim();

		foreach (var part in text.Split(';')) {
			var pair = part.Split('=');
			if (pair.Length != 2) {
				continue;
			}

			var key = pair[0].Trim();
			var value = pair[1].Trim();
			if (key.Length == 0 || value.Length == 0) {
				continue;
			}

			result[key] = value;
		}

		return result;
	}

	public override async Task<InvokeProtocolActionResponse> ExecuteActionAsync(TargetedActionCommand action) {
		// AsyncActionCommand actions carry an async handler. All other actions go through the
		// synchronous path.
		if (action is AsyncActionCommand command) {
			return await command.CreateRequest();
		}

		return this.ExecuteAction(action);
	}

	private void OnNetworksChanged(object sender, NetworksChangedArgs args) {
		// THIS EVENT DOESN'T FIRE ON A BACKGROUND THREAD
		List<IPAddress> added = new List<IPAddress>();
		var removed = new List<IPAddress>();

		// Addresses of a physical network count as added when the network was not in the previous
		// list, or was listed there but inactive.
		foreach(var network in args.Networks) {
			if (!NetworkMonitor2.IsPhysical(network)) {
				continue;
			}

			var index = args.Previous.IndexOf(network);
			if (index < 0) {
				added.AddRange(network.Addresses.Select(x => x.Address));
			} else {
				if (args.Previous[index].IsActive) {
					continue;
				}

				added.AddRange(network.Addresses.Select(x => x.Address));
			}
		}

		// Addresses count as removed when a previously active physical network has disappeared, or
		// is still listed but is now inactive.
		foreach (var network in args.Previous) {
			if (!NetworkMonitor2.IsPhysical(network)) {
				continue;
			}

			int index = args.Networks.IndexOf(network);
			if (index < 0) {
				if (network.IsActive) {
					removed.AddRange(network.Addresses.Select(x => x.Address));
				}
			} else {
				if (args.Networks[index].IsActive || !network.IsActive) {
					continue;
				}

				removed.AddRange(network.Addresses.Select(x => x.Address));
			}
		}

		log.Debug(
			ResourceStrings.Get(19417) + string.Join(ResourceStrings.Get(11387), added) +
			ResourceStrings.Get(19455) + string.Join(ResourceStrings.Get(11387), removed)
		);

		// Only paired devices in the hardware-id map receive the change. Each update is handed to
		// ObserveExceptions instead of being awaited, so the handler returns without waiting.
		if (removed.Count > 0 || added.Count > 0) {
			foreach (var device in devicesByHwId.Values) {
				if (((DeviceBase)device).IsPaired) {
					TaskExtensions2.ObserveExceptions(device.UpdateAddressesAsync(added, removed), true);
				}
			}
		}
	}

	/// <summary>
	/// GetOrAdd returns the device already stored under the hardware id, or under the device id
	/// when hwId is null, and then ignores the new deviceId. Under a race the factory may run more
	/// than once, but only one device is kept in the map.
	/// </summary>
	public override Task<DeviceBase> AddDevice(string deviceId, SortedJsonObject hwId) {
		if (hwId != null) {
			return Task.FromResult((DeviceBase)devicesByHwId.GetOrAdd(hwId, key => {
				var device = new DeviceClient(this, deviceId, hwId, false, null);
				this.InitializeDevice(device);
				return device;
			}));
		} else {
			return Task.FromResult((DeviceBase)devicesById.GetOrAdd(deviceId, key => {
				var device = new DeviceClient(this, deviceId, null, false, null);
				this.InitializeDevice(device);
				return device;
			}));
		}
	}

	/// <summary>
	/// CloseAsync runs only for a map entry this call actually removed. A device present in both
	/// maps gets it twice.
	/// </summary>
	public override async Task RemoveDevice(DeviceBase device_) {
		var device = device_ as DeviceClient;
		if (device.HwId != null) {
			if (devicesByHwId.TryRemove(device.HwId, out _)) {
				await device.CloseAsync();
			}
		}

		if (device.DeviceId != null) {
			if (devicesById.TryRemove(device.DeviceId, out _)) {
				await device.CloseAsync();
			}
		}
	}
}
