// Stand-in for the Android host's Android.Content (Context, Intent, IntentFilter, BroadcastReceiver,
// SharedPreferences, PackageManager). The context runs services and broadcasts in Android's order on the main
// looper; preferences and files live in the data folder the host sets (Host.DataDir), else in memory and temp.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Flags] public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, ClearTask = 0x8000, SingleTop = 0x20000000, NoHistory = 0x40000000, ReorderToFront = 0x20000, NoAnimation = 0x10000, GrantReadUriPermission = 1, MultipleTask = 0x8000000, ExcludeFromRecents = 0x800000, ResetTaskIfNeeded = 0x200000 }
    [Flags] public enum Bind { None = 0, AutoCreate = 1, DebugUnbind = 2, NotForeground = 4, AboveClient = 8, AllowOomManagement = 16, WaivePriority = 32, Important = 64 }
    public enum FileCreationMode { Private = 0, Append = 0x8000, WorldReadable = 1, WorldWriteable = 2, MultiProcess = 4 }

    public class ComponentName : Java.Lang.Object, IParcelable
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context context, Type type) : this(context?.PackageName, type.FullName) { Type = type; }
        public ComponentName(Context context, Java.Lang.Class cls) : this(context?.PackageName, cls.Name) { }
        public string PackageName { get; }
        public string ClassName { get; }
        internal Type Type { get; }
        public string FlattenToString() => PackageName + "/" + ClassName;
        public static ComponentName UnflattenFromString(string s)
        {
            var i = s?.IndexOf('/') ?? -1;
            if (i < 0) return null;
            var cls = s.Substring(i + 1);
            if (cls.StartsWith(".")) cls = s.Substring(0, i) + cls;
            return new ComponentName(s.Substring(0, i), cls);
        }
    }

    public interface IServiceConnection : IJavaObject
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    public interface IDialogInterface : IJavaObject { void Dismiss(); void Cancel(); }
    public interface IDialogInterfaceOnClickListener : IJavaObject { void OnClick(IDialogInterface dialog, int which); }
    public interface IDialogInterfaceOnDismissListener : IJavaObject { void OnDismiss(IDialogInterface dialog); }
    public interface IDialogInterfaceOnCancelListener : IJavaObject { void OnCancel(IDialogInterface dialog); }
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
    public class DialogClickEventArgs : EventArgs { public DialogClickEventArgs(int which) { Which = which; } public int Which { get; } }

    public interface ISharedPreferences : IJavaObject
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }
    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences, one store per name for the process; where the host sets a data folder each store is
    /// kept in its shared_prefs/NAME.xml (Android's map format), read on first use and written on commit.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        internal static readonly Dictionary<string, SharedPreferences> Stores = new();
        readonly Dictionary<string, object> _values = new();
        readonly string _file;
        internal SharedPreferences(string name)
        {
            if (Host.DataDir == null) return;
            _file = System.IO.Path.Combine(Host.DataDir, "shared_prefs", name + ".xml");
            if (!System.IO.File.Exists(_file)) return;
            foreach (var e in System.Xml.Linq.XDocument.Load(_file).Root.Elements())
            {
                string key = (string)e.Attribute("name"), v = (string)e.Attribute("value");
                var inv = System.Globalization.CultureInfo.InvariantCulture;
                _values[key] = e.Name.LocalName switch { "int" => int.Parse(v, inv), "long" => long.Parse(v, inv), "boolean" => bool.Parse(v), "float" => float.Parse(v, inv), _ => e.Value };
            }
        }
        void Save()
        {
            if (_file == null) return;
            var map = new System.Xml.Linq.XElement("map", _values.Select(kv => kv.Value switch
            {
                string str => new System.Xml.Linq.XElement("string", new System.Xml.Linq.XAttribute("name", kv.Key), str),
                var v => new System.Xml.Linq.XElement(v switch { bool => "boolean", int => "int", long => "long", _ => "float" },
                    new System.Xml.Linq.XAttribute("name", kv.Key), new System.Xml.Linq.XAttribute("value", System.FormattableString.Invariant($"{v}").ToLowerInvariant())),
            }));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_file));
            map.Save(_file + ".tmp");
            System.IO.File.Move(_file + ".tmp", _file, true);
        }
        /// <summary>
        /// A stored value of another type gives the default here; Android throws
        /// ClassCastException.
        /// </summary>
        T Read<T>(string key, T def) { lock (_values) return _values.TryGetValue(key, out var v) && v is T t ? t : def; }
        public string GetString(string key, string defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        public IDictionary<string, object> All { get { lock (_values) return new Dictionary<string, object>(_values); } }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _p; readonly Dictionary<string, object> _changes = new(); bool _clear;
            public Editor(SharedPreferences p) { _p = p; }
            ISharedPreferencesEditor Set(string k, object v) { _changes[k] = v; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Set(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Set(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Set(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Set(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Set(key, value);
            public ISharedPreferencesEditor Remove(string key) => Set(key, null);
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            public bool Commit()
            {
                lock (_p._values)
                {
                    if (_clear) _p._values.Clear();
                    foreach (var kv in _changes) { if (kv.Value == null) _p._values.Remove(kv.Key); else _p._values[kv.Key] = kv.Value; }
                    _p.Save();
                }
                return true;
            }
            /// <summary>
            /// Writes the file before returning, as Commit does; Android's Apply writes in the
            /// background.
            /// </summary>
            public void Apply() => Commit();
        }
    }

    public abstract class Context : Java.Lang.Object
    {
        protected Context() { }
        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NsdService = "servicediscovery";
        public const string SensorService = "sensor";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";
        public const string AlarmService = "alarm";
        public const string PowerService = "power";
        public const string TelephonyService = "phone";
        public const string ClipboardService = "clipboard";
        public const string VibratorService = "vibrator";
        public const string ActivityService = "activity";
        public const string AudioService = "audio";
        public const string DownloadService = "download";
        public const string KeyguardService = "keyguard";

        public abstract Java.Lang.Object GetSystemService(string name);
        public T GetSystemService<T>(string name) where T : class => GetSystemService(name) as T;
        public virtual string PackageName => "com.standin.host";
        public virtual Context ApplicationContext => Application.Context;
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
        public virtual Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo();
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Java.IO.File FilesDir => AppDir("files");
        public virtual Java.IO.File CacheDir => AppDir("cache");
        /// <summary>A folder of the app's data: under the host's data folder (made on first use), else the temp folder.</summary>
        static Java.IO.File AppDir(string name)
        {
            // This temp folder is not created; Android's FilesDir and CacheDir always exist.
            if (Host.DataDir == null) return new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Application.Context.PackageName, name));
            return new Java.IO.File(System.IO.Directory.CreateDirectory(System.IO.Path.Combine(Host.DataDir, name)).FullName);
        }
        public virtual Looper MainLooper => Looper.MainLooper;
        public virtual Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();
        public string GetString(int resId) => Resources.GetString(resId);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);
        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id);
        /// <summary>
        /// Every state gives the same colour; Android can load a selector with a colour per state.
        /// </summary>
        public Android.Content.Res.ColorStateList GetColorStateList(int id) => Android.Content.Res.ColorStateList.ValueOf(Resources.GetColor(id));
        public string GetString(int resId, params Java.Lang.Object[] args) => Resources.GetString(resId, args);
        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs) => new Android.Content.Res.TypedArray(set, attrs);
        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) => new Android.Content.Res.TypedArray(set, attrs);
        public Android.Content.Res.TypedArray ObtainStyledAttributes(int[] attrs) => new Android.Content.Res.TypedArray(null, attrs);
        public Android.Content.Res.TypedArray ObtainStyledAttributes(int resid, int[] attrs) => new Android.Content.Res.TypedArray(null, attrs);
        public virtual Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();
        /// <summary>
        /// Every permission reads as granted; Android reports the real grant.
        /// </summary>
        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (SharedPreferences.Stores)
            {
                if (!SharedPreferences.Stores.TryGetValue(name ?? "", out var p)) SharedPreferences.Stores[name ?? ""] = p = new SharedPreferences(name ?? "");
                return p;
            }
        }
        public virtual ComponentName StartService(Intent service) => Host.StartService(this, service);
        public virtual ComponentName StartForegroundService(Intent service) => Host.StartService(this, service);
        public virtual bool StopService(Intent service) => Host.StopService(service);
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => Host.BindService(this, service, conn, flags);
        public virtual void UnbindService(IServiceConnection conn) => Host.UnbindService(conn);
        public virtual void SendBroadcast(Intent intent) => Host.SendBroadcast(this, intent);
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Host.RegisterReceiver(receiver, filter, null);
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, string permission, Handler scheduler) => Host.RegisterReceiver(receiver, filter, scheduler);
        public virtual void SendStickyBroadcast(Intent intent) => Host.SendStickyBroadcast(this, intent);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Host.UnregisterReceiver(receiver);
        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1, null);
        public virtual void StartActivity(Intent intent, Bundle options) => Host.StartActivity(this, intent, -1, options);
        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public Context BaseContext { get; protected set; }
        protected virtual void AttachBaseContext(Context @base) { BaseContext = @base; }
        public override Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? new Android.Views.LayoutInflater(this) : Host.SystemService(name);
    }

    /// <summary>Content is read from files: a file URI (or path) names a file on this machine.</summary>
    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> _items = new();
        public ClipData(string label, string[] mimeTypes, Item item) { _items.Add(item); }
        public int ItemCount => _items.Count;
        public Item GetItemAt(int index) => _items[index];
        public void AddItem(Item item) => _items.Add(item);
        public class Item : Java.Lang.Object { public Item(Android.Net.Uri uri) { Uri = uri; } public Item(string text) { Text = text; } public Android.Net.Uri Uri { get; } public string Text { get; } }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException { public ActivityNotFoundException(string m) : base(m) { } }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Only file URIs and bare paths resolve, so content URIs give FileNotFoundException or
        /// null; Android resolves them through their provider.
        /// </summary>
        static string PathOf(Android.Net.Uri uri) => uri.Scheme == "file" || uri.Scheme == null ? uri.Path : null;
        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var p = PathOf(uri);
            if (p == null || !System.IO.File.Exists(p)) throw new Java.IO.FileNotFoundException(uri.ToString());
            return new ParcelFileDescriptor(p);
        }
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) { var p = PathOf(uri); return p != null && System.IO.File.Exists(p) ? System.IO.File.OpenRead(p) : throw new Java.IO.FileNotFoundException(uri.ToString()); }
        public string GetType(Android.Net.Uri uri) => null;
        /// <summary>A file's display name and size, as the openable columns give them.</summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var p = PathOf(uri);
            if (p == null || !System.IO.File.Exists(p)) return null;
            // Projection, selection and sort order are ignored. The row always holds these three
            // columns.
            return new Android.Database.RowCursor(new Dictionary<string, object> { [Android.Provider.OpenableColumns.DisplayName] = System.IO.Path.GetFileName(p), [Android.Provider.OpenableColumns.Size] = new System.IO.FileInfo(p).Length, ["_data"] = p });
        }
    }

    /// <summary>What an intent carries: action, target component, data, extras, flags.</summary>
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionBatteryLow = "android.intent.action.BATTERY_LOW";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionBatteryOkay = "android.intent.action.BATTERY_OKAY";
        public const string ActionShutdown = "android.intent.action.ACTION_SHUTDOWN";
        public const string ActionMyPackageReplaced = "android.intent.action.MY_PACKAGE_REPLACED";
        public const string ActionPackageReplaced = "android.intent.action.PACKAGE_REPLACED";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string ActionPowerConnected = "android.intent.action.ACTION_POWER_CONNECTED";
        public const string ActionPowerDisconnected = "android.intent.action.ACTION_POWER_DISCONNECTED";
        public const string ActionAirplaneModeChanged = "android.intent.action.AIRPLANE_MODE";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";

        readonly List<string> _categories = new();
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = new ComponentName(context, type); }
        /// <summary>
        /// ClipData is not copied, unlike Android's copy constructor.
        /// </summary>
        public Intent(Intent o) { Action = o.Action; Component = o.Component; Data = o.Data; Type = o.Type; Package = o.Package; Flags = o.Flags; Extras = o.Extras == null ? null : new Bundle(o.Extras); _categories.AddRange(o._categories); }

        public string Action { get; set; }
        public ComponentName Component { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public string Type { get; set; }
        public string Package { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras { get; private set; }
        public ICollection<string> Categories => _categories.Count == 0 ? null : _categories;
        public ClipData ClipData { get; set; }

        Bundle E => Extras ??= new Bundle();
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetPackage(string pkg) { Package = pkg; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetComponent(ComponentName c) { Component = c; return this; }
        public Intent SetClass(Context context, Type type) { Component = new ComponentName(context, type); return this; }
        public Intent AddCategory(string category) { _categories.Add(category); return this; }
        public bool HasExtra(string name) => Extras?.ContainsKey(name) == true;
        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { E.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, double value) { E.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, float value) { E.PutFloat(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { E.PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, byte[] value) { E.PutByteArray(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { E.PutBundle(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { E.PutParcelable(name, value); return this; }
        public Intent PutExtras(Bundle extras) { E.PutAll(extras); return this; }
        public Intent PutStringArrayListExtra(string name, IList<string> value) { E.PutStringArrayList(name, value); return this; }
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public int GetIntExtra(string name, int def) => Extras == null ? def : Extras.GetInt(name, def);
        public long GetLongExtra(string name, long def) => Extras == null ? def : Extras.GetLong(name, def);
        public bool GetBooleanExtra(string name, bool def) => Extras == null ? def : Extras.GetBoolean(name, def);
        public double GetDoubleExtra(string name, double def) => Extras == null ? def : Extras.GetDouble(name, def);
        public string[] GetStringArrayExtra(string name) => Extras?.GetStringArray(name);
        public byte[] GetByteArrayExtra(string name) => Extras?.GetByteArray(name);
        public Bundle GetBundleExtra(string name) => Extras?.GetBundle(name);
        public IList<string> GetStringArrayListExtra(string name) => Extras?.GetStringArrayList(name);
        public Java.Lang.Object GetParcelableExtra(string name) => Extras?.GetParcelable(name);
        /// <summary>
        /// Returns the target itself; Android wraps it in a chooser intent and ignores nothing of
        /// the title.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) => target;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> _actions = new();
        public IntentFilter() { }
        public IntentFilter(string action) { _actions.Add(action); }
        public void AddAction(string action) => _actions.Add(action);
        public void AddCategory(string category) => Categories.Add(category);
        public void AddDataScheme(string scheme) => DataSchemes.Add(scheme);
        public void AddDataAuthority(string host, string port) => DataAuthorities.Add((host, port));
        public void AddDataPath(string path, Android.OS.Pattern type) => DataPaths.Add((path, type));
        public void AddDataSchemeSpecificPart(string ssp, Android.OS.Pattern type) => DataSchemeSpecificParts.Add((ssp, type));
        public void AddDataType(string type) => DataTypes.Add(type);
        public readonly List<string> Categories = new(), DataSchemes = new(), DataTypes = new();
        public readonly List<(string host, string port)> DataAuthorities = new();
        public readonly List<(string path, Android.OS.Pattern type)> DataPaths = new(), DataSchemeSpecificParts = new();
        public int Priority { get; set; }
        public bool HasAction(string action) => _actions.Contains(action);
        public int CountActions() => _actions.Count;
        public string GetAction(int i) => _actions[i];
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
        /// <summary>
        /// Always false, and Finish does nothing; Android reports the sticky replay and holds the
        /// broadcast until Finish.
        /// </summary>
        public bool IsInitialStickyBroadcast => false;
        public PendingResult GoAsync() => new PendingResult();
        public sealed class PendingResult : Java.Lang.Object { public void Finish() { } }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public string DataMimeType { get; set; }
        public string[] DataSchemes { get; set; }
        public string Label { get; set; }
        public int Priority { get; set; }
        public bool AutoVerify { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
        public string Process { get; set; }
        public bool DirectBootAware { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    [Flags] public enum PackageInfoFlags { Activities = 1, MetaData = 128, Signatures = 64 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, Locked = 14, FullSensor = 10 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, KeyboardHidden = 32, Keyboard = 16, Locale = 4, ScreenLayout = 256, UiMode = 512, SmallestScreenSize = 2048, Density = 4096, LayoutDirection = 8192, FontScale = 0x40000000 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; } = "1.0";
        public int VersionCode { get; set; } = 1;
        public long LongVersionCode => VersionCode;
        public long FirstInstallTime { get; set; }
        public long LastUpdateTime { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; } = new ApplicationInfo();
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new();
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";
        public const string FeatureBluetooth = "android.hardware.bluetooth";
        public const string FeatureCamera = "android.hardware.camera";
        /// <summary>
        /// Any name gives a package; Android throws NameNotFoundException for one that is not
        /// installed.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { PackageName = packageName };
        public virtual PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { PackageName = packageName };
        /// <summary>The features the host reports: a phone with Bluetooth (classic and LE) unless a test changes them.</summary>
        public ICollection<string> SystemFeatures { get; } = new HashSet<string> { FeatureBluetooth, FeatureBluetoothLe };
        public virtual bool HasSystemFeature(string name) => SystemFeatures.Contains(name);
        /// <summary>
        /// Always empty, so no activity is ever found for an intent.
        /// </summary>
        public virtual IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
        public class NameNotFoundException : Android.Util.AndroidException { public NameNotFoundException(string m) : base(m) { } }
        /// <summary>
        /// Always gives an intent; Android gives null when the package has no launcher activity.
        /// </summary>
        public virtual Intent GetLaunchIntentForPackage(string packageName) => new Intent(Intent.ActionMain).SetPackage(packageName);
    }

    public class ResolveInfo : Java.Lang.Object { public ActivityInfo ActivityInfo { get; set; } = new ActivityInfo(); }
    public class ApplicationInfo : Java.Lang.Object
    {
        public bool Enabled { get; set; } = true;
        public string PackageName { get; set; }
        public string Name { get; set; }
        public string Label { get; set; } = "";
        public string LoadLabel(PackageManager pm) => Label;
    }
    public class ActivityInfo : Java.Lang.Object { public ApplicationInfo ApplicationInfo { get; set; } = new ApplicationInfo(); public string Name { get; set; } public string PackageName { get; set; } }
}
