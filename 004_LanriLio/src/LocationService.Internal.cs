/*
 * Holds the shared state of the location service (logger, Play Services client, update listener
 * and async lock) and converts Android locations into bridge locations.
 */
using System.Linq;
using Android.Gms.Common.Apis;
using Android.Locations;
using LanriLio.Bridge.Location;
using LanriLio.Util;
using Nito.AsyncEx;
using BridgeLocation = LanriLio.Bridge.Location.Location;

internal partial class LocationService
{
    private static readonly Logger slogger = Logger.GetInstance(typeof(LocationService).Name, ResourceStrings.Lookup(7670));
    private GoogleApiClient _googleApiClient;
    private LocationService.LocationListener _locationAdapter;
    /// <summary>
    /// Serializes starting, stopping and interval changes, so the tracking flag and handler thread
    /// are never changed concurrently.
    /// </summary>
    private readonly AsyncLock _lock = new AsyncLock();

    private BridgeLocation ConvertToBridgeLocation(Android.Locations.Location location)
    {
        var bridgeLocation = new BridgeLocation();
        // A null input yields an empty location with every field null, rather than null itself.
        if (location == null) return bridgeLocation;
        bridgeLocation.Latitude = location.Latitude;
        bridgeLocation.Longitude = location.Longitude;
        // Only position, accuracy and altitude are copied; altitude accuracy and the address
        // fields stay null.
        bridgeLocation.GeoAccuracy = location.Accuracy;
        bridgeLocation.Altitude = location.Altitude;
        return bridgeLocation;
    }
}
