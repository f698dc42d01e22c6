// Stand-in for the Android host's Java bridge (Android.Runtime, Java.Interop): no Java VM exists here.
// Handles are numbers handed out by this stand-in and mapped to their managed peers; JNI calls reach no Java
// code: method calls return default values (except the few the stand-in answers itself, Transcoder.cs), fields keep
// what is set.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, DoNotRegister = 16, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
        public int ApiSince { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { public bool AllMembers; public bool Conditional; }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public interface IJavaObject : IDisposable { IntPtr Handle { get; } }

    public struct JValue
    {
        public readonly IntPtr Ref; public readonly long Value;
        public JValue(IntPtr h) { Ref = h; Value = 0; }
        public JValue(long v) { Ref = IntPtr.Zero; Value = v; }
        public JValue(int v) : this((long)v) { }
        public JValue(bool v) : this(v ? 1L : 0L) { }
        public JValue(double v) : this(BitConverter.DoubleToInt64Bits(v)) { }
        public JValue(IJavaObject o) : this(o == null ? IntPtr.Zero : o.Handle) { }
    }

    /// <summary>Handle table of the stand-in; the JNIEnv calls run and reach no Java code.</summary>
    public static class JNIEnv
    {
        static long _next = 0x1000;
        static readonly ConcurrentDictionary<IntPtr, WeakReference<object>> Peers = new();
        static readonly ConcurrentDictionary<IntPtr, string> Strings = new();

        internal static IntPtr NewHandle() => (IntPtr)System.Threading.Interlocked.Increment(ref _next);
        internal static void Register(IntPtr h, object peer) { if (h != IntPtr.Zero) Peers[h] = new WeakReference<object>(peer); }
        internal static void Unregister(IntPtr h) => Peers.TryRemove(h, out _);
        internal static object Peer(IntPtr h) => h != IntPtr.Zero && Peers.TryGetValue(h, out var w) && w.TryGetTarget(out var o) ? o : null;

        public static IntPtr NewString(string s) { if (s == null) return IntPtr.Zero; var h = NewHandle(); Strings[h] = s; return h; }
        public static string GetString(IntPtr h, JniHandleOwnership transfer) => h != IntPtr.Zero && Strings.TryGetValue(h, out var s) ? s : null;
        public static void DeleteLocalRef(IntPtr h) => Strings.TryRemove(h, out _);
        public static void DeleteGlobalRef(IntPtr h) { }
        /// <summary>
        /// Gives the same handle back, and DeleteGlobalRef does nothing, while JNI makes and frees
        /// a separate reference.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr h) => h;
        public static IntPtr GetObjectClass(IntPtr h) => IntPtr.Zero;
        /// <summary>Java calls a managed peer's method by the Java name it is registered under (its interface's [Register]).</summary>
        internal static void CallJavaMethod(object peer, string javaName, params object[] args) =>
            peer.GetType().GetInterfaces().SelectMany(i => i.GetMethods()).First(m => m.GetCustomAttribute<RegisterAttribute>()?.Name == javaName).Invoke(peer, args);
        /// <summary>
        /// Every handle counts as an instance of any class here, while JNI checks the object's real
        /// class.
        /// </summary>
        public static bool IsInstanceOf(IntPtr h, IntPtr cls) => true;
        public static string GetClassNameFromInstance(IntPtr h) => Peer(h)?.GetType().FullName;
        public static IntPtr GetMethodID(IntPtr cls, string name, string sig) => IntPtr.Zero;
        public static unsafe void CallVoidMethod(IntPtr h, IntPtr id, JValue* args) { }
        public static void CallVoidMethod(IntPtr h, IntPtr id) { }
        public static bool CallBooleanMethod(IntPtr h, IntPtr id) => false;
        public static long CallLongMethod(IntPtr h, IntPtr id) => 0;
        public static IntPtr CallObjectMethod(IntPtr h, IntPtr id) => IntPtr.Zero;
        public static IntPtr ToLocalJniHandle(IJavaObject o) => o == null ? IntPtr.Zero : o.Handle;
        public static Array GetArray(IntPtr h, JniHandleOwnership transfer, Type elementType) => Peer(h) as Array ?? Array.CreateInstance(elementType, 0);
        public static IntPtr StartCreateInstance(string jniClass, string sig) => NewHandle();
        public static void FinishCreateInstance(IntPtr h, string sig) { }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Gives the delegate back unwrapped, while Xamarin.Android wraps it to catch managed
        /// exceptions before they reach Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate d) => d;
    }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }

    public static class Extensions
    {
        /// <summary>
        /// A plain C# cast that throws InvalidCastException when the object's type lacks T.
        /// Xamarin.Android's JavaCast checks the Java type and can make a new peer.
        /// </summary>
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)instance;
    }
}

