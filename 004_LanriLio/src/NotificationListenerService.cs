/*
 * Notification listener in the ":bridgeService" process that turns listener connect, disconnect
 * and each posted notification into local broadcasts, attaching the StatusBarNotification as an
 * extra. LocalBroadcastManager delivers only to receivers registered in the same process, so
 * listeners must live in ":bridgeService". Removed notifications are not forwarded.
 */
using Android.Content;
using Android.App;
using Android.OS;
using Android.Service.Notification;
using Android.Support.V4.Content;

using LanriLio;
using LanriLio.Util;

/// <summary>
/// The permission limits binding to the system, which holds BIND_NOTIFICATION_LISTENER_SERVICE.
/// </summary>
[Service(Permission = "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE", Process = ":bridgeService")]
[IntentFilter(new[] { "android.service.notification.NotificationListenerService" })]
class NotificationListenerService : Android.Service.Notification.NotificationListenerService
{
    private readonly Logger _log = Logger.GetInstance("NotificationListenerService", "Android");

    public override void OnListenerConnected()
    {
        base.OnListenerConnected();

        _log.Debug("Listener connected");

        Android.Content.Intent intent = new Intent(Constants.Android.ACTION_NLS_CONNECTED);
        LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
    }

    public override void OnListenerDisconnected()
    {
        base.OnListenerDisconnected();

        // The disconnect broadcast is sent after the base call and before logging.
        Android.Content.Intent intent = new Intent(Constants.Android.ACTION_NLS_DISCONNECTED);
        LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);

        _log.Debug("Listener disconnected");
    }

    public override void OnNotificationPosted(StatusBarNotification sbn)
    {
        Android.Content.Intent intent = new Intent(Constants.Android.ACTION_NLS_NOTIFY).PutExtra(Constants.Android.EXTRA_NLS_NOTIFICATION, sbn);

        LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
    }
}
