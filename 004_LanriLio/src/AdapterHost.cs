using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

using LanriLio;
using LanriLio.Util;

/// <summary>
/// The adapter manager: runs and stops the adapters the edge asks for (one EdgeClient each, named
/// by the run command), hands each adapter the messages the router sends to the AdapterManager
/// channel, and routes what the adapters send (HandleAsync) from that channel. The router's type
/// ids below pair with the adapter commands, answers and events in a table of this class's own;
/// the text behind the ids is not part of this source.
/// </summary>
internal class AdapterHost
{
	private static readonly Logger log = Logger.GetInstance("AdapterHost", "Controller");

	/// <summary>
	/// The commands by the router's type id: how each is read, which adapter method answers it (null
	/// for the host's own run and stop) and the type id its answer travels under (0 when the
	/// answer's class gives its own).
	/// </summary>
	private readonly Dictionary<string, (Func<Message, Request2> read, Func<EdgeClient, Request2, Task<Response2>> answer, int responseId)> commands;

	/// <summary>The type id each answer or event class an adapter sends travels under.</summary>
	private readonly Dictionary<Type, int> wireTypes;

	private readonly ConcurrentDictionary<string, EdgeClient> clients = new ConcurrentDictionary<string, EdgeClient>();

	public ServiceHost Host { get; }

	public AdapterHost(ServiceHost host)
	{
		Host = host;
		commands = new Dictionary<string, (Func<Message, Request2>, Func<EdgeClient, Request2, Task<Response2>>, int)>
		{
			[ResourceStrings.Lookup(2766)] = (m => new RunAdapterCommand(m), null, 2937),
			[ResourceStrings.Lookup(2812)] = (m => new StopAdapterCommand(m), null, 2924),
			[ResourceStrings.Lookup(2579)] = (m => new EnableSoftPanelCommand(m), (c, r) => c.ReadSession(r), 3200),
			[ResourceStrings.Lookup(2570)] = (m => new DisableSoftPanelCommand(m), (c, r) => c.ReadSessionInfo(r), 3256),
			[ResourceStrings.Lookup(2594)] = (m => new EmitDeviceStatusCommand(m), (c, r) => c.Subscribe(r), 3281),
			[ResourceStrings.Lookup(2650)] = (m => new SubscribeSoftPanelPVarUpdatesCommand(m), (c, r) => c.ApplyChanges(r), 3278),
			[ResourceStrings.Lookup(2687)] = (m => new UnsubscribeSoftPanelPVarUpdatesCommand(m), (c, r) => c.Unsubscribe(r), 3088),
			[ResourceStrings.Lookup(2950)] = (m => new SetSoftPanelPVarsCommand(m), (c, r) => c.WriteValues(r), 3128),
			[ResourceStrings.Lookup(3007)] = (m => new GetSoftPanelPVarsCommand(m), (c, r) => c.ReadValues(r), 3158),
			[ResourceStrings.Lookup(3028)] = (m => new ExecSoftPanelCmdCommand(m), (c, r) => c.Watch(r), 3148),
			[ResourceStrings.Lookup(6871)] = (m => new PanelConnectCommand(m), (c, r) => c.Unwatch(r), 0),
			[ResourceStrings.Lookup(6891)] = (m => new PanelDisconnectCommand(m), (c, r) => c.Fetch(r), 0),
			[ResourceStrings.Lookup(6718)] = (m => new PanelReachableCommand(m), (c, r) => c.Connect(r), 0),
			[ResourceStrings.Lookup(6735)] = (m => new PanelUnreachableCommand(m), (c, r) => c.Disconnect(r), 0),
		};
		wireTypes = new Dictionary<Type, int>
		{
			[typeof(RunAdapterResponse)] = 2937,
			[typeof(StopAdapterResponse)] = 2924,
			[typeof(EnableSoftPanelResponse)] = 3200,
			[typeof(DisableSoftPanelResponse)] = 3256,
			[typeof(EmitDeviceStatusResponse)] = 3281,
			[typeof(SubscribeSoftPanelPVarUpdatesResponse)] = 3278,
			[typeof(UnsubscribeSoftPanelPVarUpdatesResponse)] = 3088,
			[typeof(SetSoftPanelPVarsResponse)] = 3128,
			[typeof(GetSoftPanelPVarsResponse)] = 3158,
			[typeof(ExecSoftPanelCmdResponse)] = 3148,
			[typeof(ReportDiscoveredDeviceEvent)] = 3173,
			[typeof(ReportUndiscoveredDeviceEvent)] = 3485,
			[typeof(DiscoveryErrorEvent)] = 3516,
			[typeof(AdapterAlertEvent)] = 3544,
			[typeof(AdapterClearAlertEvent)] = 3578,
			[typeof(AdapterFatalErrorEvent)] = 3560,
			[typeof(AdapterLogEvent)] = 3331,
			[typeof(SoftPanelConnectionFailedEvent)] = 3386,
			[typeof(SoftPanelConnectedEvent)] = 3369,
		};
	}

