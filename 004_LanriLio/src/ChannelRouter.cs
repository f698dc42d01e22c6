/*
 * Routes each Message arriving from one channel to the handler of another, picking the target from
 * the source channel and the message's Type string, sometimes refined by its Dst. Callers must set
 * the handler and predicate properties before RouteAsync. RouteAsync asks ResolveTarget for a
 * ChannelType, updates shared counters and then awaits the matching handler, or logs and throws
 * when no handler applies. Start creates a timer whose callback, LogStatistics, reports those
 * counters.
 */
using LanriLio;
using LanriLio.Util;
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

internal class ChannelRouter
{
	/// <summary>
	/// The numeric values 0 to 9 of these ten members are used directly as indexes into
	/// sourceCounts and targetCounts.
	/// </summary>
	public enum ChannelType
	{
		UI,
		UpperEdge,
		AdapterManager,
		Bridge,
		LanriLio,
		MediaProxy,
		UiConnectionManager,
		Deprecated,
		Unexpected,
		Unsupported
	}

	private static readonly Logger Log = Logger.GetInstance(ResourceStrings.Lookup(781), ResourceStrings.Lookup(7670));

	/// <summary>
	/// The first capture group of a match is passed to IsKnownAdapter by IsAdapterMessage.
	/// </summary>
	private static Regex AdapterPattern = new Regex(ResourceStrings.Lookup(826), RegexOptions.Compiled);

	private Timer statsTimer;

	/// <summary>
	/// Counts every call to RouteAsync, including calls that end in an exception.
	/// </summary>
	private int routedCount;

	/// <summary>
	/// Sized 10 to hold one slot per ChannelType member, indexed by the enum's integer value.
	/// </summary>
	private int[] sourceCounts = new int[10];

	/// <summary>
	/// Same layout as sourceCounts, but counted by resolved target, so Unsupported, Unexpected and
	/// Deprecated results also get counted.
	/// </summary>
	private int[] targetCounts = new int[10];

	private MessageHandler2 upperEdgeHandler;

	private MessageHandler2 lanriLioHandler;

	private MessageHandler2 bridgeHandler;

	private MessageHandler2 adapterManagerHandler;

	private MessageHandler2 uiConnectionManagerHandler;

	private MessageHandler2 uiHandler;

	private MessageHandler2 mediaProxyHandler;

	private Func<string, bool> isKnownAdapter;

	private Func<string, bool> isLocalClient;

	/// <summary>
	/// These properties can be set from outside but read only inside the class. A handler left
	/// unset causes a NullReferenceException when RouteAsync awaits it.
	/// </summary>
	public MessageHandler2 UpperEdgeHandler
	{
		set
		{
			upperEdgeHandler = value;
		}
		private get
		{
			return upperEdgeHandler;
		}
	}

	public MessageHandler2 LanriLioHandler
	{
		set
		{
			lanriLioHandler = value;
		}
		private get
		{
			return lanriLioHandler;
		}
	}

	public MessageHandler2 BridgeHandler
	{
		private get
		{
			return bridgeHandler;
		}
		set
		{
			bridgeHandler = value;
		}
	}

	public MessageHandler2 AdapterManagerHandler
	{
		private get
		{
			return adapterManagerHandler;
		}
		set
		{
			adapterManagerHandler = value;
		}
	}

	public MessageHandler2 UiConnectionManagerHandler
	{
		private get
		{
			return uiConnectionManagerHandler;
		}
		set
		{
			uiConnectionManagerHandler = value;
		}
	}

	public MessageHandler2 UiHandler
	{
		private get
		{
			return uiHandler;
		}
		set
		{
			uiHandler = value;
		}
	}

	public MessageHandler2 MediaProxyHandler
	{
		private get
		{
			return mediaProxyHandler;
		}
		set
		{
			mediaProxyHandler = value;
		}
	}

	public Func<string, bool> IsKnownAdapter
	{
		set
		{
			isKnownAdapter = value;
		}
		private get
		{
			return isKnownAdapter;
		}
	}

	/// <summary>
	/// Used by ResolveTarget with the message's Dst to choose between UI and UpperEdge for some
	/// AdapterManager message types.
	/// </summary>
	public Func<string, bool> IsLocalClient
	{
		set
		{
			isLocalClient = value;
		}
		private get
		{
			return isLocalClient;
		}
	}

	public void Start()
	{
		Log.Info(ResourceStrings.Lookup(2198));
		// AppConstants.InfiniteWait is passed as both the due time and the period, and
		// LogStatistics is the callback.
		statsTimer = new Timer(LogStatistics, null, AppConstants.InfiniteWait, AppConstants.InfiniteWait);
		Log.Info(ResourceStrings.Lookup(2179));
	}

