// Stand-in for the Android-only libraries the app binds that talk to outside services: Google Play services
// (Android.Gms: availability, fused location, settings), Firebase (messaging, instance id) and HockeyApp (crash
// reporting). Plain: nothing is sent anywhere; location updates reach listeners when the host raises them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>What the host reports; Play services are absent unless the host (or a test) sets it.</summary>
        public int Availability { get; set; } = ConnectionResult.ServiceMissing;
        public int IsGooglePlayServicesAvailable(Context context) => Availability;
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object { }
    public class ApiException : Java.Lang.Exception { public ApiException(string m) : base(m) { } public int StatusCode { get; set; } }
    /// <summary>
    /// Always true, unlike Play services, where a Status reports whether the call succeeded.
    /// </summary>
    public class Statuses : Java.Lang.Object { public bool IsSuccess => true; }
    public class PendingResult : Java.Lang.Object { }

    public class GoogleApiClient : Java.Lang.Object
    {
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Connected at once, unlike Play services, where Connect returns before the client is
        /// connected and IsConnected stays false until the connection completes.
        /// </summary>
        public void Connect() => IsConnected = true;
        public void BlockingConnect() => IsConnected = true;
        public void Disconnect() => IsConnected = false;
        public class Builder : Java.Lang.Object
        {
            public Builder(Context context) { }
            public Builder AddApi(Api api) => this;
            public GoogleApiClient Build() => new GoogleApiClient();
        }
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Common.Apis;

    public class LocationRequest : Java.Lang.Object
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;
        public static LocationRequest Create() => new LocationRequest();
        public int Priority { get; private set; }
        public long Interval { get; private set; }
        public long FastestInterval { get; private set; }
        public LocationRequest SetPriority(int p) { Priority = p; return this; }
        public LocationRequest SetInterval(long ms) { Interval = ms; return this; }
        public LocationRequest SetFastestInterval(long ms) { FastestInterval = ms; return this; }
    }

    public class LocationSettingsStates : Java.Lang.Object { public bool IsLocationUsable { get; set; } }
    public class LocationSettingsResponse : Java.Lang.Object { public LocationSettingsStates LocationSettingsStates { get; } = new LocationSettingsStates(); }
    public class LocationSettingsRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder AddLocationRequest(LocationRequest r) => this;
            public LocationSettingsRequest Build() => new LocationSettingsRequest();
        }
    }
    public class SettingsClient : Java.Lang.Object
    {
        /// <summary>Whether the phone's location setting is on, as the host reports; off unless the host (or a test) turns it on.</summary>
        public static bool LocationEnabled { get; set; }
        public Task<LocationSettingsResponse> CheckLocationSettingsAsync(LocationSettingsRequest request)
        {
            var response = new LocationSettingsResponse();
            response.LocationSettingsStates.IsLocationUsable = LocationEnabled;
            return Task.FromResult(response);
        }
    }

    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Android.Locations.Location location);
    }

    /// <summary>Keeps the listeners of location updates; a location reaches them when the host raises one.</summary>
    public class FusedLocationProviderApi : Java.Lang.Object
    {
        readonly List<(ILocationListener l, Looper looper)> _listeners = new();
        public Android.Locations.Location LastLocation { get; set; }
        public Android.Locations.Location GetLastLocation(GoogleApiClient client) => LastLocation;
        public Statuses RequestLocationUpdates(GoogleApiClient client, LocationRequest request, ILocationListener listener, Looper looper) { lock (_listeners) _listeners.Add((listener, looper)); return new Statuses(); }
        public Statuses RemoveLocationUpdates(GoogleApiClient client, ILocationListener listener) { lock (_listeners) _listeners.RemoveAll(x => x.l == listener); return new Statuses(); }
        public void Raise(Android.Locations.Location location)
        {
            LastLocation = location;
            List<(ILocationListener l, Looper looper)> t; lock (_listeners) t = new(_listeners);
            foreach (var x in t) new Handler(x.looper ?? Looper.MainLooper).Post(() => x.l.OnLocationChanged(location));
        }
    }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();
        public static FusedLocationProviderApi FusedLocationApi { get; } = new FusedLocationProviderApi();
        public static SettingsClient GetSettingsClient(Context context) => new SettingsClient();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data, Notification notification = null) { Data = data; _notification = notification; }
        readonly Notification _notification;
        public IDictionary<string, string> Data { get; }
        public string From { get; set; }
        public Notification GetNotification() => _notification;
        public class Notification : Java.Lang.Object { public string Title { get; set; } public string Body { get; set; } }
    }
    public abstract class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>No token exists until the host (or a test) sets one.</summary>
        public string Token { get; set; }
    }
    public abstract class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp();
    }
}

namespace HockeyApp.Android
{
    public abstract class CrashManagerListener : Java.Lang.Object
    {
        public virtual string UserID => null;
        public virtual string Contact => null;
        public virtual string Description => null;
        public virtual bool ShouldAutoUploadCrashes() => false;
    }
    /// <summary>Keeps the registration; no report leaves this machine.</summary>
    public static class CrashManager
    {
        public static bool TerminateOnUnobservedTaskException { get; set; } = true;
        public static string AppId { get; private set; }
        public static CrashManagerListener Listener { get; private set; }
        public static void Register(Context context, string appId, CrashManagerListener listener) { AppId = appId; Listener = listener; }
        public static void Register(Context context, string appId) => Register(context, appId, null);
        public static void Register(Context context) => Register(context, null, null);
    }
}
