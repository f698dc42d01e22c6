// Stand-in for smaller Android host areas: Android.Provider settings, Android.Service.Notification, display
// metrics and points, and the resource id update hook of Android.Runtime.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
        public const string ActionNotificationListenerSettings = "android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionIgnoreBatteryOptimizationSettings = "android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS";
        /// <summary>
        /// System and Secure read and write one shared in-memory table and ignore the resolver,
        /// unlike Android, where they are separate system tables; Secure.AndroidId gives null here
        /// unless it was put through System.PutString.
        /// </summary>
        static readonly Dictionary<string, string> Values = new();
        public static class System
        {
            public static string GetString(ContentResolver resolver, string name) { lock (Values) return Values.TryGetValue(name, out var v) ? v : null; }
            public static bool PutString(ContentResolver resolver, string name, string value) { lock (Values) Values[name] = value; return true; }
        }
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name) => System.GetString(resolver, name);
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object, IParcelable
    {
        public StatusBarNotification(string packageName, int id, Android.App.Notification notification) { PackageName = packageName; Id = id; Notification = notification; }
        public string PackageName { get; }
        public int Id { get; }
        public Android.App.Notification Notification { get; }
        public long PostTime { get; set; }
    }
    public abstract class NotificationListenerService : Android.App.Service
    {
        public virtual void OnListenerConnected() { }
        public virtual void OnListenerDisconnected() { }
        public virtual void OnNotificationPosted(StatusBarNotification sbn) { }
        public virtual void OnNotificationRemoved(StatusBarNotification sbn) { }
        /// <summary>
        /// Returns no binder, unlike Android, whose listener service returns its own binder to the
        /// system.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int DensityDpi { get; set; } = 420;
        public float Xdpi { get; set; } = 420;
        public float Ydpi { get; set; } = 420;
    }
}

namespace Android.Graphics
{
    public class Point : Java.Lang.Object { public Point() { } public Point(int x, int y) { X = x; Y = y; } public int X { get; set; } public int Y { get; set; } }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        static bool _updated;

        /// <summary>As on Android, once: the application's Resource.UpdateIdValues gives the libraries' Resource
        /// fields the application's values (each library's Resource calls this from its static constructor).</summary>
        public static void UpdateIdValues()
        {
            if (_updated) return;
            foreach (var a in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                System.Type[] types;
                try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = System.Array.FindAll(e.Types, t => t != null); }
                foreach (var t in types)
                {
                    if (t.Name != "Resource" || t.IsNested) continue;
                    var update = t.GetMethod("UpdateIdValues", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, System.Type.EmptyTypes, null);
                    if (update == null) continue;
                    _updated = true;
                    update.Invoke(null, null);
                    return;
                }
            }
        }
    }
}

namespace Android.Telephony
{
    /// <summary>The host has no SIM: country codes are empty unless the host (or a test) sets them.</summary>
    public class TelephonyManager : Java.Lang.Object
    {
        public string SimCountryIso { get; set; } = "";
        public string NetworkCountryIso { get; set; } = "";
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public virtual void Start() { }
        public virtual void Cancel() { }
        public virtual void End() { }
    }
}

namespace Android.Text.Util
{
    [Flags] public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, MapAddresses = 8, All = 15 }
    public static class Linkify
    {
        /// <summary>
        /// Never adds links and always returns false, unlike Android, which returns true when it
        /// linked any match.
        /// </summary>
        public static bool AddLinks(Android.Widget.TextView text, MatchOptions mask) => false;
    }
}

namespace Android.Databinding
{
    public static class DataBindingUtil { }
}

namespace Android.Support.Design.Internal
{
    public class BottomNavigationMenuView : Android.Views.ViewGroup { public BottomNavigationMenuView(Context c) : base(c) { } }
}

namespace Android.Support.Transitions
{
    public static class TransitionManager
    {
        /// <summary>Nothing is animated: the change just applies.</summary>
        public static void BeginDelayedTransition(Android.Views.ViewGroup sceneRoot) { }
    }
}

