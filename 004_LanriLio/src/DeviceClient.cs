using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using Nito.AsyncEx;
using Newtonsoft.Json.Linq;

internal partial class DeviceClient : DeviceBase
{
	private NetworkHttpClient transport;
	private ResourceHost channel;
	private ulong sequenceNumber;
	private bool isRunning;
	private MulticastDiscovery connectionInfo;
	private Task runTask;
	private CancellationTokenSource runCancellation;
	private IServiceBrowserFactory config;
	private IServiceBrowser browser;
	private PeriodicTaskRunner scheduler;
	private CancellationTokenSource receiveCancellation;
	private Task receiveTask;
	private AsyncCollection<PacketMessage> incomingQueue;
	private KeyedTaskRunner taskRunner;

	public NetworkHttpClient Transport
	{
		get
		{
			return transport;
		}
		set
		{
			transport = value;
		}
	}

	public ResourceHost Channel
	{
		get
		{
			return channel;
		}
		set
		{
			channel = value;
		}
	}

	private Dictionary<string, SequencedItem> PeersByName
	{
		get
		{
			return peersByName;
		}
		set
		{
			peersByName = value;
		}
	}

	private Dictionary<IPAddress, HashSet<SequencedItem>> PeersByAddress
	{
		get
		{
			return peersByAddress;
		}
		set
		{
			peersByAddress = value;
		}
	}

	private Dictionary<string, SequencedEntry> SubscriptionMap
	{
		get
		{
			return subscriptionMap;
		}
		set
		{
			subscriptionMap = value;
		}
	}

	private Dictionary<string, ServerSentEventsClient> RequestMap
	{
		get
		{
			return requestMap;
		}
	}

	private List<DeviceClient.WorkItem> WorkItems
	{
		get
		{
			return workItems;
		}
		set
		{
			workItems = value;
		}
	}

	public IServiceBrowserFactory Config
	{
		get
		{
			return config;
		}
		set
		{
			config = value;
		}
	}

	private IServiceBrowser Browser
	{
		get
		{
			return browser;
		}
		set
		{
			browser = value;
		}
	}

	private PeriodicTaskRunner Scheduler
	{
		get
		{
			return scheduler;
		}
		set
		{
			scheduler = value;
		}
	}

	protected CancellationTokenSource ShutdownSource = new CancellationTokenSource();
	private List<Task> pendingTasks = new List<Task>();
	/// <summary>
	/// Start and stop take separate locks, so a start and a stop can overlap unless callers keep
	/// them apart.
	/// </summary>
	private readonly AsyncLock startLock = new AsyncLock();
	private readonly AsyncLock stopLock = new AsyncLock();
	/// <summary>
	/// Peers are indexed twice, by name here and by address below, where one address can hold
	/// several peers; both maps share peersLock, so updates should keep them in step under that
	/// lock.
	/// </summary>
	private Dictionary<string, SequencedItem> peersByName = new Dictionary<string, SequencedItem>();
	private Dictionary<IPAddress, HashSet<SequencedItem>> peersByAddress = new Dictionary<IPAddress, HashSet<SequencedItem>>();
	private readonly AsyncLock peersLock = new AsyncLock();
	private Dictionary<string, SequencedEntry> subscriptionMap = new Dictionary<string, SequencedEntry>();
	private readonly AsyncLock subscriptionLock = new AsyncLock();
	/// <summary>
	/// Readonly with a getter only, so the map itself is never replaced and callers change its
	/// contents under requestLock.
	/// </summary>
	private readonly Dictionary<string, ServerSentEventsClient> requestMap = new Dictionary<string, ServerSentEventsClient>();
	private readonly AsyncLock requestLock = new AsyncLock();
	private List<DeviceClient.WorkItem> workItems = new List<DeviceClient.WorkItem>();
	/// <summary>
	/// Created signalled, so anything awaiting readiness proceeds until something resets it.
	/// </summary>
	private readonly AsyncManualResetEvent readyEvent = new AsyncManualResetEvent(true);
	private readonly AsyncLock sendLock = new AsyncLock();
	private readonly AsyncLock receiveLock = new AsyncLock();
	private HashSet<Uri> knownUris = new HashSet<Uri>();

	public DeviceClient(ProtocolBase protocol, string deviceId, SortedJsonObject hwId, bool enabled, string friendlyName = null) : base(protocol, enabled)
	{
		DeviceId = deviceId;
		HwId = hwId;
		Name = friendlyName;
		// Every device built here starts at medium signal range until something changes it.
		SignalRange = LanriLio.Bridge.DeviceRegistry.RegistryDevice.Range.Medium;
	}

	/// <summary>
	/// The parent argument is accepted but never used; this overload only forwards to the
	/// constructor above.
	/// </summary>
	public DeviceClient(ProtocolBase protocol, string deviceId, DeviceBase parent, SortedJsonObject hwId, bool enabled, string friendlyName = null) : this(protocol, deviceId, hwId, enabled, friendlyName)
	{
	}

	private Task<JToken> RouteCommandAsync(ExecPanelProtocolCmdCommand command)
	{
		// Routes on a prefix of one command parameter: a match goes to HandleMessageAsync,
		// anything else to HandleStandardAsync. The cast throws if the parameter is not a string,
		// and StartsWith throws on null, so a command missing it fails here rather than being
		// routed.
		if (((string)command.CmdParams[ResourceStrings.Lookup(21902)]).StartsWith(ResourceStrings.Lookup(22008)))
		{
			return HandleMessageAsync(command);
		}
		return HandleStandardAsync(command);
	}
}
