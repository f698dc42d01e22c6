// Stand-in for the Android host's Android.App (Application, Service, notifications) and the host itself
// (Host): it creates services and runs their lifecycle (OnCreate, OnStartCommand/OnBind, OnUnbind, OnDestroy)
// in Android's order on the main looper, delivers broadcasts to registered and manifest receivers, and hands
// out one instance of each system service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Application _current;
        public Application() { _current ??= this; }
        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { _current = this; }
        /// <summary>The application context of the process (the host's Application, created on first use).</summary>
        public static Context Context => _current ??= new Application();
        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory(TrimMemory level) { }
        /// <summary>The host starts the application: it becomes the process context and OnCreate runs.</summary>
        public static void Start(Application app) { _current = app; app.OnCreate(); }
    }
    public enum TrimMemory { Complete = 80, Moderate = 60, Background = 40, UiHidden = 20, RunningCritical = 15, RunningLow = 10, RunningModerate = 5 }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(Application.Context) { }
        protected Service(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { BaseContext = Application.Context; }
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnRebind(Intent intent) { }
        public virtual void OnDestroy() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }
        public virtual void OnLowMemory() { }
        public override Context ApplicationContext => Application.Context;
        public Application Application => Application.Context as Application;
        public void StopSelf() => Host.StopService(this);
        /// <summary>
        /// startId is ignored and the service always stops. Android stops it only when startId is
        /// the latest start.
        /// </summary>
        public void StopSelf(int startId) => Host.StopService(this);
        /// <summary>
        /// This always stops the service and returns true. Android gives false and keeps the
        /// service running when startId is not the latest.
        /// </summary>
        public bool StopSelfResult(int startId) { Host.StopService(this); return true; }
        public int ForegroundId { get; private set; }
        /// <summary>
        /// Only the id is kept and the notification is not posted, unlike Android, which shows it.
        /// </summary>
        public void StartForeground(int id, Notification notification) { ForegroundId = id; }
        public void StopForeground(bool removeNotification) { ForegroundId = 0; }
    }

    public abstract class IntentService : Service
    {
        protected IntentService(string name) { }
        protected IntentService() { }
        protected abstract void OnHandleIntent(Intent intent);
        /// <summary>
        /// OnHandleIntent runs at once on the main looper and the service stays running. Android's
        /// IntentService runs it on a worker thread and stops itself when its queue empties.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { OnHandleIntent(intent); return StartCommandResult.NotSticky; }
        public override IBinder OnBind(Intent intent) => null;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public string Process { get; set; }
        public string Permission { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public string Label { get; set; }
        public bool IsolatedProcess { get; set; }
        public bool DirectBootAware { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public ApplicationAttribute() { }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AllowBackup { get; set; }
        public bool Debuggable { get; set; }
        public bool LargeHeap { get; set; }
        public string Name { get; set; }
        public bool UsesCleartextTraffic { get; set; }
        public string NetworkSecurityConfig { get; set; }
        public bool HardwareAccelerated { get; set; }
        public string RoundIcon { get; set; }
        public bool SupportsRtl { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute { public UsesPermissionAttribute(string name) { Name = name; } public string Name { get; set; } }
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute { public MetaDataAttribute(string name) { Name = name; } public string Name { get; } public string Value { get; set; } public string Resource { get; set; } }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5, Unspecified = -1000 }
    public enum NotificationVisibility { Private = 0, Public = 1, Secret = -1 }
    public enum NotificationPriority { Default = 0, High = 1, Low = -1, Max = 2, Min = -2 }
    [Flags] public enum NotificationDefaults { All = -1, Sound = 1, Vibrate = 2, Lights = 4 }
    [Flags] public enum PendingIntentFlags { CancelCurrent = 0x10000000, NoCreate = 0x20000000, OneShot = 0x40000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public class Notification : Java.Lang.Object, IParcelable
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public int Color { get; set; }
        public bool Ongoing { get; set; }
        public bool AutoCancel { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public Bundle Extras { get; } = new Bundle();
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public void SetShowBadge(bool show) { }
        public void EnableVibration(bool v) { }
        public void EnableLights(bool v) { }
        public void SetSound(Android.Net.Uri sound, Java.Lang.Object attrs) { }
    }

    /// <summary>Keeps the channels and the notifications posted, by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new();
        public Dictionary<int, Notification> Posted { get; } = new();
        public void CreateNotificationChannel(NotificationChannel channel) { lock (Channels) Channels[channel.Id] = channel; }
        public void Notify(int id, Notification notification) { lock (Posted) Posted[id] = notification; }
        /// <summary>
        /// The tag is dropped, so posts that differ only in tag replace each other. Android keys a
        /// notification by tag and id together.
        /// </summary>
        public void Notify(string tag, int id, Notification notification) => Notify(id, notification);
        public void Cancel(int id) { lock (Posted) Posted.Remove(id); }
        public void CancelAll() { lock (Posted) Posted.Clear(); }
        /// <summary>
        /// This is always true here. On Android the user can turn notifications off.
        /// </summary>
        public bool AreNotificationsEnabled() => true;
    }

    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        PendingIntent(Context c, Intent i, string kind) { Context = c; Intent = i; Kind = kind; }
        internal Context Context { get; }
        public Intent Intent { get; }
        internal string Kind { get; }
        /// <summary>
        /// Each call builds a new PendingIntent and ignores requestCode and flags, so NoCreate
        /// never gives null. Android returns the existing one for an equal intent and request code.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, "activity");
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, "service");
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, "broadcast");
        public void Send()
        {
            if (Kind == "activity") Context.StartActivity(Intent);
            else if (Kind == "service") Context.StartService(Intent);
            else Context.SendBroadcast(Intent);
        }
    }

    public class AlarmManager : Java.Lang.Object
    {
        /// <summary>
        /// The alarm is dropped and never fires, unlike Android, which sends the PendingIntent at
        /// the trigger time.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) { }
        public void Cancel(PendingIntent operation) { }
    }
    public enum AlarmType { Rtc = 1, RtcWakeup = 0, ElapsedRealtime = 3, ElapsedRealtimeWakeup = 2 }

    /// <summary>The Android host: component lifecycles, broadcasts and system services of this process.</summary>
    public static class Host
    {
        static readonly object Gate = new();
        static readonly Dictionary<Type, Service> Running = new();
        static readonly Dictionary<Type, HashSet<Service>> Started = new();
        static readonly List<(IServiceConnection conn, Type type, Intent intent, bool auto)> Bindings = new();
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter, Handler handler)> Receivers = new();
        static readonly Dictionary<string, Java.Lang.Object> Services = new();
        static readonly Dictionary<string, Func<Java.Lang.Object>> ServiceFactories = new();
        static int _startId;

        /// <summary>What killing the app's own process does (Process.KillProcess); null ends the program. A host that lives
        /// on (a test) sets EndApp.</summary>
        public static Action Killed { get; set; }

        /// <summary>Ends the app as its process's death does while the program lives on: activities and dialogs end,
        /// services are destroyed, receivers, bindings, system services, preferences read and sockets are dropped, and the
        /// main looper drops what is queued (a new one serves the next start). Preferences and files stay on disk.</summary>
        public static void EndApp()
        {
            var main = Looper.MainLooper;
            if (!main.IsCurrentThread)
            {
                using var done = new System.Threading.ManualResetEventSlim();
                new Handler(main).Post(() => { try { EndApp(); } finally { done.Set(); } });
                if (!done.Wait(TimeSpan.FromSeconds(30))) Looper.EndMain();
                return;
            }
            ActivityHost.EndAll();
            lock (Dialog.Showing) Dialog.Showing.Clear();
            List<Service> services;
            lock (Gate) { services = Running.Values.ToList(); Running.Clear(); Started.Clear(); Bindings.Clear(); Connected.Clear(); }
            foreach (var s in services) { try { s.OnDestroy(); } catch (Exception e) { Console.Error.WriteLine(e); } }
            lock (Receivers) Receivers.Clear();
            lock (Services) Services.Clear();
            lock (SharedPreferences.Stores) SharedPreferences.Stores.Clear();
            lock (Android.Widget.Toast.Shown) Android.Widget.Toast.Shown.Clear();
            lock (Android.Support.Design.Widget.Snackbar.Shown) Android.Support.Design.Widget.Snackbar.Shown.Clear();
            Android.Support.V4.Content.LocalBroadcastManager.GetInstance(null).Clear();
            Square.OkHttp3.WebSocket.EndAll();
            Looper.EndMain();
        }

        /// <summary>The app's data folder (preferences, files, cache), as the host sets it; null keeps them in memory and temp.</summary>
        public static string DataDir { get; set; }

        /// <summary>Lets the host (or a test) supply a system service by name.</summary>
        public static void SetSystemService(string name, Java.Lang.Object service) { lock (Services) Services[name] = service; }
        internal static void AddSystemService(string name, Func<Java.Lang.Object> factory) { lock (Services) ServiceFactories[name] = factory; }

        internal static Java.Lang.Object SystemService(string name)
        {
            lock (Services)
            {
                if (name == null) return null;
                if (Services.TryGetValue(name, out var s)) return s;
                s = name switch
                {
                    Context.NotificationService => new NotificationManager(),
                    Context.AlarmService => new AlarmManager(),
                    Context.PowerService => new PowerManager(),
                    Context.BluetoothService => new Android.Bluetooth.BluetoothManager(),
                    Context.ConnectivityService => new Android.Net.ConnectivityManager(),
                    Context.WifiService => new Android.Net.Wifi.WifiManager(),
                    Context.NsdService => new Android.Net.Nsd.NsdManager(),
                    Context.SensorService => new Android.Hardware.SensorManager(),
                    Context.LocationService => new Android.Locations.LocationManager(),
                    Context.WindowService => new Android.Views.WindowManager(),
                    _ => ServiceFactories.TryGetValue(name, out var f) ? f() : null,
                };
                if (s == null) s = KnownService(name);
                if (s != null) Services[name] = s;
                return s;
            }
        }
        static Func<string, Java.Lang.Object> _known;
        internal static Func<string, Java.Lang.Object> KnownServices { set => _known = value; }
        static Java.Lang.Object KnownService(string name) => _known?.Invoke(name);

        /// <summary>Finds a component class by the name an intent or manifest gives it.</summary>
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = a.GetType(name, false, true);
                if (t != null) return t;
            }
            return null;
        }

        static Type ComponentType(Intent intent) => intent?.Component?.Type ?? FindType(intent?.Component?.ClassName);

        static void OnMain(Action a) => new Handler(Looper.MainLooper).Post(a);

        static Service Ensure(Type type)
        {
            if (Running.TryGetValue(type, out var svc)) return svc;
            svc = (Service)Activator.CreateInstance(type, true);
            Running[type] = svc;
            svc.OnCreate();
            return svc;
        }

        internal static ComponentName StartService(Context from, Intent intent)
        {
            var type = ComponentType(intent);
            if (type == null) return null;
            OnMain(() =>
            {
                Service svc;
                lock (Gate) { svc = Ensure(type); if (!Started.ContainsKey(type)) Started[type] = new HashSet<Service>(); Started[type].Add(svc); }
                svc.OnStartCommand(intent, StartCommandFlags.None, System.Threading.Interlocked.Increment(ref _startId));
                DeliverBindings(type);
            });
            return intent.Component;
        }

        internal static bool BindService(Context from, Intent intent, IServiceConnection conn, Bind flags)
        {
            var type = ComponentType(intent);
            if (type == null) return false;
            lock (Gate) Bindings.Add((conn, type, intent, flags.HasFlag(Bind.AutoCreate)));
            OnMain(() =>
            {
                lock (Gate) { if (flags.HasFlag(Bind.AutoCreate)) Ensure(type); }
                DeliverBindings(type);
            });
            return true;
        }

        static readonly HashSet<IServiceConnection> Connected = new();
        static void DeliverBindings(Type type)
        {
            List<(IServiceConnection conn, Intent intent, Service svc)> todo = new();
            lock (Gate)
            {
                if (!Running.TryGetValue(type, out var svc)) return;
                foreach (var b in Bindings.Where(b => b.type == type && !Connected.Contains(b.conn)))
                {
                    Connected.Add(b.conn);
                    todo.Add((b.conn, b.intent, svc));
                }
            }
            foreach (var t in todo)
            {
                var binder = t.svc.OnBind(t.intent);
                t.conn.OnServiceConnected(t.intent.Component, binder);
            }
        }

        internal static void UnbindService(IServiceConnection conn)
        {
            OnMain(() =>
            {
                Service stop = null; Intent intent = null;
                lock (Gate)
                {
                    var b = Bindings.FirstOrDefault(x => x.conn == conn);
                    if (b.conn == null) return;
                    Bindings.Remove(b); Connected.Remove(conn); intent = b.intent;
                    if (Running.TryGetValue(b.type, out var svc) && !Bindings.Any(x => x.type == b.type))
                    {
                        svc.OnUnbind(intent);
                        if (!Started.ContainsKey(b.type)) { Running.Remove(b.type); stop = svc; }
                    }
                }
                stop?.OnDestroy();
            });
        }

        internal static bool StopService(Intent intent) { var t = ComponentType(intent); return t != null && Stop(t); }
        internal static void StopService(Service svc) => Stop(svc.GetType());
        static bool Stop(Type type)
        {
            lock (Gate) { if (!Running.ContainsKey(type)) return false; }
            OnMain(() =>
            {
                Service svc = null; List<IServiceConnection> lost;
                lock (Gate)
                {
                    Started.Remove(type);
                    if (Bindings.Any(b => b.type == type && b.auto) || !Running.TryGetValue(type, out svc)) return;
                    Running.Remove(type);
                    lost = Bindings.Where(b => b.type == type).Select(b => b.conn).ToList();
                    foreach (var c in lost) Connected.Remove(c);
                }
                svc.OnDestroy();
                foreach (var c in lost) c.OnServiceDisconnected(new ComponentName(svc, type));
            });
            return true;
        }

        /// <summary>The running instance of a service class, if any.</summary>
        public static T RunningService<T>() where T : Service { lock (Gate) return Running.TryGetValue(typeof(T), out var s) ? (T)s : null; }

        /// <summary>Sticky broadcasts by action; the host starts with a plugged-in, full battery.</summary>
        static readonly Dictionary<string, Intent> Sticky = new()
        {
            [Intent.ActionBatteryChanged] = new Intent(Intent.ActionBatteryChanged).PutExtra(BatteryManager.ExtraStatus, (int)BatteryStatus.Full).PutExtra(BatteryManager.ExtraLevel, 100).PutExtra(BatteryManager.ExtraScale, 100).PutExtra(BatteryManager.ExtraPlugged, 1),
        };

        /// <summary>Registers the receiver (if any) and returns the current sticky intent of the filter's actions, as Android does.</summary>
        internal static Intent RegisterReceiver(BroadcastReceiver r, IntentFilter f, Handler h)
        {
            Intent sticky;
            lock (Sticky) sticky = Sticky.Where(kv => f.HasAction(kv.Key)).Select(kv => kv.Value).LastOrDefault();
            if (r == null) return sticky;
            lock (Receivers) Receivers.Add((r, f, h));
            if (sticky != null) (h ?? new Handler(Looper.MainLooper)).Post(() => r.OnReceive(Application.Context, sticky));
            return sticky;
        }

        internal static void SendStickyBroadcast(Context from, Intent intent)
        {
            lock (Sticky) Sticky[intent.Action] = intent;
            SendBroadcast(from, intent);
        }
        internal static void UnregisterReceiver(BroadcastReceiver r) { lock (Receivers) Receivers.RemoveAll(x => x.receiver == r); }

        internal static void SendBroadcast(Context from, Intent intent)
        {
            List<(BroadcastReceiver r, Handler h)> targets;
            lock (Receivers) targets = Receivers.Where(x => x.filter.HasAction(intent.Action)).Select(x => (x.receiver, x.handler)).ToList();
            var explicitType = ComponentType(intent);
            foreach (var t in ManifestReceivers())
            {
                if (t == explicitType || t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                    targets.Add(((BroadcastReceiver)Activator.CreateInstance(t, true), null));
            }
            foreach (var x in targets) (x.h ?? new Handler(Looper.MainLooper)).Post(() => x.r.OnReceive(Application.Context, intent));
        }

        static IEnumerable<Type> ManifestReceivers()
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || a.GetReferencedAssemblies().All(n => n.Name != typeof(Host).Assembly.GetName().Name)) continue;
                Type[] types; try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    if (!t.IsAbstract && typeof(BroadcastReceiver).IsAssignableFrom(t) && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null) yield return t;
            }
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode, Bundle options) => ActivityHost.Start(from, intent, requestCode, options);
    }
}