namespace HockeyApp.Android.Metrics
{
    /// <summary>Keeps the registration; no usage data leaves this machine.</summary>
    public static class MetricsManager
    {
        public static string AppId { get; private set; }
        public static void Register(global::Android.App.Application application, string appId) => AppId = appId;
    }
}

namespace Xamarin.Essentials
{
    /// <summary>The Android part of Xamarin.Essentials' Platform that the netstandard package lacks.</summary>
    public static class Platform
    {
        public static global::Android.App.Activity CurrentActivity => global::Android.App.ActivityHost.Current;
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Android.Provider
{
    public static class OpenableColumns { public const string DisplayName = "_display_name"; public const string Size = "_size"; }
    public static class CallLog { public static class Calls { public const string Number = "number"; public const string Date = "date"; public const string Type = "type"; } }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject, IDisposable
    {
        bool MoveToFirst();
        bool MoveToNext();
        int Count { get; }
        int GetColumnIndex(string name);
        int GetColumnIndexOrThrow(string name);
        string GetString(int column);
        long GetLong(int column);
        int GetInt(int column);
        void Close();
    }
    /// <summary>A cursor over rows of named values.</summary>
    public sealed class RowCursor : Java.Lang.Object, ICursor
    {
        readonly List<Dictionary<string, object>> _rows; readonly List<string> _cols; int _pos = -1;
        public RowCursor(params Dictionary<string, object>[] rows) { _rows = rows.ToList(); _cols = rows.SelectMany(r => r.Keys).Distinct().ToList(); }
        public bool MoveToFirst() { _pos = 0; return _rows.Count > 0; }
        public bool MoveToNext() => ++_pos < _rows.Count;
        public int Count => _rows.Count;
        public int GetColumnIndex(string name) => _cols.IndexOf(name);
        object Cell(int c) => _rows[_pos].TryGetValue(_cols[c], out var v) ? v : null;
        public string GetString(int column) => Cell(column)?.ToString();
        public long GetLong(int column) => Convert.ToInt64(Cell(column) ?? 0L);
        public int GetInt(int column) => Convert.ToInt32(Cell(column) ?? 0);
        public void Close() { }
        public int GetColumnIndexOrThrow(string name) { var i = GetColumnIndex(name); return i >= 0 ? i : throw new Java.Lang.IllegalArgumentException("column '" + name + "' does not exist"); }
    }
}

namespace Android.OS
{
    public class ParcelFileDescriptor : Java.Lang.Object, IDisposable
    {
        internal ParcelFileDescriptor(string path) { Path = path; FileDescriptor = new Java.IO.FileDescriptor { Path = path }; }
        public string Path { get; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StatSize => new System.IO.FileInfo(Path).Length;
        /// <summary>
        /// Does nothing, unlike Android, where Close releases the descriptor.
        /// </summary>
        public void Close() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static class InterfaceConsts { public const string Data = "_data"; public const string Id = "_id"; public const string DisplayName = "_display_name"; }
            }
        }
    }
}

namespace Android.Media
{
    public enum Orientation { Undefined = 0, Normal = 1, Rotate90 = 6, Rotate180 = 3, Rotate270 = 8 }
    /// <summary>No EXIF data is read here: attributes are their defaults.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public ExifInterface(string path) { }
        public ExifInterface(System.IO.Stream stream) { }
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
        public string GetAttribute(string tag) => null;
    }
}

// Namespaces the app names in using lines only: each holds the one type of that library it stands for.
namespace Android.Text.Format
{
    /// <summary>
    /// Always true here, unlike Android, where the answer follows the user's time format setting.
    /// </summary>
    public static class DateFormat { public static bool Is24HourFormat(Context context) => true; }
}

namespace Android.Support.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ColorIntAttribute : Attribute { }
}

namespace Microsoft.HockeyApp
{
    public static class HockeyClient { }
}

namespace Circular.ProgressBar
{
    public class CircularProgressBar : MikhaelLopez.CircularProgressBarLib.CircularProgressBar
    {
        public CircularProgressBar(Context c) : base(c) { }
        public CircularProgressBar(Context c, Android.Util.IAttributeSet a) : base(c, a) { }
    }
}
