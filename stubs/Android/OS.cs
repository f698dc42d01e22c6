// Stand-in for the Android host's Android.OS: Bundle keeps values; Looper/Handler/Messenger run queued messages
// on their own thread (the main looper is a thread of its own here); Build reports a fixed plain device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Runtime;
using Java.Lang;

namespace Android.OS
{
    public enum BuildVersionCodes { Base = 1, Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, NMr1 = 25, O = 26, OMr1 = 27, P = 28, Q = 29, R = 30, S = 31 }

    public static class Build
    {
        public static string Manufacturer => "StandIn";
        public static string Model => "Host";
        public static string Brand => "StandIn";
        public static string Device => "host";
        public static string Product => "host";
        public static string Serial => "0";
        public static string Id => "0";
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
            public static string Incremental => "0";
        }
        public static class VERSION_CODES { public const int O = 26; public const int M = 23; public const int N = 24; public const int Lollipop = 21; }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        /// <summary>Killing the app's own process does what the host says (Host.Killed); unset, it ends the program, as on Android.</summary>
        public static void KillProcess(int pid) { if (pid == MyPid()) (Android.App.Host.Killed ?? (() => System.Environment.Exit(0)))(); }
    }

    public interface IParcelable : IJavaObject { }
    public interface IBinder : IJavaObject
    {
        void LinkToDeath(IBinderDeathRecipient recipient, int flags);
        bool UnlinkToDeath(IBinderDeathRecipient recipient, int flags);
    }
    public interface IBinderDeathRecipient : IJavaObject { void BinderDied(); }

    public class Binder : Java.Lang.Object, IBinder
    {
        readonly List<IBinderDeathRecipient> _recipients = new();
        public void LinkToDeath(IBinderDeathRecipient recipient, int flags) { lock (_recipients) _recipients.Add(recipient); }
        public bool UnlinkToDeath(IBinderDeathRecipient recipient, int flags) { lock (_recipients) return _recipients.Remove(recipient); }
        /// <summary>Raised by the host (or a test) when the process behind this binder dies.</summary>
        public void Die() { IBinderDeathRecipient[] r; lock (_recipients) r = _recipients.ToArray(); foreach (var x in r) x.BinderDied(); }
    }

    public class RemoteException : Java.Lang.Exception { public RemoteException() { } public RemoteException(string m) : base(m) { } }
    public class DeadObjectException : RemoteException { }

    /// <summary>Key/value store; Get returns the value boxed as a Java object.</summary>
    public class BaseBundle : Java.Lang.Object
    {
        protected readonly Dictionary<string, object> Values = new();
        public ICollection<string> KeySet() => Values.Keys.ToList();
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public void Remove(string key) => Values.Remove(key);
        public bool IsEmpty => Values.Count == 0;
        public int Size() => Values.Count;
        public void Clear() => Values.Clear();
        protected T Read<T>(string key, T def = default) => Values.TryGetValue(key, out var v) && v is T t ? t : def;

        public Java.Lang.Object Get(string key)
        {
            if (!Values.TryGetValue(key, out var v) || v == null) return null;
            switch (v)
            {
                case Java.Lang.Object o: return o;
                case bool b: return new Java.Lang.Boolean(b);
                case sbyte sb: return new Java.Lang.Byte(sb);
                case char c: return new Character(c);
                case short s: return new Short(s);
                case int i: return new Integer(i);
                case long l: return new Long(l);
                case float f: return new Float(f);
                case double d: return new Java.Lang.Double(d);
                case string str: return new Java.Lang.String(str);
                case string[] sa: return new JavaArray(sa, Class.Of(typeof(string[]), "java.lang.String[]"));
                case ICharSequence[] ca: return new JavaArray(ca, Class.Of(typeof(ICharSequence[]), "java.lang.CharSequence[]"));
                case Array a: return new JavaArray(a, Class.Of(a.GetType()));
                default: return new Java.Lang.String(v.ToString());
            }
        }

        public void PutString(string key, string value) => Values[key] = value;
        /// <summary>
        /// Any stored value comes back through ToString here, whatever its type; on Android a value
        /// that is not a string gives null.
        /// </summary>
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v?.ToString() : null;
        public string GetString(string key, string def) => Values.TryGetValue(key, out var v) && v != null ? v.ToString() : def;
        public void PutInt(string key, int value) => Values[key] = value;
        public int GetInt(string key, int def = 0) => Read(key, def);
        public void PutLong(string key, long value) => Values[key] = value;
        public long GetLong(string key, long def = 0) => Read(key, def);
        public void PutDouble(string key, double value) => Values[key] = value;
        public double GetDouble(string key, double def = 0) => Read(key, def);
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public bool GetBoolean(string key, bool def = false) => Read(key, def);
        public void PutStringArray(string key, string[] value) => Values[key] = value;
        public string[] GetStringArray(string key) => Read<string[]>(key);
        public void PutIntArray(string key, int[] value) => Values[key] = value;
        public int[] GetIntArray(string key) => Read<int[]>(key);
        public void PutLongArray(string key, long[] value) => Values[key] = value;
        public long[] GetLongArray(string key) => Read<long[]>(key);
        public void PutDoubleArray(string key, double[] value) => Values[key] = value;
        public double[] GetDoubleArray(string key) => Read<double[]>(key);
        public void PutBooleanArray(string key, bool[] value) => Values[key] = value;
        public bool[] GetBooleanArray(string key) => Read<bool[]>(key);
    }

    public sealed class Bundle : BaseBundle, IParcelable, System.Collections.IEnumerable
    {
        /// <summary>For collection initializers: new Bundle { { key, value } }.</summary>
        public void Add(string key, string value) => PutString(key, value);
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => KeySet().GetEnumerator();
        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }
        public void PutAll(Bundle other) { foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }
        public void PutBundle(string key, Bundle value) => Values[key] = value;
        public Bundle GetBundle(string key) => Read<Bundle>(key);
        public void PutByte(string key, sbyte value) => Values[key] = value;
        public sbyte GetByte(string key) => Read<sbyte>(key);
        public void PutByteArray(string key, byte[] value) => Values[key] = value;
        public byte[] GetByteArray(string key) => Read<byte[]>(key);
        public void PutChar(string key, char value) => Values[key] = value;
        public char GetChar(string key) => Read<char>(key);
        public void PutCharArray(string key, char[] value) => Values[key] = value;
        public char[] GetCharArray(string key) => Read<char[]>(key);
        public void PutCharSequence(string key, ICharSequence value) => Values[key] = value;
        public string GetCharSequence(string key) => Values.TryGetValue(key, out var v) ? v?.ToString() : null;
        public void PutCharSequenceArray(string key, ICharSequence[] value) => Values[key] = value;
        public string[] GetCharSequenceArray(string key) => Read<ICharSequence[]>(key)?.Select(x => x?.ToString()).ToArray();
        public void PutFloat(string key, float value) => Values[key] = value;
        public float GetFloat(string key, float def = 0) => Read(key, def);
        public void PutFloatArray(string key, float[] value) => Values[key] = value;
        public float[] GetFloatArray(string key) => Read<float[]>(key);
        public void PutShort(string key, short value) => Values[key] = value;
        public short GetShort(string key) => Read<short>(key);
        public void PutShortArray(string key, short[] value) => Values[key] = value;
        public short[] GetShortArray(string key) => Read<short[]>(key);
        public void PutSize(string key, Android.Util.Size value) => Values[key] = value;
        public Android.Util.Size GetSize(string key) => Read<Android.Util.Size>(key);
        public void PutSizeF(string key, Android.Util.SizeF value) => Values[key] = value;
        public Android.Util.SizeF GetSizeF(string key) => Read<Android.Util.SizeF>(key);
        public void PutParcelable(string key, IParcelable value) => Values[key] = value;
        public Java.Lang.Object GetParcelable(string key) => Read<Java.Lang.Object>(key);
        public void PutStringArrayList(string key, IList<string> value) => Values[key] = value?.ToArray();
        public IList<string> GetStringArrayList(string key) => Read<string[]>(key)?.ToList();
        public void PutSerializable(string key, Java.IO.ISerializable value) => Values[key] = value;
    }

    /// <summary>A message queue served by one thread. The main thread has a SynchronizationContext that posts to
    /// its looper, as Android's main thread does, so awaits in UI code continue on it.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        readonly BlockingCollection<Action> _queue = new();
        internal readonly System.Threading.Thread Thread;
        static readonly ThreadLocal<Looper> Current = new();
        static Looper _mainLooper;
        readonly bool _main;
        bool _ended;
        int _pending;

        Looper(string name, bool main) { _main = main; Queue = new MessageQueue(this); Thread = new System.Threading.Thread(Loop) { IsBackground = true, Name = name }; }
        internal static Looper Start(string name, bool main = false) { var l = new Looper(name, main); l.Thread.Start(); return l; }
        void Loop()
        {
            Current.Value = this;
            if (_main) SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var a in _queue.GetConsumingEnumerable())
            {
                try { if (!_ended) a(); } catch (System.Exception e) { Console.Error.WriteLine(e); }
                finally { Interlocked.Decrement(ref _pending); }
            }
        }
        internal void Enqueue(Action a) { if (_queue.IsAddingCompleted) return; Interlocked.Increment(ref _pending); _queue.Add(a); }
        public MessageQueue Queue { get; }
        internal bool Idle => Volatile.Read(ref _pending) == 0;
        public static Looper MainLooper { get { lock (Current) return _mainLooper ??= Start("main", true); } }
        /// <summary>The app's process ends: its main looper drops what is queued, and the next start gets a new one.</summary>
        internal static void EndMain() { Looper old; lock (Current) { old = _mainLooper; _mainLooper = null; } if (old != null) { old._ended = true; old.Quit(); } }
        public static Looper MyLooper() => Current.Value;
        /// <summary>
        /// Empty here: on Android this gives the calling thread a looper, but here MyLooper stays
        /// null on any thread not started by Looper.Start.
        /// </summary>
        public static void Prepare() { }
        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == Thread;
        /// <summary>
        /// Quit and QuitSafely both only stop adding here, and everything already queued still
        /// runs. On Android Quit drops pending messages and only QuitSafely delivers those already
        /// due.
        /// </summary>
        public void Quit() => _queue.CompleteAdding();
        public void QuitSafely() => _queue.CompleteAdding();
    }

    /// <summary>A looper's queue: idle when no message is due or running (delayed ones count once due).</summary>
    public sealed class MessageQueue : Java.Lang.Object
    {
        readonly Looper _looper;
        internal MessageQueue(Looper looper) { _looper = looper; }
        public bool IsIdle => _looper.Idle;
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;
        public LooperSynchronizationContext(Looper looper) { _looper = looper; }
        public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (_looper.IsCurrentThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            _looper.Enqueue(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    public class HandlerThread : Java.Lang.Thread
    {
        readonly string _name;
        public HandlerThread(string name) { _name = name; }
        public void Start() { Looper = Looper.Start(_name); }
        public Looper Looper { get; private set; }
        public bool Quit() { Looper?.Quit(); return true; }
        public bool QuitSafely() => Quit();
        public void Join() => Looper?.Thread.Join();
    }

    public class BatteryManager : Java.Lang.Object
    {
        public const string ExtraStatus = "status";
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
        public const string ExtraPlugged = "plugged";
    }
    public enum BatteryStatus { Unknown = 1, Charging = 2, Discharging = 3, NotCharging = 4, Full = 5 }

    public class Message : Java.Lang.Object, IParcelable
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
        public Messenger ReplyTo { get; set; }
        public Bundle Data { get; set; } = new Bundle();
        public Handler Target { get; set; }
        public static Message Obtain() => new Message();
        public static Message Obtain(Handler h, int what) => new Message { Target = h, What = what };
        public static Message Obtain(Handler h, int what, Java.Lang.Object obj) => new Message { Target = h, What = what, Obj = obj };
        public static Message Obtain(Handler h, int what, int arg1, int arg2) => new Message { Target = h, What = what, Arg1 = arg1, Arg2 = arg2 };
        public void SendToTarget() => Target?.SendMessage(this);
    }

    /// <summary>Runs posted actions and messages on its looper's thread.</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> _callback;
        readonly object _gate = new();
        int _generation;
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper; }
        public Handler(Action<Message> handler) : this() { _callback = handler; }
        public Handler(Looper looper, Action<Message> handler) : this(looper) { _callback = handler; }
        public Looper Looper { get; }

        public virtual void HandleMessage(Message msg) => _callback?.Invoke(msg);
        public virtual void DispatchMessage(Message msg) => HandleMessage(msg);

        void Schedule(Action a, long delayMillis)
        {
            int gen; lock (_gate) gen = _generation;
            Action run = () => { lock (_gate) if (gen != _generation) return; a(); };
            if (delayMillis <= 0) Looper.Enqueue(run);
            else System.Threading.Tasks.Task.Delay((int)delayMillis).ContinueWith(_ => Looper.Enqueue(run));
        }
        public bool Post(Action action) { Schedule(action, 0); return true; }
        public bool Post(IRunnable r) { Schedule(r.Run, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Schedule(action, delayMillis); return true; }
        public bool PostDelayed(IRunnable r, long delayMillis) { Schedule(r.Run, delayMillis); return true; }
        public bool SendMessage(Message msg) => SendMessageDelayed(msg, 0);
        public bool SendMessageDelayed(Message msg, long delayMillis)
        {
            msg.Target = this;
            lock (_gate) _pendingWhat[msg.What] = _pendingWhat.TryGetValue(msg.What, out var n) ? n + 1 : 1;
            Schedule(() =>
            {
                lock (_gate) { if (!_pendingWhat.TryGetValue(msg.What, out var n) || n == 0) return; if (n == 1) _pendingWhat.Remove(msg.What); else _pendingWhat[msg.What] = n - 1; }
                DispatchMessage(msg);
            }, delayMillis);
            return true;
        }
        public bool SendEmptyMessage(int what) => SendMessage(new Message { What = what });
        public bool SendEmptyMessageDelayed(int what, long delayMillis) => SendMessageDelayed(new Message { What = what }, delayMillis);
        public Message ObtainMessage(int what) => Message.Obtain(this, what);
        public Message ObtainMessage(int what, Java.Lang.Object obj) => Message.Obtain(this, what, obj);
        /// <summary>
        /// The token is ignored here, and every post and message scheduled so far is dropped. On
        /// Android a non-null token removes only the callbacks and messages whose token is that
        /// object.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) { lock (_gate) _generation++; }
        /// <summary>
        /// Empty here, so an action already posted still runs; on Android this removes pending
        /// posts of that runnable.
        /// </summary>
        public void RemoveCallbacks(Action action) { }
        public void RemoveCallbacks(IRunnable r) { }
        readonly Dictionary<int, int> _pendingWhat = new();
        public void RemoveMessages(int what) { lock (_gate) _pendingWhat.Remove(what); }
        public bool HasMessages(int what) { lock (_gate) return _pendingWhat.TryGetValue(what, out var n) && n > 0; }
    }

    /// <summary>Hands messages to its handler; its Binder stands for the remote side.</summary>
    public sealed class Messenger : Java.Lang.Object, IParcelable
    {
        readonly Handler _target;
        public Messenger(Handler target) { _target = target; Binder = new MessengerBinder(this); }
        public Messenger(IBinder target) { _target = (target as MessengerBinder)?.Owner._target; Binder = target; }
        public IBinder Binder { get; }
        public void Send(Message message)
        {
            if (_target == null) throw new DeadObjectException();
            _target.SendMessage(message);
        }
        public override bool Equals(object obj) => obj is Messenger m && ReferenceEquals(m.Binder, Binder);
        public override int GetHashCode() => Binder.GetHashCode();
        sealed class MessengerBinder : Binder { public readonly Messenger Owner; public MessengerBinder(Messenger m) { Owner = m; } }
    }

    public class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Android.Content.Context context) => (PowerManager)context.GetSystemService(Android.Content.Context.PowerService);
        public bool IsInteractive { get; set; } = true;
        /// <summary>
        /// Always true here; on Android it depends on whether the package is exempt from battery
        /// optimizations.
        /// </summary>
        public bool IsIgnoringBatteryOptimizations(string packageName) => true;
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();
        public class WakeLock : Java.Lang.Object { public bool IsHeld { get; private set; } public void Acquire() => IsHeld = true; public void Release() => IsHeld = false; }
    }
    [Flags] public enum WakeLockFlags { Partial = 1 }

    public class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.GetTempPath());
        public static string DirectoryPictures => "Pictures";
        public static string DirectoryMovies => "Movies";
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), type));
    }

    public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }
    /// <summary>A parcel carries object references within this process.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<object> _items = new(); int _pos;
        public static Parcel Obtain() => new Parcel();
        public void SetDataPosition(int pos) => _pos = pos;
        internal void Write(object o) => _items.Add(o);
        internal object Read() => _items[_pos++];
        public void Recycle() { _items.Clear(); _pos = 0; }
    }
    public interface IParcelableCreator : IJavaObject { Java.Lang.Object CreateFromParcel(Parcel source); }

    /// <summary>Hands a result to OnReceiveResult on its handler's thread.</summary>
    public class ResultReceiver : Java.Lang.Object, IParcelable
    {
        public static IParcelableCreator Creator { get; } = new ReceiverCreator();
        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.Write(this);
        sealed class ReceiverCreator : Java.Lang.Object, IParcelableCreator { public Java.Lang.Object CreateFromParcel(Parcel source) => (Java.Lang.Object)source.Read(); }
        readonly Handler _handler;
        public ResultReceiver(Handler handler) { _handler = handler; }
        protected virtual void OnReceiveResult(int resultCode, Bundle resultData) { }
        public void Send(int resultCode, Bundle resultData)
        {
            if (_handler != null) _handler.Post(() => OnReceiveResult(resultCode, resultData)); else OnReceiveResult(resultCode, resultData);
        }
    }

    public enum Pattern { Literal = 0, Prefix = 1, SimpleGlob = 2 }
    public sealed class LocaleList : Java.Lang.Object
    {
        readonly Java.Util.Locale[] _l;
        public LocaleList(params Java.Util.Locale[] locales) { _l = locales; }
        public Java.Util.Locale Get(int i) => i < _l.Length ? _l[i] : null;
        public int Size() => _l.Length;
    }

    public abstract class AsyncTask : Java.Lang.Object { }
    /// <summary>
    /// Both clocks read the same tick count here; on Android ElapsedRealtime keeps counting during
    /// deep sleep and UptimeMillis does not.
    /// </summary>
    public class SystemClock { public static long ElapsedRealtime() => System.Environment.TickCount64; public static long UptimeMillis() => System.Environment.TickCount64; }
    public class ParcelUuid : Java.Lang.Object, IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public Java.Util.UUID Uuid { get; }
        public override string ToString() => Uuid.ToString();
    }
}