namespace Java.Interop
{
    using Android.Runtime;

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr h) { Handle = h; }
        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        public readonly long Value;
        public JniArgumentValue(IntPtr h) { Value = (long)h; }
        public JniArgumentValue(long v) { Value = v; }
        public JniArgumentValue(int v) { Value = v; }
        public JniArgumentValue(bool v) { Value = v ? 1 : 0; }
        public JniArgumentValue(double v) { Value = BitConverter.DoubleToInt64Bits(v); }
        public JniArgumentValue(IJavaObject o) { Value = o == null ? 0 : (long)o.Handle; }
    }

    public sealed class JniType
    {
        internal JniType(string name) { Name = name; }
        public string Name { get; }
        public JniObjectReference PeerReference => default;
    }

    /// <summary>Member access of a bound Java class: calls return default values unless the stand-in answers them, fields
    /// keep what is set.</summary>
    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerType = new JniType(jniPeerTypeName); ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this); StaticMethods = new JniStaticMethods(this);
            InstanceFields = new JniInstanceFields(); StaticFields = new JniStaticFields();
        }
        public JniType JniPeerType { get; }
        public Type ManagedPeerType { get; }
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }
        public JniInstanceFields InstanceFields { get; }
        public JniStaticFields StaticFields { get; }

        /// <summary>A Java method the stand-in answers itself (there is no Java VM): the peer called (null for a static
        /// method) and the argument values give the returned peer.</summary>
        internal delegate Java.Lang.Object Answer(JniPeerMembers members, IJavaObject self, long[] args);
        static readonly Dictionary<string, Answer> Answers = Transcoder.Answers;
        unsafe JniObjectReference Call(string id, IJavaObject self, JniArgumentValue* args)
        {
            if (!Answers.TryGetValue(JniPeerType.Name + "." + id, out var answer)) return default;
            var sig = id.Substring(id.IndexOf('(') + 1, id.IndexOf(')') - id.IndexOf('(') - 1);
            var values = new List<long>();
            for (int i = 0; i < sig.Length; i++) { while (sig[i] == '[') i++; if (sig[i] == 'L') i = sig.IndexOf(';', i); values.Add(args[values.Count].Value); }
            return new JniObjectReference(answer(this, self, values.ToArray())?.Handle ?? IntPtr.Zero);
        }

        public sealed unsafe class JniInstanceMethods
        {
            readonly JniPeerMembers _members;
            internal JniInstanceMethods(JniPeerMembers members) { _members = members; }
            public JniObjectReference StartCreateInstance(string sig, Type type, JniArgumentValue* args) => new JniObjectReference(JNIEnv.NewHandle());
            public void FinishCreateInstance(string sig, IJavaObject self, JniArgumentValue* args) { }
            public void InvokeVirtualVoidMethod(string id, IJavaObject self, JniArgumentValue* args) { }
            public void InvokeNonvirtualVoidMethod(string id, IJavaObject self, JniArgumentValue* args) { }
            public bool InvokeVirtualBooleanMethod(string id, IJavaObject self, JniArgumentValue* args) => false;
            public int InvokeVirtualInt32Method(string id, IJavaObject self, JniArgumentValue* args) => 0;
            public long InvokeVirtualInt64Method(string id, IJavaObject self, JniArgumentValue* args) => 0;
            public double InvokeVirtualDoubleMethod(string id, IJavaObject self, JniArgumentValue* args) => 0;
            public JniObjectReference InvokeVirtualObjectMethod(string id, IJavaObject self, JniArgumentValue* args) => _members.Call(id, self, args);
        }

        public sealed unsafe class JniStaticMethods
        {
            readonly JniPeerMembers _members;
            internal JniStaticMethods(JniPeerMembers members) { _members = members; }
            public JniObjectReference InvokeObjectMethod(string id, JniArgumentValue* args) => _members.Call(id, null, args);
            public void InvokeVoidMethod(string id, JniArgumentValue* args) { }
        }

        public sealed class JniInstanceFields
        {
            readonly ConcurrentDictionary<(IntPtr, string), object> _values = new();
            public long GetInt64Value(string id, IJavaObject self) => _values.TryGetValue((self.Handle, id), out var v) ? (long)v : 0;
            public int GetInt32Value(string id, IJavaObject self) => _values.TryGetValue((self.Handle, id), out var v) ? (int)v : 0;
            public void SetValue(string id, IJavaObject self, long value) => _values[(self.Handle, id)] = value;
            public void SetValue(string id, IJavaObject self, int value) => _values[(self.Handle, id)] = value;
        }

        public sealed class JniStaticFields
        {
            public JniObjectReference GetObjectValue(string id) => default;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute { public ExportAttribute() { } public ExportAttribute(string name) { } }
}
