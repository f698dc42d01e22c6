using System.Threading.Tasks;
using LanriLio.Bridge.Location;

/// <summary>
/// What the protocols see of the service: the service host itself (its router and shutdown) and
/// the phone's location.
/// </summary>
internal class ProtocolHost
{
    private readonly ILocationProvider location;

    public ServiceHost Connection { get; }

    public ServiceHost Supervisor => Connection;

    /// <summary>The bridge's configuration.</summary>
    public LanriLio.Config Settings => Connection.Config;

    public ProtocolHost(ServiceHost connection, ILocationProvider location)
    {
        Connection = connection;
        this.location = location;
    }

    /// <summary>Sends a message from the protocol side through the service's router.</summary>
    public Task PostMessageAsync(LanriLio.Message message) => Connection.Router.RouteAsync(ChannelRouter.ChannelType.Bridge, message);

    public Task<Location> GetLocationAsync() => location != null ? location.GetLocationAsync() : Task.FromResult(new Location());
}
