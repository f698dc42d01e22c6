using Android.App;
using Android.Content;
using LanriLio.Droid;

[Service]
[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
class TokenRefreshService : Firebase.Iid.FirebaseInstanceIdService
{
    // Forwards token refresh to the main service as message type 0. The service is expected to
    // re-read the token itself.
    public override void OnTokenRefresh()
    {
        var intent = new Intent(this, typeof(LanriLioService));
        intent.PutExtra("messageType", 0);
        StartService(intent);
    }
}
