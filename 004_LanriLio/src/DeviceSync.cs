/*
 * Keeps a table of discovered devices, keyed by advertised address, in step with service-discovery
 * notifications, and registers, updates or drops each device with the bridge protocol. Start
 * creates the connection manager and subscribes to discovery, and StopAsync disposes both, so it
 * expects Start to have run first. Added notifications are reconciled by address and hardware ID
 * in SyncDeviceAsync, and Removed notifications drop the entry. The connection manager's callback
 * runs a discovery pass bounded by the close timeout and may then expire stale devices.
 */
using Serilog.Events;
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using LanriLio.Util;
using System.Linq;
using LanriLio.Bridge.DeviceRegistry;
using Nito.AsyncEx;

internal class DeviceSync : IObserver<ServiceDiscovery.ServiceNotification>
{
	// -- fields and properties -- //

	private static readonly Logger Log = Logger.GetInstance(nameof(DeviceSync), nameof(DeviceSync));

	private ServiceDiscovery discovery;
	private IDisposable subscription;
	private ConnectionManager connectionManager;

	private readonly AsyncLock devicesLock = new AsyncLock();
	/// <summary>
	/// Every read or write of this map happens under devicesLock; the private helpers below do not
	/// lock, so their callers must hold it.
	/// </summary>
	private Dictionary<string, ServerConnection> devices = new Dictionary<string, ServerConnection>();
	/// <summary>
	/// Serializes notification handling, since the async void OnNext calls could otherwise
	/// interleave.
	/// </summary>
	private readonly AsyncLock eventLock = new AsyncLock();

	private readonly DeviceBridgeProtocol protocol;
	private DeviceBridgeProtocol Protocol => protocol;

	// -- constructors -- //

	public DeviceSync(DeviceBridgeProtocol api)
	{
		protocol = api;
	}

	// -- public -- //

	public Task Start(JObject config)
	{
		connectionManager = new ConnectionManager(RunWithTimeoutAsync, AppConstants.HandshakeTimeout);
		discovery = ServiceDiscovery.GetInstance();
		subscription = discovery.Subscribe(this);

		return Task.CompletedTask;
	}

	public async Task StopAsync()
	{
		using (await devicesLock.LockAsync()) devices.Clear();

		subscription.Dispose();
		subscription = null;
		discovery = null;

		await connectionManager.DisposeAsync();
		connectionManager = null;
	}

	public async Task ExecuteWithRetryAsync(PowerState.PowerStateKind kind, CancellationToken cancellation, Func<bool> shouldContinue)
	{
		try
		{
			// The finally block runs whether the pass completes, is cancelled or throws.
			await discovery.RunAsync(cancellation);
		}
		finally
		{
			// From RunWithTimeoutAsync the callback reports whether the outer token was cancelled,
			// so stale devices are expired only when the pass ended some other way, such as the
			// close timeout.
			if (!shouldContinue())
				using (await devicesLock.LockAsync()) await ExpireStaleAsync();
		}
	}

	private async Task ExpireStaleAsync()
	{
		// Iterates a copy because DropDeviceAsync removes entries from the live map.
		var snapshot = devices.ToArray();
		for (var i = 0; i < snapshot.Length; i++)
		{
			var entry = snapshot[i];
			// Kept while LastSeen plus the keep-alive interval is not yet past: with a 30-second
			// interval, a device last seen 40 seconds ago is dropped.
			if (entry.Value.LastSeen.Add(AppConstants.KeepAliveInterval) >= DateTime.UtcNow) continue;
			await DropDeviceAsync(entry.Key);
		}
	}

	public async Task ReleaseDeviceAsync(ServerConnection device)
	{
		await connectionManager.RegisterAsync(device, TimeSpan.FromSeconds(0), false);
	}

	public async Task AcquireDeviceAsync(ServerConnection device)
	{
		await connectionManager.UnregisterAsync(device);
	}

	// -- IObserver -- //

        public void OnCompleted()
        { }

        public void OnError(Exception error)
        { }