	private void LogStatistics(object state)
	{
		Log.Info(string.Format(ResourceStrings.Lookup(805), routedCount));
		// Enum.GetValues gives each member's value, which indexes both counter arrays. This is why
		// each array needs one slot per member.
		foreach (int channel in Enum.GetValues(typeof(ChannelType)))
		{
			string value = Enum.GetName(typeof(ChannelType), channel) + ResourceStrings.Lookup(834) + sourceCounts[channel] + ResourceStrings.Lookup(839) + targetCounts[channel];
			Log.Debug(ResourceStrings.Lookup(846) + value);
		}
	}

	private bool IsAdapterMessage(Message message)
	{
		// If Dst does not match the pattern, the result is false and IsKnownAdapter is not called.
		Match match = AdapterPattern.Match(message.Dst);
		if (match.Success)
		{
			return IsKnownAdapter.Invoke(match.Groups[1].Value);
		}
		return false;
	}

	/// <summary>
	/// Looks up each resource string in order and returns on the first exact, case-sensitive match.
	/// An empty id list gives false.
	/// </summary>
	private static bool IsOneOf(string value, params int[] resourceIds)
	{
		foreach (int resourceId in resourceIds)
		{
			if (value == ResourceStrings.Lookup(resourceId))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Within each source, the checks run top to bottom and the first matching group decides. A
	/// type found in several groups therefore takes the earliest one. A null Type, or a type in no
	/// group, gives Unsupported. Several groups share a target and could be merged without changing
	/// the result.
	/// </summary>
	private ChannelType ResolveTarget(ChannelType source, Message message)
	{
		string type;
		switch (source)
		{
		case ChannelType.UpperEdge:
			type = message.Type;
			if (type == null)
			{
				return ChannelType.Unsupported;
			}
			if (IsOneOf(type, 7974, 8023, 8006, 8056, 4251, 4229))
			{
				return ChannelType.LanriLio;
			}
			if (IsOneOf(type, 2191, 2237, 2258, 2241, 2292))
			{
				return ChannelType.MediaProxy;
			}
			if (IsOneOf(type, 2286, 2049))
			{
				return ChannelType.Bridge;
			}
			if (IsOneOf(type, 2105, 2128, 2121, 2148, 2456, 2444, 2467, 2517, 2510, 2530, 2327, 2308, 6226, 6550, 6615, 6422, 6488))
			{
				return ChannelType.Bridge;
			}
			if (IsOneOf(type, 2336))
			{
				return ChannelType.UiConnectionManager;
			}
			if (IsOneOf(type, 2372, 2401, 2691, 2724))
			{
				return ChannelType.Bridge;
			}
			if (IsOneOf(type, 2766, 2812))
			{
				return ChannelType.AdapterManager;
			}
			if (IsOneOf(type, 2579, 2570, 2594, 2650, 2687, 6871, 6891, 6718, 6735))
			{
				return ChannelType.AdapterManager;
			}
			if (IsOneOf(type, 2950, 3007, 3028))
			{
				return ChannelType.AdapterManager;
			}
			if (IsOneOf(type, 3020, 3048, 2823, 2855, 2883))
			{
				return ChannelType.Unexpected;
			}
			return ChannelType.Unsupported;
		case ChannelType.AdapterManager:
			type = message.Type;
			if (type == null)
			{
				return ChannelType.Unsupported;
			}
			if (IsOneOf(type, 2937, 2924))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 3200, 3256, 3281, 3278, 3088, 6271, 6896, 6656, 6742, 6757))
			{
				return ChannelType.UpperEdge;
			}
			// For these types, a Dst that IsLocalClient accepts goes to UI. Otherwise the message
			// goes back out through UpperEdge.
			if (IsOneOf(type, 3128, 3158, 3148))
			{
				if (IsLocalClient.Invoke(message.Dst))
				{
					return ChannelType.UI;
				}
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 3173, 3485, 3516, 3544, 3578, 3560, 3331, 3386, 3369, 3396, 3430, 3743, 3727, 3747))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 3752, 3782))
			{
				if (IsLocalClient.Invoke(message.Dst))
				{
					return ChannelType.UI;
				}
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 6226, 6550, 6615, 6422, 6488))
			{
				return ChannelType.Bridge;
			}
			if (IsOneOf(type, 2241, 2292))
			{
				return ChannelType.MediaProxy;
			}
			if (IsOneOf(type, 2308))
			{
				return ChannelType.Unexpected;
			}
			return ChannelType.Unsupported;
		case ChannelType.Bridge:
			type = message.Type;
			if (type == null)
			{
				return ChannelType.Unsupported;
			}
			// Example: a Type equal to resource 6271 coming from Bridge goes to AdapterManager
			// only if Dst matches AdapterPattern and IsKnownAdapter accepts the captured group.
			// Otherwise it goes to UpperEdge. From AdapterManager, the same type always goes to
			// UpperEdge.
			if (IsOneOf(type, 6271, 6581, 6650, 6456, 6522, 6805, 6796))
			{
				if (IsAdapterMessage(message))
				{
					return ChannelType.AdapterManager;
				}
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 3839, 3601, 3598, 3616))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 3672, 3698))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 3690, 3997, 4024))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 4053, 4046))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 4064, 3864, 3853))
			{
				return ChannelType.Unexpected;
			}
			if (IsOneOf(type, 3902, 3926))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 3919, 3939, 155, 177, 173, 198, 251, 239, 6, 56, 45, 71, 117))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 406, 432, 467, 501))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 284, 309))
			{
				return ChannelType.MediaProxy;
			}
			return ChannelType.Unsupported;
		case ChannelType.LanriLio:
			type = message.Type;
			if (type == null)
			{
				return ChannelType.Unsupported;
			}
			if (IsOneOf(type, 339, 321, 369, 367, 652, 679, 730, 708, 759, 5899, 740, 6138))
			{
				// The target is chosen only by the prefix of Dst. Dst must be non-null here, or
				// StartsWith throws.
				if (message.Dst.StartsWith(ResourceStrings.Lookup(4976)))
				{
					return ChannelType.UI;
				}
				return ChannelType.UpperEdge;
			}
			return ChannelType.Unsupported;
		case ChannelType.UI:
			type = message.Type;
			if (type == null)
			{
				return ChannelType.Unsupported;
			}
			if (IsOneOf(type, 8023, 8046, 4251, 4229, 4277, 4306))
			{
				return ChannelType.LanriLio;
			}
			if (IsOneOf(type, 2950, 3007, 3028))
			{
				return ChannelType.AdapterManager;
			}
			if (IsOneOf(type, 541, 570))
			{
				return ChannelType.UiConnectionManager;
			}
			return ChannelType.Unsupported;
		case ChannelType.MediaProxy:
			type = message.Type;
			if (type == null)
			{
				return ChannelType.Unsupported;
			}
			if (IsOneOf(type, 598, 588))
			{
				return ChannelType.Bridge;
			}
			if (IsOneOf(type, 619, 926, 908))
			{
				return ChannelType.UpperEdge;
			}
			if (IsOneOf(type, 928, 980))
			{
				if (IsAdapterMessage(message))
				{
					return ChannelType.AdapterManager;
				}
				return ChannelType.UpperEdge;
			}
			return ChannelType.Unsupported;
		case ChannelType.UiConnectionManager:
			type = message.Type;
			if (type == null)
			{
				return ChannelType.Unsupported;
			}
			// Compares with == directly, which is the same as IsOneOf with a single id.
			if (type == ResourceStrings.Lookup(975))
			{
				return ChannelType.UI;
			}
			if (type == ResourceStrings.Lookup(1000))
			{
				return ChannelType.UpperEdge;
			}
			return ChannelType.Unsupported;
		default:
			return ChannelType.Unsupported;
		}
	}

	public async Task RouteAsync(ChannelType source, Message message)
	{
		// Counters are updated before dispatch, so a failed route still appears in the statistics
		// under its source and its resolved target.
		ChannelType target = ResolveTarget(source, message);
		routedCount++;
		sourceCounts[(int)source]++;
		targetCounts[(int)target]++;
		switch (target)
		{
		case ChannelType.UpperEdge:
			// The handler's task is awaited, so RouteAsync finishes only after the target handler
			// finishes. Any exception from the handler reaches the caller.
			await UpperEdgeHandler.Invoke(message);
			break;
		case ChannelType.LanriLio:
			await LanriLioHandler.Invoke(message);
			break;
		case ChannelType.Bridge:
			await BridgeHandler.Invoke(message);
			break;
		case ChannelType.AdapterManager:
			await AdapterManagerHandler.Invoke(message);
			break;
		case ChannelType.UI:
			await UiHandler.Invoke(message);
			break;
		case ChannelType.MediaProxy:
			await MediaProxyHandler.Invoke(message);
			break;
		case ChannelType.UiConnectionManager:
			await UiConnectionManagerHandler.Invoke(message);
			break;
		// The next three cases each log the source and Type, then throw, so the message is not
		// delivered anywhere.
		case ChannelType.Deprecated:
			Log.Error(string.Format(ResourceStrings.Lookup(870), source, message.Type));
			throw new InvalidOperationException(ResourceStrings.Lookup(1200) + message.Type);
		case ChannelType.Unexpected:
			Log.Error(string.Format(ResourceStrings.Lookup(1198), source, message.Type));
			throw new InvalidOperationException(ResourceStrings.Lookup(1272) + message.Type);
		case ChannelType.Unsupported:
			Log.Error(string.Format(ResourceStrings.Lookup(1046), source, message.Type));
			throw new InvalidOperationException(ResourceStrings.Lookup(1057) + message.Type);
		default:
			// Reached only for a ChannelType value not listed above, and only the target is
			// logged.
			Log.Error(string.Format(ResourceStrings.Lookup(1116), target));
			throw new InvalidOperationException(ResourceStrings.Lookup(1141) + message.Type);
		}
	}

	public Task<Response2> WrapAdapter(Request2 request)
	{
		// The cast throws InvalidCastException for any request that is not a ProbeRequest. The
		// response is returned as an already completed task.
		return Task.FromResult<Response2>(new ProbeResponse((ProbeRequest)request));
	}
}
