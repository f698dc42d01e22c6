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

    public ProtocolHost(ServiceHost connection, ILocationProvider location)
    {
        Connection = connection;
        this.location = location;
    }

    public Task<Location> GetLocationAsync() => location != null ? location.GetLocationAsync() : Task.FromResult(new Location());
}