        public async void OnNext(ServiceDiscovery.ServiceNotification value)
	{
		try
		{
			// Exceptions are caught and logged here because an async void method has no task to
			// carry them.
			using (await eventLock.LockAsync())
				switch (value.Kind)
				{
					case ServiceDiscovery.ServiceNotification.ChangeKind.Added: await SyncDeviceAsync(value.Device); break;
					case ServiceDiscovery.ServiceNotification.ChangeKind.Removed: await DisconnectAsync(value.Name); break;
				}
		} catch (Exception e) { Log.Error(nameof(DeviceSync) + nameof(OnNext) + ": " + e); }
	}

	// -- private -- //

	private async Task RunWithTimeoutAsync(object state, CancellationToken token)
	{
		if (token.IsCancellationRequested) return;

		// The linked token cancels when either the close timeout elapses or the caller's token is
		// cancelled.
		using (var timeout = new CancellationTokenSource(AppConstants.CloseTimeout))
		using (var linked = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, token))
			await ExecuteWithRetryAsync(PowerState.PowerStateKind.Passive, linked.Token, () => token.IsCancellationRequested);
	}

	private async Task SyncDeviceAsync(DeviceAdvertisement advertisement)
	{
		string address = advertisement.Address.ToString();

		using (await devicesLock.LockAsync())
		{
			var hwId = RequestBuilder.BuildRequest(Protocol.ProtocolId, advertisement);

			// A known address with the same hardware ID is just updated; with a different ID the
			// old entry is dropped and the code falls through to add it anew.
			if (devices.ContainsKey(address))
				if (hwId.Equals(devices[address].HwId))
				{
					await UpdateDeviceAsync(address, advertisement);
					return;
				}
				else
				{
					Log.Info(nameof(DeviceSync) + ".ScanResult: got info about a registered device, but its MAC changed (was " + address +
					         "); unregistering old entry…");
					await DropDeviceAsync(address);
				}

			var match = devices.FirstOrDefault(entry => entry.Value.HwId.Equals(hwId));
			// No match yields the default pair, whose key is null, so this check keeps one
			// hardware ID from being registered under two addresses.
			if (!match.Equals(default(KeyValuePair<string, ServerConnection>)) && match.Key != address)
			{
				Log.Info(nameof(DeviceSync) + ".ScanResult: device address " + address + "); has same unique device ID " + match.Key +
				         " registered, skipping…");
				return;
			}

			// Advertisements that carry an error are not added.
			if (advertisement.Error == null)
				await AddDeviceAsync(address, advertisement);
		}
	}

	private async Task DisconnectAsync(string address)
	{
		using (await devicesLock.LockAsync())
		{
			if (devices.ContainsKey(address))
				await DropDeviceAsync(address);
		}
	}

	private async Task UpdateDeviceAsync(string address, DeviceAdvertisement advertisement)
	{
		var device = devices[address];
		var changed = await device.UpdateServerAsync(advertisement);
		await Protocol.RegisterDeviceAsync(device, changed);
		await Protocol.DeviceKey.SetRangeAsync(device, RequestBuilder.Describe(device.Server), RegistryDevice.Range.Medium, null);
	}

	private async Task DropDeviceAsync(string address)
	{
		// Throws if the address is absent, which is why callers check ContainsKey first or pass
		// keys taken from the map.
		var device = devices[address];
		devices.Remove(address);
		await Protocol.DeviceKey.SetRangeAsync(device, RequestBuilder.Describe(device.Server), RegistryDevice.Range.Unreachable, null);
		await Protocol.UnregisterDeviceAsync(device);
	}

	private async Task AddDeviceAsync(string address, DeviceAdvertisement advertisement)
	{
		var device = new ServerConnection(Protocol, advertisement, this);

		// The indexer overwrites any existing entry for this address.
		devices[address] = device;
		await Protocol.RegisterDeviceAsync(device, false);
		await Protocol.DeviceKey.SetRangeAsync(device, RequestBuilder.Describe(device.Server), RegistryDevice.Range.Medium, null);
	}
}
