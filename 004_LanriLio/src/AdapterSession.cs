using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Adapters;

/// <summary>
/// The soft panel side of an adapter session: whether the soft panel is enabled and its connection
/// still being set up, the panel it serves, its variables' values, and the calls into the script
/// for variables set from outside and for commands.
/// </summary>
internal class AdapterSession : AdapterBase
{
	/// <summary>Key of the soft panel definitions in the run command's metadata.</summary>
	public const string DefinitionKey = "softPanel";

	/// <summary>Option (of the run command's options) naming the panel this session serves.</summary>
	public const string PanelOptionKey = "panelId";

	/// <summary>Receives the script's answer to a command: an error, or null and the result.</summary>
	public delegate void SubscriptionHandler(LanriLioError error, JToken result);

	public readonly PVarTable Subscriptions = new PVarTable();

	/// <summary>True while the soft panel is enabled.</summary>
	public bool IsStarted { get; private set; }

	/// <summary>True from enabling until the script (or the watchdog) reports the connection.</summary>
	public bool IsConnecting { get; private set; }

	public AdapterSession(EdgeClient client) : base(client, DefinitionKey)
	{
	}

	public Task StartAsync()
	{
		IsStarted = true;
		IsConnecting = true;
		return Task.CompletedTask;
	}

	public Task ResetAsync()
	{
		IsStarted = false;
		IsConnecting = false;
		Client.CancelTimeout();
		return Task.CompletedTask;
	}

	/// <summary>
	/// Ends the connecting phase and reports the outcome; a connection arms the watchdog, a
	/// failure stops it.
	/// </summary>
	public void SetConnected(bool connected)
	{
		IsConnecting = false;
		long ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		Message report;
		if (connected)
		{
			report = new SoftPanelConnectedEvent(Client.TopicRoot, Client.Prefix) { Timestamp = ts };
			Client.RestartTimeout();
		}
		else
		{
			report = new SoftPanelConnectionFailedEvent(Client.TopicRoot, Client.Prefix) { Timestamp = ts };
			Client.CancelTimeout();
		}
		TaskExtensions2.ObserveExceptions(Task.Run(() => Client.SendAsync(report)), true);
	}

	public string GetStringOption()
	{
		return (string)Client.Options?[PanelOptionKey];
	}

	public PVarValue GetSubscription(string panelId, string pvarName)
	{
		return Subscriptions.Get(panelId, pvarName);
	}

	/// <summary>
	/// Stores a variable's new value. A value set from outside is handed to the script's
	/// pVarUpdate listener; with notify, each subscriber of the variable gets a ValueChangedEvent.
	/// </summary>
	public void SendUpdate(string panelId, string pvarName, JToken value, bool fromScript, bool notify)
	{
		long ts = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		Subscriptions.Set(panelId, pvarName, value, ts);
		if (!fromScript)
		{
			TaskExtensions2.ObserveExceptions(Client.Transport.InvokeAsync(EventNames.PVarUpdate, new JToken[] { panelId, pvarName, value }), true);
		}
		if (!notify)
		{
			return;
		}
		foreach (string id in Client.Subscriptions.IdsOf(new[] { "md", panelId, pvarName }))
		{
			ValueChangedEvent changed = new ValueChangedEvent(Client.TopicRoot, id) {
				PanelId = panelId,
				PVarName = pvarName,
				PVarValue = value,
				Value = value,
				Timestamp = ts
			};
			TaskExtensions2.ObserveExceptions(Client.SendAsync(new Outgoing(id, changed)), true);
		}
	}

	/// <summary>
	/// Hands a command to the script function named by the command: its operation, its arguments
	/// and a one-shot callback the script answers through with (error, result).
	/// </summary>
	public async Task SubscribeAsync(string command, string operation, JObject arguments, SubscriptionHandler handler)
	{
		CallbackToken callback = Client.Transport.Subscribe(args => {
			JToken error = args.Length > 0 ? args[0] : null;
			JToken result = args.Length > 1 ? args[1] : null;
			handler(JsonTokenHelper.IsMissing(error) ? null : new LanriLioError(error.ToString(), true), result);
		});
		await Client.Transport.InvokeAsync(command, new JToken[] { operation, arguments, callback.Token });
	}
}
