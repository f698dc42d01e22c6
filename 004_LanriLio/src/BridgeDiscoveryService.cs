/*
 * Tracks the devices a bridge sees and reports discovered, undiscovered and controller-device
 * events to a host. Host commands, handled by the Get*Async methods, enable or reset discovery,
 * choose the discoveryFilter predicate, silence single devices, and replace or merge dalvaDex, a
 * map from device id to hardware-id object with deviceIdsByHwId as its reverse. ConnectPeerAsync
 * fills a device's discovery info, can arm a release timer that later reports it gone, and reports
 * it when the filter passes, then silences it so it is not reported twice. StartAsync must run
 * first: it starts the queue and gives discoveryFilter its first value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Bridge.Protocols;
using LanriLio.Util;

internal sealed class BridgeDiscoveryService : IAdapterSession, IPeerManager
{
	readonly LanriLio.Util.Logger log;
	/// <summary>
	/// Set through Controller and queried by GetHistoryAsync, so it must be set before that command
	/// arrives.
	/// </summary>
	IProtocolController controller;
	LanriLio.Config config;
	/// <summary>
	/// Keyed by DeviceId; filled by UpdateDeviceStateAsync and read by GetPeerById.
	/// </summary>
	ConcurrentDictionary<string, DeviceBase> registeredDevices;
	/// <summary>
	/// Holds the same registered devices keyed by hardware id, for those that have one.
	/// </summary>
	ConcurrentDictionary<SortedJsonObject, DeviceBase> registeredByHwId;
	/// <summary>
	/// Devices seen by the bridge, keyed by hardware id; ConnectPeerAsync and UpdateDeviceAsync add
	/// to it.
	/// </summary>
	ConcurrentDictionary<SortedJsonObject, DeviceBase> discoveredDevices;
	readonly Nito.AsyncEx.AsyncLock releaseLock;
	/// <summary>
	/// A plain Dictionary, so every read or write must hold releaseLock.
	/// </summary>
	Dictionary<SortedJsonObject, PeriodicTaskRunner> releaseTimers;
	readonly Nito.AsyncEx.AsyncLock discoveryLock;
	/// <summary>
	/// Set by the enable-discovery command and cleared by ResetDiscovery; while false, no
	/// undiscovered events are sent.
	/// </summary>
	bool discoveryEnabled;
	/// <summary>
	/// Decides whether a device is reported as discovered; it is null until ResetDiscovery or
	/// GetConfigAsync assigns it.
	/// </summary>
	System.Predicate<LanriLio.Bridge.DeviceRegistry.RegistryDevice> discoveryFilter;
	/// <summary>
	/// Replaced only when an enable command carries a protocol list; ResetDiscovery leaves it as it
	/// is.
	/// </summary>
	ConcurrentBag<string> discoveryProtocols;
	/// <summary>
	/// The UID from the last enable command, attached to every discovered and undiscovered event;
	/// null after a reset.
	/// </summary>
	string protocolControllerData;
	/// <summary>
	/// Compared with ProtocolId by IsDefaultDiscoverable for devices that are not known peers.
	/// </summary>
	string protocolFilter;
	readonly Nito.AsyncEx.AsyncLock controllerLock;
	/// <summary>
	/// Hash from the enable-report command, sent with controller events; null while reporting is
	/// off.
	/// </summary>
	string controllerReportId;
	ConcurrentDictionary<string, SortedJsonObject> dalvaDex;
	ConcurrentDictionary<SortedJsonObject, string> deviceIdsByHwId;
	/// <summary>
	/// Serializes StartAsync and StopAsync so started and the queue state change together.
	/// </summary>
	readonly Nito.AsyncEx.AsyncLock lifecycleLock;
	bool started;
	/// <summary>
	/// SendMessageAsync goes through this queue; the service's own events call SendToHostAsync
	/// directly and skip it.
	/// </summary>
	MessageQueueService messageQueue;
	/// <summary>
	/// Protocol id to the options object of an enable command; cleared by ResetDiscovery.
	/// </summary>
	ConcurrentDictionary<string, SortedJsonObject> remapTargets;
	/// <summary>
	/// Used only by the list-based discovery filter, for the one protocol id it treats specially.
	/// </summary>
	System.Predicate<LanriLio.Bridge.DeviceRegistry.RegistryDevice> hwIdFilter;
	readonly ProtocolHost host;

	public IProtocolController Controller
	{
		get
		{
			return controller;
		}
		set
		{
			controller = value;
		}
	}

	public event EventHandler StateChanged;

	public BridgeDiscoveryService ( ProtocolHost host )
	{
		log								= LanriLio.Util.Logger.GetInstance ( ResourceStrings.Lookup ( 9689 ), ResourceStrings.Lookup ( 7670 ) );
		registeredDevices				= new ConcurrentDictionary<string,DeviceBase> ();
		registeredByHwId				= new ConcurrentDictionary<SortedJsonObject,DeviceBase> ();
		discoveredDevices				= new ConcurrentDictionary<SortedJsonObject,DeviceBase> ();
		releaseLock						= new Nito.AsyncEx.AsyncLock ();
		releaseTimers					= new Dictionary<SortedJsonObject,PeriodicTaskRunner> ();
		discoveryLock					= new Nito.AsyncEx.AsyncLock ();
		controllerLock					= new Nito.AsyncEx.AsyncLock ();
		dalvaDex						= new ConcurrentDictionary<string,SortedJsonObject> ();
		deviceIdsByHwId					= new ConcurrentDictionary<SortedJsonObject,string> ();
		lifecycleLock					= new Nito.AsyncEx.AsyncLock ();
		remapTargets					= new ConcurrentDictionary<string,SortedJsonObject> ();
		this.host						= host;
		// Reads host.Settings, so host must be assigned on the line before.
		config							= this.host.Settings;
		messageQueue					= new MessageQueueService ( new MessageHandler2 ( this.SendToHostAsync ), 10, ResourceStrings.Lookup ( 9689 ) );
		this.hwIdFilter					= delegate ( LanriLio.Bridge.DeviceRegistry.RegistryDevice device )
		{
			// Only DeviceBase devices whose identity id is not already in the dalvadex pass.
			// Devices the user has registered are therefore not reported again as new.
			return device is DeviceBase && !this.IsKnownHardwareId ( (string)device.HwId [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ] );
		};
	}

	/// <summary>
	/// A second call while started returns at once. The steps run in order: queue start, config,
	/// then ResetDiscovery under discoveryLock, which sets the default filter.
	/// </summary>
	public async Task StartAsync ()
	{
		using ( await this.lifecycleLock.LockAsync () )
		{
			if ( started )
			{
				return;
			}
			log.Info ( ResourceStrings.Lookup ( 4436 ) );
			await this.messageQueue.StartAsync ();
			await this.ApplyConfigAsync ( this.config );
			// discoveryLock is taken inside lifecycleLock here and in StopAsync, always in that
			// order.
			using ( await this.discoveryLock.LockAsync () )
			{
				ResetDiscovery ( );
			}
			started							= true;
			log.Info ( ResourceStrings.Lookup ( 4445 ) );
		}
	}

	public async Task StopAsync ()
	{
		using ( await lifecycleLock.LockAsync () )
		{
			if ( started )
			{
				log.Info ( ResourceStrings.Lookup ( 4454 ) );
				// Discovery is reset before the queue stops, so no new filter state outlives the
				// stop.
				using ( await this.discoveryLock.LockAsync () )
				{
					ResetDiscovery ( );
				}
				await this.messageQueue.StopAsync ( );
				started							= false;
				log.Info ( ResourceStrings.Lookup ( 4460 ) );
			}
		}
	}

	/// <summary>
	/// Only swaps the reference. UpdateDeviceAsync is the only method that reads config; the others
	/// read host.Settings directly.
	/// </summary>
	public Task ApplyConfigAsync ( LanriLio.Config newConfig )
	{
		config								= newConfig;
		return Task.FromResult ( 0 );
	}

	public async Task SendMessageAsync ( LanriLio.Message message )
	{
		await this.messageQueue.EnqueueAsync ( message );
	}

	void SetProtocolFilter ( string protocol )
	{
		protocolFilter						= protocol;
	}

	void ClearProtocolFilter ( )
	{
		protocolFilter						= null;
	}

	/// <summary>
	/// Clears protocolFilter, so under the default filter only known peers are reported.
	/// </summary>
	public void AddAddress ( string address )
	{
		log.Info ( ResourceStrings.Lookup ( 9672 ) + address );
		this.ClearProtocolFilter ( );
	}

	public void StartDiscovery ()
	{
		log.Info ( ResourceStrings.Lookup ( 9698 ) );
		this.ClearProtocolFilter ( );
	}

	/// <summary>
	/// Sets protocolFilter to the argument, so under the default filter unregistered devices of
	/// that protocol become reportable too.
	/// </summary>
	public void ForgetAddress ( string protocol )
	{
		log.Info ( ResourceStrings.Lookup ( 9488 ) + protocol );
		this.SetProtocolFilter ( protocol );
	}

	public void StopDiscovery ()
	{
		log.Info ( ResourceStrings.Lookup ( 9480 ) );
		this.ClearProtocolFilter ( );
	}

	async Task SendToHostAsync ( LanriLio.Message message )
	{
		await this.host.PostMessageAsync ( message );
	}

	/// <summary>
	/// Builds a DiscoveryId: the compact JSON of the normalized request is hashed with SHA-1 and
	/// Base64-encoded, so equal requests give equal ids.
	/// </summary>
	public static string SerializeRequest ( SortedJsonObject request )
	{
		// When the nested header value matches the constant, the request is rebuilt from only that
		// header value plus the payload and identity tokens; any other header fields and top-level
		// keys are dropped and do not change the id.
		if ( ((string)request [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ]) == ResourceStrings.Lookup ( 9532 ) )
		{
			Newtonsoft.Json.Linq.JObject
				header							= new Newtonsoft.Json.Linq.JObject ();
			header [ ResourceStrings.Lookup ( 11852 ) ]	= request [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ];
			Newtonsoft.Json.Linq.JToken
				payload							= request [ ResourceStrings.Lookup ( 7127 ) ];
			Newtonsoft.Json.Linq.JToken
				identity						= request [ ResourceStrings.Lookup ( 7104 ) ];
			// A new object is built, so the caller's HwId keeps its other fields.
			request								= new SortedJsonObject ();
			request [ ResourceStrings.Lookup ( 7080 ) ]	= header;
			request [ ResourceStrings.Lookup ( 7127 ) ]	= payload;
			request [ ResourceStrings.Lookup ( 7104 ) ]	= identity;
		}
		return Sha1Hasher.ComputeSha1Base64 ( ( (Newtonsoft.Json.Linq.JToken)request.Normalize () ).ToString ( Formatting.None, new JsonConverter [0] ) );
	}

	/// <summary>
	/// Replace mode rebuilds both maps from devices; merge mode overwrites entry by entry, so an
	/// old device id for a reused hardware id stays in dalvaDex while the reverse map points to the
	/// newest id.
	/// </summary>
	public async Task PublishDevicesAsync ( Dictionary<string,SortedJsonObject> devices, bool replace, bool unsilence )
	{
		if ( replace )
		{
			this.dalvaDex					= new ConcurrentDictionary<string,SortedJsonObject> ( devices );
			// ToDictionary throws if two device ids share an equal hardware-id object.
			this.deviceIdsByHwId			= new ConcurrentDictionary<SortedJsonObject,string> ( devices.ToDictionary ( entry => entry.Value, entry => entry.Key ) );
		}
		else
		{
			foreach ( KeyValuePair<string,SortedJsonObject> entry in devices )
			{
				this.dalvaDex [ entry.Key ] = entry.Value;
				this.deviceIdsByHwId [ entry.Value ] = entry.Key;
			}
		}
		// Only devices already discovered are touched: each gets its device id, and with unsilence
		// it is reported again if the filter passes, then silenced.
		foreach ( KeyValuePair<string,SortedJsonObject> entry in devices )
		{
			SortedJsonObject
				hwId							= entry.Value;
			DeviceBase
				device							= null;
			if ( this.TryGetDiscoveredDevice ( hwId, out device ) )
			{
				device.DeviceId = entry.Key;
				if ( unsilence )
				{
					device.DiscoveryInfo.Silenced = false;
					if ( this.discoveryFilter ( device ) )
					{
						DeviceDiscoveredEvent
							discovered					= new DeviceDiscoveredEvent ( ResourceStrings.Lookup ( 4686 ), device.DiscoveryInfo, this.protocolControllerData, null );
						log.Info ( ResourceStrings.Lookup ( 9549 ) + device.ProtocolId + ResourceStrings.Lookup ( 9573 ) + device.Name + ResourceStrings.Lookup ( 9881 ) );
						await this.SendToHostAsync ( discovered );
						device.DiscoveryInfo.Silenced = true;
					}
				}
			}
		}
		// Raised once per call, even when devices is empty.
		this.StateChanged?.Invoke ( this, EventArgs.Empty );
	}

	/// <summary>
	/// For hardware ids whose header value matches the constant, peers are matched by the nested
	/// identity id alone with a scan over all keys; otherwise an exact key lookup is used.
	/// </summary>
	public bool ContainsPeer ( SortedJsonObject hwId )
	{
		if ( hwId != null && (string)hwId [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ] == ResourceStrings.Lookup ( 4184 ) )
		{
			string
				gid								= (string)hwId [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ];
			return ( this.deviceIdsByHwId.Keys.Any ( key => (string)key [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ] == gid ) );
		}
		else
		{
			return ( deviceIdsByHwId.ContainsKey ( hwId ) );
		}
	}

	/// <summary>
	/// Same two lookup modes as ContainsPeer; in the scan mode, any exception, including First
	/// finding no match, counts as not found.
	/// </summary>
	bool TryGetDeviceId ( SortedJsonObject hwId, out string deviceId )
	{
		if ( hwId != null && (string)hwId [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ] == ResourceStrings.Lookup ( 4184 ) )
		{
			string
				gid								= (string)hwId [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ];
			try
			{
				deviceId						= this.deviceIdsByHwId.First ( entry => (string)entry.Key [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ] == gid ).Value;
				return ( true );
			}
			catch
			{
				deviceId						= null;
				return ( false );
			}
		}
		else
		{
			return ( deviceIdsByHwId.TryGetValue ( hwId, out deviceId ) );
		}
	}

	/// <summary>
	/// Work of a release timer, with the device as its state. Under releaseLock it marks the range
	/// Unknown, drops and stops its own timer, and, if discovery is on, unsilences the device and
	/// reports it undiscovered.
	/// </summary>
	async Task ReleaseDeviceAsync ( object state, CancellationToken cancellationToken )
	{
		LanriLio.Bridge.DeviceRegistry.RegistryDevice
			device								= (LanriLio.Bridge.DeviceRegistry.RegistryDevice)state;
		using ( await this.releaseLock.LockAsync () )
		{
			// A newer ConnectPeerAsync cancels this run while it waits for the lock, so a
			// refreshed device is not released.
			if ( cancellationToken.IsCancellationRequested )
			{
				return;
			}
			device.SignalRange				= LanriLio.Bridge.DeviceRegistry.RegistryDevice.Range.Unknown;
			PeriodicTaskRunner
				timer							= null;
			if ( this.releaseTimers.TryGetValue ( device.HwId, out timer ) )
			{
				this.releaseTimers.Remove ( device.HwId );
			}
			// No entry means the timer was already removed, so nothing is reported.
			if ( timer == null )
			{
				return;
			}
			// The false argument is passed here and in ConnectPeerAsync: waiting for the run in
			// flight would wait on this run or on one that waits for the release lock.
			await timer.StopAsync ( false );
			if ( !this.discoveryEnabled )
			{
				return;
			}
			device.DiscoveryInfo.Silenced	= false;
			DeviceUndiscoveredEvent
				undiscovered					= new DeviceUndiscoveredEvent ( ResourceStrings.Lookup ( 4686 ), device.DiscoveryInfo, this.protocolControllerData );
			log.Info ( ResourceStrings.Lookup ( 9910 ) + device.ProtocolId + ResourceStrings.Lookup ( 9573 ) + ( device as DeviceBase ).Name + ResourceStrings.Lookup ( 9900 ) );
			await this.SendToHostAsync ( undiscovered );
		}
	}

	/// <summary>
	/// Reports a device the bridge sees. Its discovery info is built once unless force is set, and
	/// force also unsilences it so it is reported again.
	/// </summary>
	public async Task ConnectPeerAsync ( DeviceBase device, bool scheduleRelease, bool force )
	{
		if ( device.DiscoveryId == null | force )
		{
			device.DiscoveryId				= BridgeDiscoveryService.SerializeRequest ( device.HwId );
			device.BridgeId					= this.host.Settings.BridgeId;
			// Parsed as (null | force) || not LocalDiscoveryInfo, so a plain DiscoveryInfo, such
			// as the one UpdateDeviceAsync sets, is replaced here.
			if ( device.DiscoveryInfo == null | force || !( device.DiscoveryInfo is LanriLio.Bridge.Protocols.LocalDiscoveryInfo ) )
			{
				device.DiscoveryInfo		= new LanriLio.Bridge.Protocols.LocalDiscoveryInfo ( this.host.Settings.BridgeId, device.DiscoveryId, device.Protocol.ProtocolId ) { HwId = device.HwId, Name = device.Name, Manufacturer = device.Manufacturer, Model = device.Model, ModelNumber = device.ModelNumber, ProtocolInfo = device.GetProtocolInfo ( ), Range = device.SignalRange };
			}
			// The device is stored only when its ids are rebuilt; later calls for it leave
			// discoveredDevices alone.
			discoveredDevices [ device.HwId ] = device;
		}
		string
			deviceId							= null;
		if ( device.DeviceId == null && this.TryGetDeviceId ( device.HwId, out deviceId ) )
		{
			device.DeviceId					= deviceId;
		}
		// Each call replaces any existing timer, so the SessionTimeout countdown restarts every
		// time the device is seen again.
		if ( scheduleRelease )
		{
			using ( await this.releaseLock.LockAsync () )
			{
				PeriodicTaskRunner
					timer							= null;
				if ( this.releaseTimers.TryGetValue ( device.HwId, out timer ) )
				{
					// A run already waiting for the release lock sees its token cancelled and returns.
					await timer.StopAsync ( false );
				}
				this.releaseTimers [ device.HwId ] = new PeriodicTaskRunner ( new PeriodicTaskRunner.WorkDelegate ( this.ReleaseDeviceAsync ), device, AppConstants.SessionTimeout, Timeout.InfiniteTimeSpan );
			}
		}
		if ( force )
		{
			device.DiscoveryInfo.Silenced	= false;
		}
		// A device that fails the filter still keeps its timer and stored info.
		if ( !this.discoveryFilter ( device ) )
		{
			return;
		}
		SortedJsonObject
			remapTarget							= null;
		// Stays null when no remap target was given for this protocol.
		this.remapTargets.TryGetValue ( device.ProtocolId, out remapTarget );
		DeviceDiscoveredEvent
			discovered							= new DeviceDiscoveredEvent ( ResourceStrings.Lookup ( 4686 ), device.DiscoveryInfo, this.protocolControllerData, remapTarget );
		log.Info ( ResourceStrings.Lookup ( 9549 ) + device.ProtocolId + ResourceStrings.Lookup ( 9573 ) + device.Name + ResourceStrings.Lookup ( 9948 ) );
		await this.SendToHostAsync ( discovered );
		// Silenced only after a successful send, so later calls stay quiet until something clears
		// the flag.
		device.DiscoveryInfo.Silenced		= true;
	}

	/// <summary>
	/// Does nothing for devices without a controller device; otherwise it sends a
	/// ControllerDeviceAddedEvent with the current report id, under controllerLock.
	/// </summary>
	public async Task DisconnectPeerAsync ( DeviceBase device )
	{
		if ( device.ControllerDevice == null )
		{
			return;
		}
		using ( await this.controllerLock.LockAsync () )
		{
			log.Info ( ResourceStrings.Lookup ( 9934 ) + device.ControllerDevice.Name );
			await this.SendToHostAsync ( new ControllerDeviceAddedEvent ( ResourceStrings.Lookup ( 4686 ), device.ProtocolId, device.ControllerDevice, this.controllerReportId ) );
		}
	}

	/// <summary>
	/// Unreachable, then disabled, then unregistered and stopped, then dropped from
	/// discoveredDevices by exact key. The controller event is skipped when silent, and the
	/// undiscovered event is skipped when discovery is off.
	/// </summary>
	public async Task SetPeerEnabledAsync ( DeviceBase device, bool silent )
	{
		DeviceBase
			removed								= null;
		await device.SetReachableAsync ( false, null );
		await device.SetEnabledAsync ( false );
		await this.DeleteDeviceAsync ( device );
		if ( device.HwId != null )
		{
			this.discoveredDevices.TryRemove ( device.HwId, out removed );
		}
		if ( device.ControllerDevice != null && !silent )
		{
			using ( await this.controllerLock.LockAsync () )
			{
				log.Info ( ResourceStrings.Lookup ( 9746 ) + device.ControllerDevice.Name );
				await this.SendToHostAsync ( new ControllerDeviceRemovedEvent ( ResourceStrings.Lookup ( 4686 ), device.ProtocolId, device.ControllerDevice, this.controllerReportId ) );
			}
		}
		if ( !this.discoveryEnabled )
		{
			return;
		}
		// DiscoveryInfo can be null here, and the event is then built with null.
		if ( device.DiscoveryInfo != null )
		{
			device.DiscoveryInfo.Silenced	= false;
		}
		log.Info ( ResourceStrings.Lookup ( 9910 ) + device.ProtocolId + ResourceStrings.Lookup ( 9573 ) + device.Name + ResourceStrings.Lookup ( 9948 ) );
		DeviceUndiscoveredEvent
			undiscovered						= new DeviceUndiscoveredEvent ( ResourceStrings.Lookup ( 4686 ), device.DiscoveryInfo, this.protocolControllerData );
		await this.SendToHostAsync ( undiscovered );
	}

	public DeviceBase GetPeerById ( string deviceId )
	{
		DeviceBase
			device								= null;
		registeredDevices.TryGetValue ( deviceId, out device );
		return device;
	}

	bool TryGetDiscoveredDevice ( SortedJsonObject hwId, out DeviceBase device )
	{
		device									= null;
		if ( hwId == null )
		{
			return ( false );
		}
		if ( (string)hwId [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ] == ResourceStrings.Lookup ( 4184 ) )
		{
			string
				gid								= (string)hwId [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ];
			try
			{
				device							= this.discoveredDevices.First ( entry => (string)entry.Key [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ] == gid ).Value;
				return ( true );
			}
			catch
			{
				return ( false );
			}
		}
		return ( discoveredDevices.TryGetValue ( hwId, out device ) );
	}

	/// <summary>
	/// The argument is a device id: it goes through dalvaDex to a hardware id, then to a discovered
	/// device, which gets that DeviceId as a side effect. It returns null when either step misses.
	/// </summary>
	public DeviceBase GetPeerByName ( string deviceId )
	{
		SortedJsonObject
			hwId								= null;
		if ( !this.dalvaDex.TryGetValue ( deviceId, out hwId ) )
		{
			return null;
		}
		DeviceBase
			device								= null;
		if ( !this.TryGetDiscoveredDevice ( hwId, out device ) )
		{
			return null;
		}
		device.DeviceId						= deviceId;
		return device;
	}

	/// <summary>
	/// With a protocol, returns a filtered copy that skips entries without a header; with null,
	/// returns the live dalvaDex itself, not a copy.
	/// </summary>
	public IDictionary<string,SortedJsonObject> GetDevices ( string protocol )
	{
		if ( protocol != null )
		{
			return this.dalvaDex.Where ( entry => entry.Value [ ResourceStrings.Lookup ( 7080 ) ] != null && (string)entry.Value [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ] == protocol ).ToDictionary ( entry => entry.Key, entry => entry.Value );
		}
		return this.dalvaDex;
	}

	/// <summary>
	/// Removes every device of the protocol from all three maps; registered ones are stopped, and
	/// discovered ones are reported undiscovered while discovery is on.
	/// </summary>
	public async Task RemovePeerAsync ( string protocol )
	{
		DeviceBase
			removed								= null;
		foreach ( KeyValuePair<string,DeviceBase> entry in this.registeredDevices.Where ( pair => pair.Value.ProtocolId == protocol ) )
		{
			if ( this.registeredDevices.TryRemove ( entry.Key, out removed ) )
			{
				await removed.StopDeviceAsync ();
			}
		}
		foreach ( KeyValuePair<SortedJsonObject,DeviceBase> entry in this.registeredByHwId.Where ( pair => pair.Value.ProtocolId == protocol ) )
		{
			this.registeredByHwId.TryRemove ( entry.Key, out removed );
		}
		foreach ( KeyValuePair<SortedJsonObject,DeviceBase> entry in this.discoveredDevices.Where ( pair => pair.Value.ProtocolId == protocol ) )
		{
			if ( this.discoveredDevices.TryRemove ( entry.Key, out removed ) && this.discoveryEnabled )
			{
				DeviceUndiscoveredEvent
					undiscovered					= new DeviceUndiscoveredEvent ( ResourceStrings.Lookup ( 4686 ), removed.DiscoveryInfo, this.protocolControllerData );
				log.Info ( ResourceStrings.Lookup ( 9910 ) + removed.ProtocolId + ResourceStrings.Lookup ( 9573 ) + removed.Name + ResourceStrings.Lookup ( 9780 ) );
				await this.SendToHostAsync ( undiscovered );
			}
		}
	}

	/// <summary>
	/// Callers hold discoveryLock. Silenced flags and discoveryProtocols are left untouched.
	/// </summary>
	void ResetDiscovery ( )
	{
		log.Info ( ResourceStrings.Lookup ( 9561 ) );
		protocolControllerData				= null;
		discoveryEnabled					= false;
		remapTargets.Clear ();
		discoveryFilter						= new System.Predicate<LanriLio.Bridge.DeviceRegistry.RegistryDevice> ( this.IsDefaultDiscoverable );
	}

	/// <summary>
	/// Casts to UpdateDeviceWatchListCommand and throws on any other type;
	/// IsBridgeDeviceControllerDevice selects replace mode, and devices are always unsilenced.
	/// </summary>
	public async Task<Response2> GetInfoAsync ( Request2 request )
	{
		UpdateDeviceWatchListCommand
			command								= ( (UpdateDeviceWatchListCommand)request );
		UpdateDeviceWatchListResponse
			response							= new UpdateDeviceWatchListResponse ( command );
		await this.PublishDevicesAsync ( command.WatchDevices, command.IsBridgeDeviceControllerDevice, true );
		return ( response );
	}

	/// <summary>
	/// Sets Silenced on the first discovered device with a matching DiscoveryId; with no match the
	/// response is still returned.
	/// </summary>
	public Task<Response2> GetStatusAsync ( Request2 request )
	{
		SilenceDeviceDiscoveryCommand
			command								= ( (SilenceDeviceDiscoveryCommand)request );
		SilenceDeviceDiscoveryResponse
			response							= new SilenceDeviceDiscoveryResponse ( command );
		foreach ( DeviceBase device in discoveredDevices.Values )
		{
			if ( device.DiscoveryId == command.DiscoveryId )
			{
				device.DiscoveryInfo.Silenced = command.Silence;
				break;
			}
		}
		return ( Task.FromResult ( (Response2) response ) );
	}

	public async Task<Response2> GetHistoryAsync ( Request2 request )
	{
		EnableReportControllerDevicesCommand
			command								= (EnableReportControllerDevicesCommand)request;
		EnableReportControllerDevicesResponse
			response							= new EnableReportControllerDevicesResponse ( command );
		using ( await this.controllerLock.LockAsync () )
		{
			log.Info ( ResourceStrings.Lookup ( 9810 ) + command.ProtocolType + ResourceStrings.Lookup ( 9848 ) + command.ProtocolState );
			this.controllerReportId			= command.DiscoveryIdHash;
			// The report id is stored before the query, both under controllerLock, so controller
			// events after this carry the new id.
			response.Devices				= await this.Controller.FindDevicesAsync ( command.ProtocolType, command.ProtocolState );
		}
		return ( response );
	}

	public async Task<Response2> GetSummaryAsync ( Request2 request )
	{
		DisableReportControllerDevicesCommand
			command								= (DisableReportControllerDevicesCommand)request;
		DisableReportControllerDevicesResponse
			response							= new DisableReportControllerDevicesResponse ( command );
		using ( await this.controllerLock.LockAsync () )
		{
			log.Info ( ResourceStrings.Lookup ( 9829 ) );
			this.controllerReportId			= null;
		}
		return ( response );
	}

	/// <summary>
	/// Because DiscoveryId is now set, a later ConnectPeerAsync without force keeps this plain
	/// DiscoveryInfo; GetConfigAsync lists only devices whose info is LocalDiscoveryInfo.
	/// </summary>
	public Task UpdateDeviceAsync ( DeviceBase device )
	{
		device.DiscoveryId					= BridgeDiscoveryService.SerializeRequest ( device.HwId );
		device.DiscoveryInfo				= new LanriLio.Bridge.DeviceRegistry.DiscoveryInfo ( this.config.BridgeId, device.DiscoveryId, device.ProtocolId );
		discoveredDevices [ device.HwId ]	= device;
		return ( Task.FromResult ( 0 ) );
	}

	public void ClearDevice ( DeviceBase device )
	{
		// The out argument reuses the parameter, so the caller's reference is unchanged.
		discoveredDevices.TryRemove ( device.HwId, out device );
	}

	/// <summary>
	/// Registers a device. Its DiscoveryId comes from its hardware id, or from a hash of DeviceId
	/// when there is none, so DeviceId must be non-null.
	/// </summary>
	public Task UpdateDeviceStateAsync ( DeviceBase device, Newtonsoft.Json.Linq.JObject state )
	{
		device.BridgeId						= this.host.Settings.BridgeId;
		device.DeviceFrameHistory							= state;
		SortedJsonObject
			hwId								= device.HwId;
		if ( hwId != null )
		{
			device.DiscoveryId				= BridgeDiscoveryService.SerializeRequest ( device.HwId );
		}
		else
		{
			device.DiscoveryId				= Sha1Hasher.ComputeSha1Base64 ( device.DeviceId );
		}
		registeredDevices [ device.DeviceId ] = device;
		if ( device.HwId != null )
		{
			registeredByHwId [ device.HwId ] = device;
		}
		return ( Task.FromResult ( 0 ) );
	}

	public async Task DeleteDeviceAsync ( DeviceBase device )
	{
		DeviceBase
			removed								= null;
		if ( device.DeviceId != null )
		{
			this.registeredDevices.TryRemove ( device.DeviceId, out removed );
		}
		if ( device.HwId != null )
		{
			this.registeredByHwId.TryRemove ( device.HwId, out removed );
		}
		// The device is stopped even when it was in neither map.
		await device.StopDeviceAsync ();
	}

	/// <summary>
	/// Enables discovery. With a protocol list, the filter admits only unsilenced devices of listed
	/// protocols with matching headers; without one, it admits any unsilenced device except the
	/// special protocol.
	/// </summary>
	public async Task<Response2> GetConfigAsync ( Request2 request )
	{
		EnableDiscoveryCommand
			command								= (EnableDiscoveryCommand)request;
		EnableDiscoveryResponse
			response							= new EnableDiscoveryResponse ( command );
		using ( await this.discoveryLock.LockAsync () )
		{
			// These strings are built only for the log line.
			string
				protocols						= command.Peripherals == null ? ResourceStrings.Lookup ( 10125 ) : ResourceStrings.Lookup ( 10127 ) + string.Join ( ResourceStrings.Lookup ( 11387 ), command.Peripherals ) + ResourceStrings.Lookup ( 12016 );
			string
				signature						= command.Headers == null ? ResourceStrings.Lookup ( 10167 ) : ( (Newtonsoft.Json.Linq.JToken)command.Headers ).ToString ( Formatting.None, new JsonConverter [0] );
			log.Info ( ResourceStrings.Lookup ( 10174 ) + protocols + ResourceStrings.Lookup ( 10205 ) + signature );
			this.discoveryEnabled			= true;
			if ( command.Peripherals != null )
			{
				this.discoveryProtocols		= new ConcurrentBag<string> ();
				foreach ( string protocol in command.Peripherals )
				{
					this.discoveryProtocols.Add ( protocol );
				}
				// The lambda captures this command's Headers but reads discoveryProtocols at call
				// time, so a later list replaces the protocols it checks.
				this.discoveryFilter		= delegate ( LanriLio.Bridge.DeviceRegistry.RegistryDevice device )
				{
					if ( device.DiscoveryInfo.Silenced )
					{
						return ( false );
					}
					if ( !this.discoveryProtocols.Contains ( device.ProtocolId ) )
					{
						return ( false );
					}
					if ( command.Headers != null && !command.Headers.Equals ( device.Signature ) )
					{
						return ( false );
					}
					if ( device.ProtocolId == ResourceStrings.Lookup ( 4213 ) )
					{
						return ( this.hwIdFilter ( device ) );
					}
					return ( true );
				};
			}
			else
			{
				this.discoveryFilter		= delegate ( LanriLio.Bridge.DeviceRegistry.RegistryDevice device )
				{
					if ( device.DiscoveryInfo.Silenced || device.ProtocolId == ResourceStrings.Lookup ( 4213 ) )
					{
						return ( false );
					}
					if ( command.Headers != null )
					{
						return ( command.Headers.Equals ( device.Signature ) );
					}
					return ( true );
				};
			}
			// A remap target is accepted only when discovery names exactly that one protocol.
			// Reaching this with no list uses discoveryProtocols from an earlier command, and is
			// refused if there is none.
			if ( command.Options != null )
			{
				string
					targetProtocol				= (string)command.Options [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ];
				if ( this.discoveryProtocols == null || this.discoveryProtocols.Count != 1 || !this.discoveryProtocols.Contains ( targetProtocol ) )
				{
					// Returning here leaves discovery enabled with the new filter, but
					// protocolControllerData is not updated and no devices are listed.
					response.Error			= new AuthenticationError ( ResourceStrings.Lookup ( 10181 ), false );
					return ( response );
				}
				this.remapTargets [ targetProtocol ] = command.Options;
			}
			this.protocolControllerData		= command.UID;
			// Every discovered device is unsilenced first; those that pass and have
			// LocalDiscoveryInfo go into the response and are silenced again, while the rest stay
			// unsilenced.
			foreach ( DeviceBase device in this.discoveredDevices.Values )
			{
				device.DiscoveryInfo.Silenced	= false;
				if ( this.discoveryFilter ( device ) && device.DiscoveryInfo is LanriLio.Bridge.Protocols.LocalDiscoveryInfo )
				{
					response.DiscoveredPeripherals.Add ( device.DiscoveryInfo as LanriLio.Bridge.Protocols.LocalDiscoveryInfo );
					device.DiscoveryInfo.Silenced	= true;
					log.Info ( ResourceStrings.Lookup ( 9549 ) + device.ProtocolId + ResourceStrings.Lookup ( 9573 ) + device.Name + ResourceStrings.Lookup ( 10010 ) );
				}
			}
		}
		return ( response );
	}

	public async Task<Response2> GetStateAsync ( Request2 request )
	{
		DisableDiscoveryCommand
			command								= (DisableDiscoveryCommand)request;
		DisableDiscoveryResponse
			response							= new DisableDiscoveryResponse ( command );
		using ( await this.discoveryLock.LockAsync () )
		{
			ResetDiscovery ( );
		}
		return ( response );
	}

	/// <summary>
	/// True when any dalvaDex value has the special-protocol header value and this identity id; the
	/// scan reads every entry.
	/// </summary>
	private bool IsKnownHardwareId ( string gid )
	{
		return ( this.dalvaDex.Where ( entry => (string)entry.Value [ ResourceStrings.Lookup ( 7080 ) ] [ ResourceStrings.Lookup ( 11852 ) ] == ResourceStrings.Lookup ( 4213 ) && (string)entry.Value [ ResourceStrings.Lookup ( 7104 ) ] [ ResourceStrings.Lookup ( 9557 ) ] == gid ).Count () > 0 );
	}

	/// <summary>
	/// Default filter used after a reset. A silenced device fails, a known peer passes, and any
	/// other device passes only when its ProtocolId equals protocolFilter, so with protocolFilter
	/// null only a null ProtocolId would match.
	/// </summary>
	bool IsDefaultDiscoverable ( LanriLio.Bridge.DeviceRegistry.RegistryDevice device )
	{
		if ( device.DiscoveryInfo.Silenced )
		{
			return ( false );
		}
		if ( this.ContainsPeer ( device.HwId ) )
		{
			return ( true );
		}
		return ( protocolFilter == device.ProtocolId );
	}
}