namespace Android.Util
{
    public sealed class Size : Java.Lang.Object { public Size(int w, int h) { Width = w; Height = h; } public int Width { get; } public int Height { get; } }
    public sealed class SizeF : Java.Lang.Object { public SizeF(float w, float h) { Width = w; Height = h; } public float Width { get; } public float Height { get; } }
    public interface IAttributeSet : IJavaObject
    {
        string GetAttributeValue(string ns, string name);
        int GetAttributeIntValue(string ns, string name, int defaultValue);
        bool GetAttributeBooleanValue(string ns, string name, bool defaultValue);
        int GetAttributeResourceValue(string ns, string name, int defaultValue);
    }

    public class AndroidException : Java.Lang.Exception { public AndroidException(string m) : base(m) { } }

    public static class Log
    {
        public static int Debug(string tag, string msg) { Console.Error.WriteLine($"D/{tag}: {msg}"); return 0; }
        public static int Info(string tag, string msg) { Console.Error.WriteLine($"I/{tag}: {msg}"); return 0; }
        public static int Warn(string tag, string msg) { Console.Error.WriteLine($"W/{tag}: {msg}"); return 0; }
        public static int Error(string tag, string msg) { Console.Error.WriteLine($"E/{tag}: {msg}"); return 0; }
        public static int Verbose(string tag, string msg) { Console.Error.WriteLine($"V/{tag}: {msg}"); return 0; }
    }
}
