/*
 * Runs one controller session for a client. It wires an adapter host, a script transport, session
 * and command helpers, a subscription hub, a JSON cache and a set of syscall handlers around one
 * client id, and answers panel commands by checking permissions and sending replies back through
 * the host. Outgoing traffic goes either straight to the host through SendAsync or through an
 * internal queue whose handler is SendAsync, so queued messages need StartAsync first. Outbound
 * requests wait in a table of completions until a reply or a timeout resolves them, and a
 * restartable watchdog marks the session disconnected when its deadline passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

using LanriLio;
using LanriLio.Adapters;

/// <summary>
/// Owns the transport and the queue; Dispose releases only the transport, so StopAsync is what
/// stops the queue and timers.
/// </summary>
internal class EdgeClient : IDisposable {
	private readonly LanriLio.Util.Logger log;
	public readonly string ClientId;
	public readonly JObject Metadata;
	public readonly JObject Options;
	public readonly string Endpoint;
	public readonly string Token;
	public readonly JObject Config;
	public readonly string Channel;
	private long timestamp;
	private readonly Guid instanceId;
	private readonly string name;
	private readonly string shortName;
	public readonly AdapterHost Codec;
	public readonly AdapterSession Sessions;
	public readonly ConnectionHandler Commands;
	public readonly IAdapterRuntime Transport;
	/// <summary>
	/// Pending calls here are cancelled as a group during StopAsync.
	/// </summary>
	public readonly PendingCallTable HeartbeatTimer;
	public readonly JsonCache Storage;
	public readonly SubscriptionHub Subscriptions;
	private readonly HashSet<TokenValidator> handlers;
	private MessageQueueService queue;
	/// <summary>
	/// Keyed by request id; entries are added by RequestAsync and removed either by its timeout or
	/// by CompleteRequest.
	/// </summary>
	private ConcurrentDictionary<string, TaskCompletionSource<Response2>> pendingRequests;
	public bool IsStarted;
	public bool IsClosed;
	public long Timestamp {
		get {
			return this.timestamp;
		}
		set {
			this.timestamp = value;
		}
	}
	public Guid InstanceId {
		get {
			return this.instanceId;
		}
	}
	public string Name {
		get {
			return this.name;
		}
	}
	public string ShortName {
		get {
			return this.shortName;
		}
	}
	public string Prefix {
		get {
			return this.prefix;
		}
	}
	public string TopicRoot {
		get {
			return this.topicRoot;
		}
	}
	private readonly string prefix;
	private readonly string topicRoot;
	private readonly object timeoutLock;
	/// <summary>
	/// Writes take timeoutLock, so a concurrent RestartTimeout reads either the old value or the
	/// new one whole. A negative value turns restarts off.
	/// </summary>
	public TimeSpan Timeout {
		get {
			return this.timeout;
		}
		set {
			lock (this.timeoutLock) {
				this.timeout = value;
			}
		}
	}
	private TimeSpan timeout = AppConstants.MonitorInterval;
	private CancellationTokenSource timeoutCancellation;



	/// <summary>
	/// The clientId parameter goes only to the script host; ClientId and both topic strings come
	/// from id.
	/// </summary>
	public EdgeClient (
		string id,
		int version,
		JObject config,
		JObject store,
		string endpoint,
		JObject metadata,
		JObject options,
		string clientId,
		string token,
		List<RunAdapterCommand.KeyedValue> metadataPatterns,
		AdapterHost host,
		string channel,
		long timestamp
	) {
		this.timeoutLock = new object();
		log = LanriLio.Util.Logger.GetInstance("controller-session: " + id, "Controller");
		log.Info("Start Constructing");
		ClientId = id;
		Config = config;
		Endpoint = endpoint;
		Metadata = metadata;
		Options = options;
		Token = token;
		Codec = host;
		Channel = channel;
		this.Timestamp = timestamp;

		// Prefix and TopicRoot currently share the same value, "/cmd/" followed by the id.
		this.prefix = "/cmd/" + ClientId;
		this.topicRoot = "/cmd/" + ClientId;
		instanceId = Guid.NewGuid();
		// Metadata must carry a "system" entry. If it is missing, the cast gives null and
		// LastIndexOf throws.
		name = (string)metadata["system"];
		// ShortName is the text after the last dot, so "a.b.c" gives "c"; a name without a dot is
		// used whole.
		int p = this.Name.LastIndexOf('.');
		if (p == -1) {
			shortName = this.Name;
		} else {
			shortName = this.Name.Substring(p + 1);
		}
		this.IsStarted = false;
		this.IsClosed = false;
		Sessions = new AdapterSession(this);
		Commands = new ConnectionHandler(this);
		Transport = new ScriptHost(this, clientId);
		Subscriptions = new SubscriptionHub(this);
		if (metadataPatterns != null) {
			// Each pattern subscribes its key K to the topic path md/Nm/Ex before any command can
			// arrive.
			foreach (RunAdapterCommand.KeyedValue pattern in metadataPatterns) {
				Subscriptions.Add(new string[] { "md", pattern.Nm, pattern.Ex }, pattern.K);
			}
		}
		HeartbeatTimer = new PendingCallTable(this);
		Storage = new JsonCache(this, 131072);
		// A null store leaves the cache empty rather than loading.
		if (!(store is null)) {
			Storage.Load(store);
		}
		this.handlers = new HashSet<TokenValidator> {
			new FileWriteHandler(this),
			new AdapterSyscalls(this),
			new ScriptBridgeHandlers(this),
			new LoggingHandlers(this),
			new StorageSyscalls(this),
			new CommandModule(this),
			new ConversionSyscalls(this),
			new CryptoModule(this),
			new UnsupportedModule(this),
			new RequestHandlers(this),
			new StoreHandlers(this)
		};
		this.pendingRequests = new ConcurrentDictionary<string, TaskCompletionSource<Response2>>();

		// The queue delivers through SendAsync, so PublishAsync and SendAsync end at the same
		// host, the first one deferred.
		this.queue = new MessageQueueService(new MessageHandler2(this.SendAsync), 500, "controller-session: " + ClientId);
		log.Info("Return from constructor.");
	}

	/// <summary>
	/// The transport starts before the queue, so queued messages are never drained while the script
	/// host is still down.
	/// </summary>
	public async Task StartAsync () {
		log.Info("Starting...");
		await Transport.StartAsync();

		await queue.StartAsync();

		log.Info("Started.");
		return;
	}

	/// <summary>
	/// The flags are set first, so code that checks them during the awaits already sees the session
	/// as closed. The watchdog is cancelled after the transport stops and before pending calls and
	/// the queue are shut down.
	/// </summary>
	public async Task StopAsync () {
		log.Info(ResourceStrings.Lookup(47428));
		this.IsStarted = false;
		this.IsClosed = true;
		await Transport.StopAsync();

		this.CancelTimeout();

		await HeartbeatTimer.CancelAllAsync();

		await queue.StopAsync();
		log.Info("Stopped");
		return;
	}


	public void Dispose () {
		Transport.Dispose();
	}



	/// <summary>
	/// The source is disposed and never cancelled, so this step never runs HandleTimeout. The lock
	/// is re-entrant, which lets RestartTimeout call this while it holds the lock.
	/// </summary>
	public void CancelTimeout () {
		lock (timeoutLock) {
			timeoutCancellation?.Dispose();
			timeoutCancellation = null;
		}
	}


	/// <summary>
	/// While the session is still connecting, an expiry is ignored. Otherwise a warning with the
	/// elapsed milliseconds is sent in the background and the session is marked disconnected.
	/// </summary>
	private void HandleTimeout (TimeSpan elapsed) {
		if (!Sessions.IsConnecting) {
			TaskExtensions2.ObserveExceptions(Task.Run(async () => {
				await SendAsync(new AdapterLogEvent(TopicRoot, Prefix) {
					Severity = AdapterLogSeverity.Warn,
					LogText = string.Format(ResourceStrings.Lookup(47460), elapsed.TotalMilliseconds)
				});
			}), true);
			Sessions.SetConnected(false);
		}
	}



	/// <summary>
	/// The value is copied inside the lock, so the callback reports the interval that was actually
	/// armed. With a negative timeout the current source is left untouched.
	/// </summary>
	public void RestartTimeout () {
		lock (timeoutLock) {
			TimeSpan current = this.timeout;
			if (current.Ticks >= 0) {
				CancelTimeout();
				this.timeoutCancellation = new CancellationTokenSource(current);
				timeoutCancellation.Token.Register(() => HandleTimeout(current));
			}
		}
	}



	public Task PublishAsync (LanriLio.Message message) {
		return queue.EnqueueAsync(message);
	}

	public Task SendAsync (LanriLio.Message message) {
		return Codec.HandleAsync(message);
	}


	/// <summary>
	/// The completion is stored before the request is sent, so a fast reply can find it. If
	/// StartupDelay passes first, OnTimeout removes the entry and resolves it with an error
	/// response. TrySetResult makes whichever side comes second a no-op.
	/// </summary>
	public async Task<Response2> RequestAsync (Request2 request) {
		TaskCompletionSource<Response2> completion = new TaskCompletionSource<Response2>();
		pendingRequests[request.RequestId] = completion;
		void OnTimeout () {
			if (completion.Task.IsCompleted) {
				return;
			}
			this.pendingRequests.TryRemove(request.RequestId, out _);

			Response2 response = request.CreateResponse();
			response.Error = new UpdateError(ResourceStrings.Lookup(20481), true);
			completion.TrySetResult(response);
		}
		// Disposing the source when the method returns drops the timeout registration once a reply
		// has arrived.
		using (CancellationTokenSource cancellation = new CancellationTokenSource(AppConstants.StartupDelay)) {
			cancellation.Token.Register(OnTimeout);
			await this.SendAsync(request);
			return await completion.Task;
		}
	}

	public async Task<Response2> ReadSession (Request2 request) {
		EnableSoftPanelCommand t0 = (EnableSoftPanelCommand)request;
		await Sessions.StartAsync();
		return new EnableSoftPanelResponse(t0);
	}

	public async Task<Response2> ReadSessionInfo (Request2 request) {
		DisableSoftPanelCommand t0 = (DisableSoftPanelCommand)request;
		await Sessions.ResetAsync();
		return new DisableSoftPanelResponse(t0);
	}


	/// <summary>
	/// Sends one status envelope per device without waiting for delivery, and stamps each with the
	/// current Unix time in milliseconds. The response returns at once, and an empty device list
	/// sends nothing.
	/// </summary>
	public Task<Response2> Subscribe (Request2 request) {
		EmitDeviceStatusCommand t0 = (EmitDeviceStatusCommand)request;
		string panel = ResourceStrings.Lookup(47119);
		string variable = ResourceStrings.Lookup(47159);
		foreach (string device in t0.Devices) {
			TopicEnvelope envelope = new TopicEnvelope(this.TopicRoot, device) {
				PanelId = panel,
				PVarName = variable,
				Status = t0.Status,
				Topic = new JArray { ResourceStrings.Lookup(47137), ResourceStrings.Lookup(47149), panel, variable },
				Value = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
			};
			TaskExtensions2.ObserveExceptions(this.SendAsync(new Outgoing(device, envelope)), true);
		}
		return Task.FromResult<Response2>(new EmitDeviceStatusResponse(t0));
	}

	/// <summary>
	/// Each variable subscribes SubscriptionId to md/panel/variable. Ids with a certain prefix also
	/// get the current value at once, but only when that value is not Undefined.
	/// </summary>
	public Task<Response2> ApplyChanges (Request2 request) {
		SubscribeSoftPanelPVarUpdatesCommand t0 = (SubscribeSoftPanelPVarUpdatesCommand)request;
		foreach (var topic in t0.Variables) {
			string dk = topic.Item1;
			string dl = topic.Item2;
			Subscriptions.Add(new[] { "md", dk, dl }, t0.SubscriptionId);
			if (t0.SubscriptionId.StartsWith(ResourceStrings.Lookup(47190))) {
				PVarValue value = Sessions.Subscriptions.Get(dk, dl);
				if (value.Value.Type != JTokenType.Undefined) {
					ValueChangedEvent changed = new ValueChangedEvent(this.TopicRoot, t0.SubscriptionId) {
						PanelId = dk,
						PVarName = dl,
						PVarValue = value.Value,
						Value = value.Value,
						Timestamp = this.Timestamp
					};
					TaskExtensions2.ObserveExceptions(this.SendAsync(new Outgoing(t0.SubscriptionId, changed)), true);
				}
			}
		}
		return Task.FromResult<Response2>(new SubscribeSoftPanelPVarUpdatesResponse(t0));
	}

	/// <summary>
	/// Undoes ApplyChanges for each listed panel and variable pair under the same subscription id.
	/// </summary>
	public Task<Response2> Unsubscribe (Request2 request) {
		UnsubscribeSoftPanelPVarUpdatesCommand t0 = (UnsubscribeSoftPanelPVarUpdatesCommand)request;
		foreach (var topic in t0.Variables) {
			string dk = topic.Item1;
			string dl = topic.Item2;
			Subscriptions.Remove(new[] { "md", dk, dl }, t0.SubscriptionId);
		}
		return Task.FromResult<Response2>(new UnsubscribeSoftPanelPVarUpdatesResponse(t0));
	}

	/// <summary>
	/// The first pass checks write permission and stores each value, so items before a failing one
	/// are already stored when the exception is thrown. Updates are sent in a second pass, which
	/// runs only after every item has passed.
	/// </summary>
	public Task<Response2> WriteValues (Request2 request) {
		SetSoftPanelPVarsCommand t0 = (SetSoftPanelPVarsCommand)request;
		string current = Sessions.GetStringOption();
		foreach (var topic in t0.Variables) {
			string mtid = topic.Item1;
			string alias = topic.Item2;
			JToken value = topic.Item3;
			string[] rsrc = new[] { mtid, "properties", alias };

			if (!JsonPathValidator.HasStringContaining(Sessions.GetPermissions(), rsrc, 'w')) {
				string reason = ResourceStrings.Lookup(47170) + string.Join("/", rsrc);
				log.Warning(ResourceStrings.Lookup(47214) + reason);
				throw new LanriLioException(new StorageError(reason, false));
			}
			JsonPathValidator.SetValueAt(Sessions.GetPermissions(), mtid, alias, value);
			// A write is allowed only while connecting or when the panel id matches the session's
			// current option. Anything else throws a validation error.
			if (Sessions.IsConnecting || mtid == current) {
				continue;
			}
			string message = ResourceStrings.Lookup(47543);
			log.Debug(ResourceStrings.Lookup(47570) + message);
			throw new LanriLioException(new ValidationError(message, false));
		}
		foreach (var topic in t0.Variables) {
			Sessions.SendUpdate(topic.Item1, topic.Item2, topic.Item3, false, true);
		}
		return Task.FromResult<Response2>(new SetSoftPanelPVarsResponse(t0));
	}

	/// <summary>
	/// Every read permission is checked before any value is gathered, so a single denial fails the
	/// whole request.
	/// </summary>
	public Task<Response2> ReadValues (Request2 request) {
		GetSoftPanelPVarsCommand t0 = (GetSoftPanelPVarsCommand)request;
		string current = Sessions.GetStringOption();
		List<Tuple<string, string, PVarValue>> r = new List<Tuple<string, string, PVarValue>>();
		foreach (var topic in t0.Variables) {
			string mtid = topic.Item1;
			string alias = topic.Item2;
			string[] rsrc = new[] { mtid, "properties", alias };

			if (!JsonPathValidator.HasStringContaining(Sessions.GetPermissions(), rsrc, 'r')) {
				string reason = ResourceStrings.Lookup(47608) + string.Join("/", rsrc);
				log.Warning(ResourceStrings.Lookup(47367) + reason);
				throw new LanriLioException(new StorageError(reason, false));
			}
		}
		foreach (var topic in t0.Variables) {
			string mtid = topic.Item1;
			string alias = topic.Item2;
			PVarValue value = null;
			// Panels that are neither current nor in a connecting session get a null value.
			// Results still hold one entry per requested variable, in request order.
			if (this.Sessions.IsConnecting || mtid == current) {
				value = this.Sessions.GetSubscription(mtid, alias);
			}
			r.Add(new Tuple<string, string, PVarValue>(mtid, alias, value));
		}
		return Task.FromResult<Response2>(new GetSoftPanelPVarsResponse(t0) {
			Results = r
		});
	}

	/// <summary>
	/// The reply is sent later by ForwardAsync, not returned, so callers get null. Whichever of
	/// pending.Complete and the DeferredTimeout cancel finishes first sets the response.
	/// </summary>
	public async Task<Response2> Watch (Request2 request) {
		PendingRequest pending = new PendingRequest();
		pending.Client = this;
		pending.Request = (ExecSoftPanelCmdCommand)request;
		string[] rsrc = new[] { pending.Request.Command, ResourceStrings.Lookup(23618), pending.Request.Operation };
		if (!JsonPathValidator.HasStringContaining(Sessions.GetPermissions(), rsrc, 'x')) {
			string reason = ResourceStrings.Lookup(47839) + string.Join("/", rsrc);
			log.Warning(ResourceStrings.Lookup(47851) + reason);
			throw new LanriLioException(new StorageError(reason, false));
		}
		JsonPathValidator.SetValueAt(Sessions.GetPermissions(), pending.Request.Command, pending.Request.Operation, pending.Request.Arguments);
		CancellationTokenSource cancellation = new CancellationTokenSource(AppConstants.DeferredTimeout);
		pending.Completion = new TaskCompletionSource<ExecSoftPanelCmdResponse>();
		await Sessions.SubscribeAsync(pending.Request.Command, pending.Request.Operation, pending.Request.Arguments, new AdapterSession.SubscriptionHandler(pending.Complete));
		// The cancel is registered after SubscribeAsync. If the handler has already completed,
		// Cancel sees that and does nothing.
		cancellation.Token.Register(pending.Cancel);
		// The timer source is disposed once the completion finishes, whether by result or by
		// cancel.
		pending.Completion.Task.ContinueWith(_ => cancellation.Dispose());
		TaskExtensions2.ObserveExceptions(Task.Run(() => pending.ForwardAsync()), true);
		return null;
	}


	/// <summary>
	/// Passes the command's options to the command handler's initialisation and acknowledges.
	/// </summary>
	public async Task<Response2> Unwatch (Request2 request) {
		PanelConnectCommand t0 = (PanelConnectCommand)request;
		await Commands.InitializeAsync(t0.Options);
		return new PanelConnectResponse(t0);
	}


	/// <summary>
	/// Mirrors Unwatch by shutting the command handler down with the given options.
	/// </summary>
	public async Task<Response2> Fetch (Request2 request) {
		PanelDisconnectCommand t0 = (PanelDisconnectCommand)request;
		await Commands.ShutdownAsync(t0.Options);
		return new PanelDisconnectResponse(t0);
	}


	/// <summary>
	/// Connect and Disconnect toggle the command handler's active flag to true and false.
	/// </summary>
	public async Task<Response2> Connect (Request2 request) {
		PanelReachableCommand t0 = (PanelReachableCommand)request;
		await Commands.SetActiveAsync(true);
		return new PanelReachableResponse(t0);
	}

	public async Task<Response2> Disconnect (Request2 request)
	{
		PanelUnreachableCommand t0 = (PanelUnreachableCommand)request;
		await Commands.SetActiveAsync(false);
		return new PanelUnreachableResponse(t0);
	}


	/// <summary>
	/// Requires read permission, stores the value, converts it using Metadata, then calls a script
	/// function with panel, variable and converted value. Any failure is only logged, and the
	/// result is always null.
	/// </summary>
	public async Task<Response2> SendEvent (Outgoing message) {
		PanelPVarUpdateEvent t0 = (PanelPVarUpdateEvent)message;
		try {
			JsonPathValidator.RequireStringContaining(Commands.GetPermissions(), t0.PanelId, t0.PVarName, 'r');
			JsonPathValidator.SetValueAt(Commands.GetPermissions(), t0.PanelId, t0.PVarName, t0.PVarValue);
			JToken value = TokenConverter.ValueFromClPar(Metadata, t0.PanelId, t0.PVarName, t0.PVarValue, false);
			await Transport.InvokeAsync(ResourceStrings.Lookup(47667), new JToken[] { t0.PanelId, t0.PVarName, value });
		} catch (Exception exception) {
			log.Warning(string.Format(ResourceStrings.Lookup(47654), exception));
		}
		return null;
	}
	

	/// <summary>
	/// The script function name is ShortName, a fixed separator, then the protocol name. The
	/// payload is passed as the single argument when it is present, and otherwise no arguments are
	/// passed.
	/// </summary>
	public async Task<Response2> RefreshEvent (Outgoing message) {
		PanelProtocolUpdateEvent t0 = (PanelProtocolUpdateEvent)message;
		if (t0.Payload != null) {
			await Transport.InvokeAsync(ShortName + ResourceStrings.Lookup(11558) + t0.ProtocolName, new JToken[] { t0.Payload });
		} else {
			await Transport.InvokeAsync(ShortName + ResourceStrings.Lookup(11558) + t0.ProtocolName, Array.Empty<JToken>());
		}
		return null;
	}

	/// <summary>
	/// An unmatched reply is logged and dropped. A match is removed before it is resolved, so the
	/// RequestAsync timeout then finds nothing to remove.
	/// </summary>
	public Task CompleteRequest (Response2 response) {
		if (!pendingRequests.TryRemove(response.Status, out var completion)) {
			log.Error("Response Message handle error: " + response.Status);
			return Task.CompletedTask;
		}
		completion.TrySetResult(response);
		return Task.CompletedTask;
	}

	/// <summary>
	/// Calls to this method are compiled out unless DEBUG is defined where they are made.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public void WriteLog (AdapterLogSeverity severity, string text) {
		TaskExtensions2.ObserveExceptions(Task.Run(async () => {
			await this.SendAsync(new AdapterLogEvent(TopicRoot, Prefix) {
				Severity = severity,
				LogText = text
			});
		}), true);
	}


	/// <summary>
	/// Holds one Watch call: the request, its session and the completion that the subscription
	/// handler, the timeout and the forwarder share.
	/// </summary>
	private sealed class PendingRequest {
		public ExecSoftPanelCmdCommand Request;
		public EdgeClient Client;
		public TaskCompletionSource<ExecSoftPanelCmdResponse> Completion;

		/// <summary>
		/// Wraps the handler's error and result into the reply; once Cancel has set a result, this
		/// call has no effect.
		/// </summary>
		internal void Complete (LanriLioError error, JToken result) {
			ExecSoftPanelCmdResponse response = new ExecSoftPanelCmdResponse(Request) {
				Error = error,
				Result = result
			};
			this.Completion.TrySetResult(response);
		}

		internal void Cancel () {
			if (this.Completion.Task.IsCompleted) {
				return;
			}
			ExecSoftPanelCmdResponse response = new ExecSoftPanelCmdResponse(Request) {
				Error = new CompositeError(Request.Command, Request.Operation, ResourceStrings.Lookup(47825), true)
			};
			this.Completion.TrySetResult(response);
		}

		/// <summary>
		/// Waits for whichever result came first, then sends it through the session's host.
		/// </summary>
		internal async Task ForwardAsync () {
			ExecSoftPanelCmdResponse response = await this.Completion.Task;
			await this.Client.SendAsync(response);
		}
	}
}
