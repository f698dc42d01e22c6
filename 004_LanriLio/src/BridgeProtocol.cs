using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Base class for bridge protocols that run their actions synchronously.
/// </summary>
internal abstract class BridgeProtocol : ProtocolBase
{
    /// <summary>
    /// Gets the protocol version.
    /// </summary>
    public override string Version => "1.0";

    /// <summary>
    /// This protocol does not support pairing.
    /// </summary>
    public override bool SupportsPairing => false;

    /// <summary>
    /// This protocol does not support unpairing.
    /// </summary>
    public override bool SupportsUnpairing => false;

    /// <summary>
    /// Creates an instance of <see cref="BridgeProtocol"/>.
    /// </summary>
    /// <param name="host">The protocol host.</param>
    public BridgeProtocol(ProtocolHost host)
        : base(host)
    {
    }

    /// <summary>
    /// Stops with no error (null), marking a normal shutdown rather than a failure.
    /// </summary>
    protected override async Task UnconfigureAsyncLocked()
    {
        await StopAsync(null);
    }

    /// <summary>
    /// Configuring starts the protocol with no saved state (null), then echoes the incoming command
    /// back as the response; nothing from the command is applied here.
    /// </summary>
    protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
    {
        await StartAsync(null);

        return new ConfigureProtocolResponse(cmd);
    }

    /// <summary>
    /// The request and action data are passed through unchanged; no validation happens here.
    /// </summary>
    public override TargetedActionCommand CreateProtocolAction(InvokeProtocolActionCommand req, ActionCommandData act)
    {
        return new TargetedActionCommand(req, act);
    }

    /// <summary>
    /// The action runs on the calling thread and its result is wrapped in an already-completed
    /// task, so callers awaiting this never yield.
    /// </summary>
    public override Task<InvokeProtocolActionResponse> ExecuteActionAsync(TargetedActionCommand action)
    {
        return Task.FromResult(ExecuteAction(action));
    }
}

/// <summary>
/// An update event that carries a command name and its JSON result.
/// </summary>
internal class JsonEntry : PanelProtocolUpdateEvent
{
    /// <summary>
    /// Every entry is sent under the fixed kind "item".
    /// </summary>
    public JsonEntry(string command, JObject result)
        : base(command, "item", result)
    {
    }
}
