using System.Collections.Generic;
using Firebase.Messaging;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using LanriLio.Droid;
using Newtonsoft.Json.Linq;

[Service]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
class FirebaseMessageService : Firebase.Messaging.FirebaseMessagingService
{
    // Shows any notification part locally, then always forwards the data part to the main service
    // as message type 1.
    public override void OnMessageReceived(RemoteMessage message)
    {
        var notification = message.GetNotification();
        if (notification != null)
        {
            var channelId = ResourceStrings.Lookup(6964);
            var builder = new NotificationCompat.Builder(ApplicationContext, channelId)
                .SetSmallIcon(Resource.Drawable.ic_notification)
                .SetColor(0xCD4444)
                .SetContentTitle(notification.Title)
                .SetContentText(notification.Body);
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);

            // Creating a channel that already exists is harmless, so it is done on every message
            // rather than tracked.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(channelId, ResourceStrings.Lookup(6950), NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(channel);
            }

            // A fixed id of 0 means each new push notification replaces the previous one.
            notificationManager.Notify(0, builder.Build());
        }
        // The data map is copied into a Dictionary and flattened into a compact JSON string,
        // because intent extras carry strings, not maps.
        var data = JObject.FromObject(new Dictionary<string, string>(message.Data)).ToString(Newtonsoft.Json.Formatting.None);
        var intent = new Intent(this, typeof(LanriLioService));
        intent.PutExtra("messageType", 1);
        intent.PutExtra("message", data);
        StartService(intent);
    }
}
