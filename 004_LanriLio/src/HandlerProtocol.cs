/*
 * Runs the app bridge protocol on Android: configuring it starts a dedicated HandlerThread whose
 * Handler is exposed for posting background work, then starts the protocol, and unconfiguring
 * stops it, forgets all devices and shuts the thread down. Devices are tracked in two concurrent
 * maps, one keyed by hardware identifier when one is given and one keyed by device id otherwise,
 * so repeated adds with the same key return the same handler.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Android.OS;
using Newtonsoft.Json.Linq;

/// <summary>
/// Android implementation of the <seealso cref="BridgeProtocol"/>.
/// </summary>
internal class HandlerProtocol : BridgeProtocol
{
	/// <summary>
	/// Also names the background thread, which becomes "DroidAppProtocolHandler".
	/// </summary>
	private const string TAG = "DroidAppProtocol";

	public override string ProtocolId => LanriLio.Bridge.ProtocolIds.App;

	/// <summary>An internal thread that handles "backgrounded acitivty" that we would otherwise try to handle
	/// in the UI thread.</summary>
	private HandlerThread _handlerThread;
	/// <summary>
	/// Bound to the Looper of the thread below, so work posted here runs off the UI thread; it is
	/// null until configuration creates it.
	/// </summary>
	public Handler MessageHandler;

		/// <summary>
		/// Holds devices added with a hardware identifier; the map below holds those added without
		/// one.
		/// </summary>
		private readonly ConcurrentDictionary<SortedJsonObject, DroidDeviceHandler> _connectionsByIdentifier =
			new ConcurrentDictionary<SortedJsonObject, DroidDeviceHandler>();
    private readonly ConcurrentDictionary<string, DroidDeviceHandler> _connectionsByDeviceIdentifier =
	    new ConcurrentDictionary<string, DroidDeviceHandler>();
    
		public override bool ShouldPeriodicallyScan => false;

    public HandlerProtocol(ProtocolHost host) : base(host) { }

	protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
	{
		try
		{
			// Initialize the thread and thread handler:
			_handlerThread = new HandlerThread(TAG + "Handler");
			_handlerThread.Start();
			// Start must come before this, since the thread's Looper exists only once the thread
			// runs.
			MessageHandler = new Handler(_handlerThread.Looper);

			await StartAsync(null);

			return new ConfigureProtocolResponse(cmd);
		}
		catch (Exception)
		{
			// Clean up our thread implementation if we cannot configure this protocol.
			MessageHandler?.RemoveCallbacksAndMessages(null);
			_handlerThread?.Quit();
			throw;
		}
	}

		protected override async Task UnconfigureAsyncLocked()
		{
			await StopAsync(null);
			_connectionsByIdentifier.Clear();
			_connectionsByDeviceIdentifier.Clear();
			// Queued work is dropped before the looper quits, so nothing posted earlier runs after
			// unconfiguration.
			MessageHandler.RemoveCallbacksAndMessages(null);
			_handlerThread.Quit();
		}


		public override Task<DeviceBase> AddDevice(string deviceId, SortedJsonObject hwId)
    {
	    if (hwId != null)
	    {
		    // GetOrAdd returns any handler already stored under this key; the factory ignores its
		    // argument and builds the handler from both deviceId and hwId.
		    return Task.FromResult<DeviceBase>(_connectionsByIdentifier.GetOrAdd(hwId,
			    id => new DroidDeviceHandler(this, deviceId, hwId)));
	    }
	    else 
	    {
		    return Task.FromResult<DeviceBase>(_connectionsByDeviceIdentifier.GetOrAdd(deviceId,
			    id => new DroidDeviceHandler(this, deviceId, hwId)));
	    }
    }

    public override Task RemoveDevice(DeviceBase device_)
    {
	    DroidDeviceHandler device = device_ as DroidDeviceHandler;
	    // A device is removed from each map whose key it carries, so a handler holding both ids is
	    // removed from both.
	    if (device.HwId != null)
	    {
		    _connectionsByIdentifier.TryRemove(device.HwId, out DroidDeviceHandler _);
	    }
	    if (device.DeviceId != null)
	    {
		    _connectionsByDeviceIdentifier.TryRemove(device.DeviceId, out DroidDeviceHandler _);
	    }
	    return Task.CompletedTask;
		}
}
