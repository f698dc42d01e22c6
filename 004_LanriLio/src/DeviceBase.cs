using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;

/// <summary>
/// Base of every device a protocol finds: its registry record (ids, hardware id, range, last seen)
/// plus the protocol that owns it. Panel commands sent to the device run one at a time on its own
/// queue; each is answered through the command's handler (HandlePanelResponse), and the answer is
/// posted back through the protocol.
/// </summary>
internal abstract class DeviceBase : RegistryDevice
{
    private readonly MessageQueueService commandQueue;

    public ProtocolBase Protocol { get; }

    public bool IsEnabled { get; protected set; }

    public bool IsPaired { get; set; }

    public short? Rssi { get; set; }

    /// <summary>The name the device is shown under in logs.</summary>
    public string fkt => DeviceId;

    public virtual ProtocolControllerDevice ControllerDevice => null;

    protected DeviceBase(ProtocolBase protocol, bool enabled)
    {
        Protocol = protocol;
        ProtocolId = protocol?.ProtocolId;
        IsEnabled = enabled;
        commandQueue = new MessageQueueService(new MessageHandler2(PostAsync), 10, GetType().Name);
    }

    /// <summary>Starts the device: its command queue, then its own work.</summary>
    public async Task StartAsync()
    {
        await commandQueue.StartAsync();
        await ExecuteAsync();
    }

    public async Task ShutdownAsync()
    {
        await StopAsync();
        await commandQueue.StopAsync();
    }

    public async Task SetEnabledAsync(bool enabled)
    {
        IsEnabled = enabled;
        if (enabled)
            await EnableAsync();
        else
            await DisableAsync();
    }

    protected virtual Task ExecuteAsync() => ConfigureAsync(true);

    protected virtual Task StopAsync() => Task.CompletedTask;

    protected virtual Task EnableAsync() => Task.CompletedTask;

    protected virtual Task DisableAsync() => Task.CompletedTask;

    protected virtual Task ConfigureAsync(bool initialize) => Task.CompletedTask;

    protected virtual Task RefreshAsync(object reason) => Task.CompletedTask;

    protected virtual Task PostAsync(Message message) => Protocol.ProcessMessageAsync(message);

    protected Task DeliverMessage(Message message) => PostAsync(message);

    /// <summary>Queues a panel command; its handler answers it when its turn comes.</summary>
    public Task SendPanelCommandAsync(PanelCommandBase command) => commandQueue.EnqueueAsync(command);

    /// <summary>Runs one panel command on this device and builds its answer.</summary>
    public async Task<Response2> HandlePanelResponse(Request2 request)
    {
        Response2 response = request.CreateResponse();
        switch (request)
        {
            case ExecPanelCmdCommand exec:
                ((ExecPanelCmdResponse)response).Result = await ExecuteCommandAsync(exec);
                break;
            case ExecPanelProtocolCmdCommand exec:
                ((ExecPanelProtocolCmdResponse)response).Result = await DispatchAsync(exec);
                break;
            case SetPanelPVarCommand set:
                await SetPVarAsync(set);
                break;
            case RefreshPanelPVarsCommand refresh:
                await RefreshPVarsAsync(refresh);
                break;
            case UpdatePanelPVarPolicyCommand policy:
                await ResetAsync(policy);
                break;
        }
        return response;
    }

    // Each panel command has two hooks, under the names the device families override; the first
    // hands on to the second unless overridden.
    protected virtual Task<JToken> ExecuteCommandAsync(ExecPanelCmdCommand command) => throw new LanriLioException(new DeviceError("not supported by this device"));

    protected virtual Task<JToken> DispatchAsync(ExecPanelProtocolCmdCommand command) => ProcessRequestAsync(command);

    protected virtual Task<JToken> ProcessRequestAsync(ExecPanelProtocolCmdCommand command) => throw new LanriLioException(new DeviceError("not supported by this device"));

    protected virtual Task SetPVarAsync(SetPanelPVarCommand command) => ProvisionAsync(command);

    protected virtual Task ProvisionAsync(SetPanelPVarCommand command) => Task.CompletedTask;

    protected virtual Task RefreshPVarsAsync(RefreshPanelPVarsCommand command) => LoadAsync(command);

    protected virtual Task LoadAsync(RefreshPanelPVarsCommand command) => Task.CompletedTask;

    protected virtual Task ResetAsync(UpdatePanelPVarPolicyCommand command) => Task.CompletedTask;
}
