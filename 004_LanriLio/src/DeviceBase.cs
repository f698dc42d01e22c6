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

    public string Name { get; protected set; }

    public string Manufacturer { get; protected set; }

    public string Model { get; protected set; }

    public string ModelNumber { get; protected set; }

    /// <summary>Whether the device is reachable now.</summary>
    public bool Online { get; private set; }

    /// <summary>A permanent device stays registered with its protocol when disabled.</summary>
    public bool IsPermanent { get; protected set; }

    /// <summary>The device's map from its configuration (device name to its service and channels).</summary>
    public JObject DeviceFrameHistory { get; set; }

    public virtual ProtocolControllerDevice ControllerDevice => null;

    protected DeviceBase(ProtocolBase protocol, bool enabled)
    {
        Protocol = protocol;
        ProtocolId = protocol?.ProtocolId;
        IsEnabled = enabled;
        commandQueue = new MessageQueueService(new MessageHandler2(PostAsync), 10, GetType().Name);
    }

    /// <summary>Starts the device: its command queue, its configuration, then its own work.</summary>
    public async Task StartDeviceAsync()
    {
        await commandQueue.StartAsync();
        await ConfigureAsync(true);
        await ExecuteAsync();
    }

    public async Task StopDeviceAsync()
    {
        await StopAsync();
        await commandQueue.StopAsync();
    }

    /// <summary>What the device tells about its protocol when it is discovered; none unless overridden.</summary>
    public virtual JObject GetProtocolInfo() => null;

    /// <summary>Marks the device reachable and starts it.</summary>
    public Task ActivateAsync(JObject parameters) => SetReachableAsync(true, parameters);

    /// <summary>Starts the device when it becomes reachable and stops it when it no longer is.</summary>
    public async Task SetReachableAsync(bool reachable, JObject parameters)
    {
        if (reachable == Online)
            return;
        Online = reachable;
        if (reachable)
            await StartDeviceAsync();
        else
            await StopDeviceAsync();
    }

    public async Task SetEnabledAsync(bool enabled)
    {
        IsEnabled = enabled;
        if (enabled)
            await EnableAsync();
        else
            await DisableAsync();
    }

    // The device families override these lifecycle hooks under different names; each hook hands
    // on to the next unless overridden, so whichever one a family overrides is the one that runs.
    protected virtual Task ConfigureAsync(bool initialize) => Task.CompletedTask;

    protected virtual Task ExecuteAsync() => StartAsync();

    protected virtual Task StartAsync() => OnStartAsync();

    protected virtual Task OnStartAsync() => InitializeAsync();

    protected virtual Task InitializeAsync() => PopulateSampleValuesAsync();

    protected virtual Task PopulateSampleValuesAsync() => StartMonitoring();

    protected virtual Task StartMonitoring() => Task.CompletedTask;

    protected virtual Task StopAsync() => OnStopAsync();

    protected virtual Task OnStopAsync() => DisableSensorsAsync();

    protected virtual Task DisableSensorsAsync() => ShutdownAsync();

    protected virtual Task ShutdownAsync() => Task.CompletedTask;

    protected virtual Task EnableAsync() => ResumeAsync();

    protected virtual Task ResumeAsync() => Task.CompletedTask;

    protected virtual Task DisableAsync() => PauseAsync();

    protected virtual Task PauseAsync() => Task.CompletedTask;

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

    // The same for the panel commands.
    protected virtual Task<JToken> ExecuteCommandAsync(ExecPanelCmdCommand command) => HandleRequest(command);

    protected virtual Task<JToken> HandleRequest(ExecPanelCmdCommand command) => HandleCommand(command);

    protected virtual Task<JToken> HandleCommand(ExecPanelCmdCommand command) => throw new LanriLioException(new DeviceError("not supported by this device"));

    protected virtual Task<JToken> DispatchAsync(ExecPanelProtocolCmdCommand command) => ProcessRequestAsync(command);

    protected virtual Task<JToken> ProcessRequestAsync(ExecPanelProtocolCmdCommand command) => RunCommandAsync(command);

    protected virtual Task<JToken> RunCommandAsync(ExecPanelProtocolCmdCommand command) => throw new LanriLioException(new DeviceError("not supported by this device"));

    protected virtual Task SetPVarAsync(SetPanelPVarCommand command) => ProvisionAsync(command);

    protected virtual Task ProvisionAsync(SetPanelPVarCommand command) => Task.CompletedTask;

    protected virtual Task RefreshPVarsAsync(RefreshPanelPVarsCommand command) => LoadAsync(command);

    protected virtual Task LoadAsync(RefreshPanelPVarsCommand command) => OnUpdate(command);

    protected virtual Task OnUpdate(RefreshPanelPVarsCommand command) => ApplyConfiguration(command);

    protected virtual Task ApplyConfiguration(RefreshPanelPVarsCommand command) => Task.CompletedTask;

    protected virtual Task ResetAsync(UpdatePanelPVarPolicyCommand command) => Task.CompletedTask;
}