	/// <summary>True while an adapter of this name runs.</summary>
	public bool IsRunning(string name)
	{
		return name != null && clients.ContainsKey(name);
	}

	/// <summary>Sends a message of an adapter on, under the type id its class travels under.</summary>
	public Task HandleAsync(Message message)
	{
		if (wireTypes.TryGetValue(message.GetType(), out int id))
			message.Type = ResourceStrings.Lookup(id);
		return Host.Router.RouteAsync(ChannelRouter.ChannelType.AdapterManager, message);
	}

	/// <summary>
	/// A message for the adapters: a command is answered by the adapter its destination names (run
	/// and stop by the host), a panel event goes to every running adapter, anything else is the
	/// answer to a request an adapter sent.
	/// </summary>
	public async Task HandleMessageAsync(Message message)
	{
		if (!commands.TryGetValue(message.Type ?? "", out var command))
		{
			await HandleEventAsync(message);
			return;
		}
		Request2 request = command.read(message);
		Response2 response;
		try
		{
			if (request is RunAdapterCommand run)
				response = await RunAsync(run);
			else if (request is StopAdapterCommand stop)
				response = await StopAsync(stop);
			else
				response = await command.answer(Find(request), request);
		}
		catch (LanriLioException e)
		{
			response = request.CreateResponse();
			response.Error = e.Error;
		}
		// A deferred answer (exec) is sent by the adapter itself once it is known.
		if (response == null)
			return;
		if (command.responseId != 0)
			response.Type = ResourceStrings.Lookup(command.responseId);
		await Host.Router.RouteAsync(ChannelRouter.ChannelType.AdapterManager, response);
	}

	private async Task HandleEventAsync(Message message)
	{
		if (message.Type == ResourceStrings.Lookup(6805) || message.Type == ResourceStrings.Lookup(6796))
		{
			foreach (EdgeClient client in clients.Values)
			{
				if (message.Type == ResourceStrings.Lookup(6805))
					await client.SendEvent(new PanelPVarUpdateEvent(message));
				else
					await client.RefreshEvent(new PanelProtocolUpdateEvent(message));
			}
			return;
		}
		Response2 response;
		if (message.Type == ResourceStrings.Lookup(6271))
			response = new SetPanelPVarResponse(message);
		else if (message.Type == ResourceStrings.Lookup(6581))
			response = new ExecPanelCmdResponse(message);
		else if (message.Type == ResourceStrings.Lookup(6650))
			response = new RefreshPanelPVarsResponse(message);
		else if (message.Type == ResourceStrings.Lookup(6456))
			response = new UpdatePanelPVarPolicyResponse(message);
		else if (message.Type == ResourceStrings.Lookup(6522))
			response = new ExecPanelProtocolCmdResponse(message);
		else
			response = new Response2(message);
		foreach (EdgeClient client in clients.Values)
		{
			if (client.TopicRoot == message.Dst)
				await client.CompleteRequest(response);
		}
	}

	/// <summary>The adapter a command names: the second dot-separated part of its destination.</summary>
	private EdgeClient Find(Request2 request)
	{
		string name = request is DeviceCommandBase2 device ? device.AdapterName : ((PanelCommandBase)request).PanelId;
		if (name == null || !clients.TryGetValue(name, out EdgeClient client))
			throw new LanriLioException(new LanriLioError("No adapter " + name, true));
		return client;
	}

	/// <summary>
	/// Starts the adapter the command describes, in place of a running one of the same name. The
	/// command's fields go to the session as: name the id, socket port the version, ivp the config,
	/// ypk the stored values, rtsp the endpoint, info the metadata (panel definitions), dpk the
	/// options, opk the script, ocp the token, pvarMeta the metadata subscriptions, ui the channel.
	/// </summary>
	private async Task<Response2> RunAsync(RunAdapterCommand command)
	{
		await StopAsync(command.AdapterId);
		var client = new EdgeClient(command.AdapterId, command.Index, command.Properties, command.Extras, command.Address,
			command.Device ?? new SortedJsonObject(), command.Parameters, command.Source, command.Region, command.Entries,
			this, command.Reason, command.Timestamp);
		try
		{
			await client.StartAsync();
		}
		catch (Exception e)
		{
			log.Warning("Adapter " + command.AdapterId + " did not start: " + e.Message);
			await client.StopAsync();
			client.Dispose();
			throw;
		}
		clients[command.AdapterId] = client;
		return new RunAdapterResponse(command);
	}

	private async Task<Response2> StopAsync(StopAdapterCommand command)
	{
		await StopAsync(command.AdapterId);
		return new StopAdapterResponse(command);
	}

	private async Task StopAsync(string name)
	{
		if (name == null || !clients.TryRemove(name, out EdgeClient client))
			return;
		await client.StopAsync();
		client.Dispose();
	}

	/// <summary>Stops every running adapter.</summary>
	public async Task StopAllAsync()
	{
		foreach (string name in clients.Keys)
			await StopAsync(name);
	}
}
