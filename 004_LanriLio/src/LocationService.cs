/*
 * Tracks the device position through the Google Play Services fused location provider and raises
 * LocationChanged for each update. The constructor begins connecting a client only when Play
 * Services is available, and tracking connects it on demand if needed. StartTrackingAsync,
 * StopTrackingAsync and SetIntervalAsync share one async lock and the IsTracking flag. Each update
 * request gets a fresh handler thread whose looper delivers callbacks, and that thread is quit
 * when updates stop. GetLastLocationAsync is gated by the availability, permission and settings
 * checks and returns an empty location when any of them fails.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using LanriLio.Bridge.Location;
using LanriLio.Util;
using Nito.AsyncEx;
using Android.OS;
using BridgeLocation = LanriLio.Bridge.Location.Location;

internal partial class LocationService : ILocationTracker
{
    private HandlerThread _handlerThread = null;

    /// <summary>
    /// Milliseconds between updates, used for both the normal and fastest interval; it stays zero
    /// until SetIntervalAsync sets it.
    /// </summary>
    private uint _updateInterval = 0;
    public uint Interval
    {
        get => _updateInterval;
        private set => _updateInterval = value;
    }

    private bool _isRequestingUpdates = false;
    public bool IsTracking
    {
        get => _isRequestingUpdates;
        private set => _isRequestingUpdates = value;
    }

    public event EventHandler<BridgeLocation> LocationChanged;

    private static bool GetGooglePlayServicesAvailability()
    {
        return (GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(
                    AppHost.AppContext)
                == Android.Gms.Common.ConnectionResult.Success);
    }

    private bool HasGooglePlayServices => GetGooglePlayServicesAvailability();

    private static bool GetPermissionsAvailability()
    {
        // Below Android 6.0, permissions are granted at install time, so no runtime check is
        // needed; only coarse location permission is checked.
        return Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M ||
               (AppHost.AppContext.CheckSelfPermission(Android.Manifest.Permission.AccessCoarseLocation) ==
                Android.Content.PM.Permission
                   .Granted);
    }

    private bool HasPermissions => GetPermissionsAvailability();

    public async Task<bool> RequestPermissionAsync()
    {
        // Short-circuits: without Play Services the permission check is skipped, and the settings
        // query runs only when both earlier checks pass. Nothing is prompted.
        bool hasLocationRequirements = await IsPlayServicesAvailableAsync() && await HasLocationPermissionAsync();
        return hasLocationRequirements && await CheckLocationSettingsAsync();
    }

    public static Task<bool> IsPlayServicesAvailableAsync()
    {
        return Task.FromResult(GetGooglePlayServicesAvailability());
    }

    public static Task<bool> HasLocationPermissionAsync()
    {
        return Task.FromResult(GetPermissionsAvailability());
    }

    public static async Task<bool> CheckLocationSettingsAsync()
    {
        try
        {
            // The request carries no LocationRequest, so the answer reflects the device's general
            // location state.
            var builder = new LocationSettingsRequest.Builder();
            LocationSettingsResponse result =
                await LocationServices.GetSettingsClient(AppHost.AppContext)
                    .CheckLocationSettingsAsync(builder.Build());
            return result.LocationSettingsStates.IsLocationUsable;
        }
        catch (ApiException ex)
        {
            // Location disabled on system level
        }
        catch (Exception e)
        {
            slogger.Warning($"Unhandled exception: {e}");
        }

        // Every failure, including the ApiException raised when location is switched off
        // system-wide, reports false.
        return false;
    }

    public LocationService()
    {
        _locationAdapter = new LocationListener(this);
        // Without Play Services the client stays null. StartTrackingAsync returns early in that
        // case, and GetLastLocationAsync relies on RequestPermissionAsync returning false before
        // the client is touched.
        if (HasGooglePlayServices)
        {
            _googleApiClient = new GoogleApiClient.Builder(AppHost.AppContext)
                .AddApi(LocationServices.API)
                .Build();
            // Connect does not block, so the client may still be connecting when the first
            // location call arrives.
            _googleApiClient.Connect();
        }
    }

    public async Task<BridgeLocation> GetLastLocationAsync()
    {
        var location = new BridgeLocation();
        bool hasRequirements = await RequestPermissionAsync();
        // An unconnected client is not waited for here; the caller simply gets an empty location.
        if (!hasRequirements || !_googleApiClient.IsConnected) return location;
        var nativeLocation = LocationServices.FusedLocationApi.GetLastLocation(_googleApiClient);
        // GetLastLocation yields null when no fix is cached.
        if (nativeLocation == null) return location;
        location.Latitude = nativeLocation.Latitude;
        location.Longitude = nativeLocation.Longitude;
        location.GeoAccuracy = nativeLocation.Accuracy;
        location.Altitude = nativeLocation.Altitude;
        return location;
    }

    private void StartUpdatingLocationNotifier()
    {
        try
        {
            // A new thread is created on every start; its looper is where the listener's callbacks
            // run.
            _handlerThread = new HandlerThread("GPS LanriLio location updater");
            _handlerThread.Start();

            var locationRequest = LocationRequest.Create();
            locationRequest.SetPriority(LocationRequest.PriorityHighAccuracy);
            locationRequest.SetInterval(_updateInterval);
            // Setting the fastest interval equal to the interval keeps updates from arriving
            // sooner than requested.
            locationRequest.SetFastestInterval(_updateInterval);
            LocationServices.FusedLocationApi.RequestLocationUpdates(_googleApiClient, locationRequest,
                _locationAdapter, _handlerThread.Looper);
            IsTracking = true;
        }
        catch (Exception)
        {
            // On failure the thread is quit so no idle looper thread is left behind; IsTracking
            // stays false because it is set only after a successful request.
            if (_handlerThread != null) _handlerThread.Quit();
            throw;
        }
    }

    private void StopUpdatingLocationNotifier()
    {
        // Updates are removed before the looper quits, so the listener is detached first.
        var statusCodeResult = LocationServices.FusedLocationApi.RemoveLocationUpdates(_googleApiClient, _locationAdapter);
        IsTracking = false;
        _handlerThread.Quit();
    }

    public async Task StartTrackingAsync()
    {
        using (await _lock.LockAsync())
        {
            if (!HasGooglePlayServices)
                return;
            // Repeated starts are ignored, so at most one handler thread is active.
            if (IsTracking)
                return;
            // BlockingConnect runs on the thread pool so the caller's thread is not held while
            // waiting.
            if (!_googleApiClient.IsConnected)
                await Task.Run(() => _googleApiClient.BlockingConnect());
            StartUpdatingLocationNotifier();
        }
    }

    public async Task StopTrackingAsync()
    {
        using (await _lock.LockAsync())
        {
            if (!IsTracking)
                return;
            StopUpdatingLocationNotifier();
        }
    }

    public async Task SetIntervalAsync(uint interval)
    {
        using (await _lock.LockAsync())
        {
            _updateInterval = interval;
            // A running request keeps its old interval, so it is replaced by stopping and
            // restarting with the new value. When idle, the value applies at the next start.
            if (IsTracking)
            {
                StopUpdatingLocationNotifier();
                StartUpdatingLocationNotifier();
            }
        }
    }
}
