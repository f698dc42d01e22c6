/*
 * Starts the bridge service in the foreground after boot or after this app's package is replaced,
 * and on device shutdown starts it with INTENT_HALT_BRIDGE so its host is terminated. Actions
 * matching no case do nothing.
 */
using Android.Content;
using Android.App;
using Android.Support.V4.Content;

namespace LanriLio.Droid
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted, "android.intent.action.MY_PACKAGE_REPLACED", "android.intent.action.ACTION_SHUTDOWN" })]
    public class LanriLioServiceBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            switch (intent.Action)
            {
                case Intent.ActionBootCompleted:
                case Constants.Android.ACTION_MY_PACKAGE_REPLACED:
                    ContextCompat.StartForegroundService(context, new Intent(context, typeof(LanriLioService)));
                    break;
                case Constants.Android.ACTION_SHUTDOWN:
                    var intent1 = new Intent(context, typeof(LanriLioService));
                    // OnStartCommand acts on this ID only once the service is initialized;
                    // otherwise the request just starts the service.
                    intent1.PutExtra(Constants.Android.BUNDLE_INTENT_ID, LanriLioService.INTENT_HALT_BRIDGE);
                    ContextCompat.StartForegroundService(context, intent1);
                    break;
            }
        }
    }
}
