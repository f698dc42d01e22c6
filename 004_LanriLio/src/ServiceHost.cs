using System;
using System.Threading;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Util;

/// <summary>
/// The bridge service's host: made once by Instantiate when the Android service starts, it creates
/// and registers the protocols, the protocol bridge, the channel router, the UI connection
/// manager and the edge session, and stops them again on Terminate.
/// </summary>
internal class ServiceHost
{
    static readonly Logger log = Logger.GetInstance("ServiceHost", "LanriLio");

    /// <summary>Version of the edge session protocol this bridge speaks.</summary>
    public const string ProtocolVersion = "4";

    /// <summary>Who asks for a minimum power mode.</summary>
    public enum ModeVoter
    {
        Ui,
        Edge,
    }

    public Config Config { get; private set; } = new Config();

    /// <summary>This bridge's id on the edge session (source of what it sends).</summary>
    public string AndroidId => Config.BridgeId;

    /// <summary>The edge server's id (destination of what the bridge sends).</summary>
    public string ServerId { get; set; }

    public event EventHandler HaltRequest;
    public event EventHandler UiHeartbeatMissed;

    /// <summary>The edge server to connect to; the flag asks for a fresh look-up.</summary>
    public Task<Uri> ResolveUriAsync(bool refresh, CancellationToken cancellationToken) => Task.FromResult(Config.CentralUri);

    public Task ShutdownAsync(ShutdownType type)
    {
        log.Info("Shutdown: " + type);
        HaltRequest?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }
}
