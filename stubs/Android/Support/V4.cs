// Stand-in for the Android support library v4 (Android.Support.V4.App/Content): compat helpers hand on to the
// host's own calls.
using System;
using Android.App;
using Android.Content;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
        public static Android.Graphics.Color GetColor(Context context, int id) => context.Resources.GetColor(id);
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => context.GetColorStateList(id);
    }
}

namespace Android.Support.V4.Content
{
    /// <summary>Broadcasts within the process: registered receivers get them on the main looper.</summary>
    public class LocalBroadcastManager : Java.Lang.Object
    {
        static readonly LocalBroadcastManager Instance = new();
        readonly System.Collections.Generic.List<(BroadcastReceiver r, IntentFilter f)> _receivers = new();
        public static LocalBroadcastManager GetInstance(Context context) => Instance;
        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (_receivers) _receivers.Add((receiver, filter)); }
        public void UnregisterReceiver(BroadcastReceiver receiver) { lock (_receivers) _receivers.RemoveAll(x => x.r == receiver); }
        internal void Clear() { lock (_receivers) _receivers.Clear(); }
        public bool SendBroadcast(Intent intent)
        {
            System.Collections.Generic.List<BroadcastReceiver> t;
            lock (_receivers) t = _receivers.FindAll(x => x.f.HasAction(intent.Action)).ConvertAll(x => x.r);
            foreach (var r in t) new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => r.OnReceive(Application.Context, intent));
            return t.Count > 0;
        }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public const int PriorityDefault = 0, PriorityHigh = 1, PriorityLow = -1, PriorityMin = -2, PriorityMax = 2;
        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new();
            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }
            public Builder(Context context) { }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetColor(int argb) { _n.Color = argb; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            /// <summary>
            /// Priority is dropped in this stub; the support library keeps it on the notification.
            /// </summary>
            public Builder SetPriority(int priority) => this;
            public Notification Build() => _n;
        }
    }
}
