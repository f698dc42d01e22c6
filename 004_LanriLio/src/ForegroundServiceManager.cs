using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using LanriLio.Droid;

/// <summary>
/// Reference-counts ids that need the service kept in the foreground. The ongoing notification is
/// shown for the first id and removed with the last one.
/// </summary>
static class ForegroundServiceManager
{
    private static bool _isForegroundServiceRunningNotificationChannelInitialized = false;

    /// <summary>
    /// This set also serves as the lock for every entry point, so Acquire, Release and StopAll
    /// never interleave.
    /// </summary>
    private static HashSet<string> _foregroundServices = new HashSet<string>();
    const int FOREGROUND_SERVICE_RUNNING_NOTIFICATION_ID = 1;
    const string FOREGROUND_SERVICE_RUNNING_NOTIFICATION_CHANNEL_ID = "keepAlive";

    public static void StopAll()
    {
        lock (_foregroundServices)
        {
            // Iterates over a copy, because RemoveForegroundService edits the set.
            foreach (var id in _foregroundServices.ToList())
                RemoveForegroundService(id);
        }
    }

    public static void Acquire(string id)
    {
        lock (_foregroundServices)
        {
            // A duplicate id is a no-op. Ids are counted once each, so one Release undoes any
            // number of Acquires of the same id.
            if (_foregroundServices.Add(id))
            {
                // Only the transition from zero to one id starts the foreground state. Later ids
                // just join the set.
                if (_foregroundServices.Count > 1)
                    return;

                Service service = AppHost.RunningService;
                // Clearing the package lets the launch intent resolve like a normal launcher tap.
                Intent notificationIntent = service.PackageManager.GetLaunchIntentForPackage(service.PackageName).SetPackage(null);
                notificationIntent.SetFlags(ActivityFlags.NewTask);
                PendingIntent pendingIntent = PendingIntent.GetActivity(service, 0,
                        notificationIntent, 0);

                Notification notification =
                    new NotificationCompat.Builder(service, FOREGROUND_SERVICE_RUNNING_NOTIFICATION_CHANNEL_ID)
                        .SetSmallIcon(Resource.Drawable.ic_notification)
                        .SetColor(0x8080)
                        .SetContentTitle(ResourceStrings.Lookup(7156))
                        .SetContentText(ResourceStrings.Lookup(7139))
                        .SetOngoing(true)
                        .SetContentIntent(pendingIntent)
                        .Build();


                // On Android O and later, the channel must exist before the notification is
                // posted. It is created once per process, tracked by the flag.
                if (!_isForegroundServiceRunningNotificationChannelInitialized && Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    var notificationManager = (NotificationManager)AppHost.AppContext.GetSystemService(Context.NotificationService);
                    var channel = new NotificationChannel(FOREGROUND_SERVICE_RUNNING_NOTIFICATION_CHANNEL_ID,
                        ResourceStrings.Lookup(7156),
                        NotificationImportance.Min);
                    notificationManager.CreateNotificationChannel(channel);
                    _isForegroundServiceRunningNotificationChannelInitialized = true;
                }

                // This uses the service from AppHost, which must be running by now, or the call
                // fails.
                service.StartForeground(FOREGROUND_SERVICE_RUNNING_NOTIFICATION_ID, notification);
            }
        }
    }

    /// <summary>
    /// The caller must hold the lock. Unknown ids are ignored, and only removing the last id leaves
    /// the foreground.
    /// </summary>
    private static void RemoveForegroundService(string id)
    {
        if (!_foregroundServices.Remove(id))
            return;

        if (_foregroundServices.Count > 0)
            return;

        // Passing true also removes the ongoing notification.
        AppHost.RunningService.StopForeground(true);
    }

    public static void Release(string id)
    {
        lock (_foregroundServices)
        {
            RemoveForegroundService(id);
        }
    }
}
