/*
 * Serves locations by awaiting the injected tracker's last location, or a default-constructed
 * Location when the tracker is null.
 */
using System.Threading.Tasks;

using LanriLio.Bridge.Location;

internal class AsyncLocationProvider : ILocationProvider
{
    private ILocationTracker tracker;

    /// <summary>
    /// A null tracker is accepted here; the null check runs on each call instead.
    /// </summary>
    public AsyncLocationProvider(ILocationTracker tracker)
    {
        this.tracker = tracker;
    }

    public async Task<Location> GetLocationAsync()
    {
        if (this.tracker == null)
        {
            return new Location();
        }

        return await this.tracker.GetLastLocationAsync();
    }
}
