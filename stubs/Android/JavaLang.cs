// Stand-in for the Android host's Java.Lang, Java.IO, Java.Nio, Java.Util and Java.Net types: plain managed
// objects (boxed values, lists, exceptions) with only the members the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    public interface ICharSequence : IJavaObject, IEnumerable<char> { int Length(); char CharAt(int index); }
    public interface IRunnable : IJavaObject { void Run(); }
    public interface IIterable : IJavaObject { }
    public interface IComparable : IJavaObject { int CompareTo(Java.Lang.Object o); }
    public interface ICloneable : IJavaObject { }
    public interface IAutoCloseable : IJavaObject { void Close(); }

    public class Object : IJavaObject, IDisposable
    {
        public Object() { SetHandle(JNIEnv.NewHandle(), JniHandleOwnership.TransferLocalRef); }
        public Object(IntPtr handle, JniHandleOwnership transfer) { if (handle != IntPtr.Zero) SetHandle(handle, transfer); }

        public IntPtr Handle { get; private set; }
        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();
        /// <summary>
        /// Names come from the .NET type, so an ArrayList reports "Java.Util.ArrayList" here, where
        /// Java reports "java.util.ArrayList"; only String and the primitive Type classes carry
        /// Java names.
        /// </summary>
        public virtual Class Class => Class.Of(GetType());

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { Handle = value; JNIEnv.Register(value, this); }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class => JNIEnv.Peer(handle) as T;
        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => JNIEnv.Peer(handle) as T;

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { JNIEnv.Unregister(Handle); Handle = IntPtr.Zero; }

        public static implicit operator Object(string s) => s == null ? null : new String(s);
        public static implicit operator Object(int v) => new Integer(v);
        public static implicit operator Object(long v) => new Long(v);
        public static implicit operator Object(bool v) => new Boolean(v);
        public static implicit operator Object(double v) => new Double(v);
        public static implicit operator Object(float v) => new Float(v);
        public static explicit operator string(Object o) => o?.ToString();
        public static explicit operator int(Object o) => ((Integer)o).IntValue();
        public static explicit operator long(Object o) => ((Long)o).LongValue();
        public static explicit operator bool(Object o) => ((Boolean)o).BooleanValue();
    }

    /// <summary>A Java class as the parts inspect it: name, array-ness and element class.</summary>
    public sealed class Class : Object
    {
        readonly Type _type; readonly string _name;
        Class(Type type, string name) { _type = type; _name = name; }
        static readonly Dictionary<Type, Class> Known = new();
        /// <summary>
        /// The first call for a type fixes its name for good, so a primitive Type class gets its
        /// Java name only if it is asked for before any plain call on the same .NET type.
        /// </summary>
        internal static Class Of(Type t, string name = null)
        {
            lock (Known)
            {
                if (!Known.TryGetValue(t, out var c)) Known[t] = c = new Class(t, name ?? (t.IsArray ? Of(t.GetElementType()).CanonicalName + "[]" : t.FullName));
                return c;
            }
        }
        public string Name => _name;
        public string SimpleName => _type.Name;
        public string CanonicalName => _name;
        public bool IsArray => _type.IsArray;
        public Class ComponentType => _type.IsArray ? Of(_type.GetElementType()) : null;
        public bool IsAssignableFrom(Class other) => other != null && _type.IsAssignableFrom(other._type);
        public static Class FromType(Type type) => Of(type);
        public override string ToString() => "class " + _name;
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _s;
        public String(string s) { _s = s ?? ""; }
        public int Length() => _s.Length;
        public char CharAt(int index) => _s[index];
        public IEnumerator<char> GetEnumerator() => _s.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _s.GetEnumerator();
        public override Class Class => Class.Of(typeof(String), "java.lang.String");
        public override string ToString() => _s;
        public override bool Equals(object obj) => obj is String o && o._s == _s;
        public override int GetHashCode() => _s.GetHashCode();
    }

    public abstract class Number : Object
    {
        public abstract double DoubleValue();
        /// <summary>
        /// These convert through double, so a Long above 2^53 reached through a Number reference
        /// loses its low bits; Java returns the exact value. Integer and Long hide them with exact
        /// versions only when called on the concrete type.
        /// </summary>
        public int IntValue() => (int)DoubleValue();
        public long LongValue() => (long)DoubleValue();
        public float FloatValue() => (float)DoubleValue();
    }

    public sealed class Boolean : Object
    {
        readonly bool _v; public Boolean(bool v) { _v = v; }
        public static Class Type => Class.Of(typeof(bool), "boolean");
        public bool BooleanValue() => _v; public override string ToString() => _v ? "true" : "false";
    }
    public sealed class Byte : Number { readonly sbyte _v; public Byte(sbyte v) { _v = v; } public static Class Type => Class.Of(typeof(sbyte), "byte"); public override double DoubleValue() => _v; public override string ToString() => _v.ToString(); }
    public sealed class Character : Object { readonly char _v; public Character(char v) { _v = v; } public static Class Type => Class.Of(typeof(char), "char"); public char CharValue() => _v; public override string ToString() => _v.ToString(); }
    public sealed class Short : Number { readonly short _v; public Short(short v) { _v = v; } public static Class Type => Class.Of(typeof(short), "short"); public override double DoubleValue() => _v; public override string ToString() => _v.ToString(); }
    public sealed class Integer : Number { readonly int _v; public Integer(int v) { _v = v; } public static Class Type => Class.Of(typeof(int), "int"); public override double DoubleValue() => _v; public new int IntValue() => _v; public override string ToString() => _v.ToString(); public static Integer ValueOf(int v) => new Integer(v); }
    public sealed class Long : Number { readonly long _v; public Long(long v) { _v = v; } public static Class Type => Class.Of(typeof(long), "long"); public override double DoubleValue() => _v; public new long LongValue() => _v; public override string ToString() => _v.ToString(); }
    public sealed class Float : Number { readonly float _v; public Float(float v) { _v = v; } public static Class Type => Class.Of(typeof(float), "float"); public override double DoubleValue() => _v; public override string ToString() => _v.ToString(System.Globalization.CultureInfo.InvariantCulture); }
    public sealed class Double : Number { readonly double _v; public Double(double v) { _v = v; } public static Class Type => Class.Of(typeof(double), "double"); public override double DoubleValue() => _v; public override string ToString() => _v.ToString(System.Globalization.CultureInfo.InvariantCulture); }

    /// <summary>A Java array boxed as an object (what Bundle.Get returns for array values).</summary>
    public sealed class JavaArray : Object
    {
        readonly Class _class;
        public JavaArray(Array items, Class cls) { Items = items; _class = cls; }
        public Array Items { get; }
        public override Class Class => _class;
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { SetHandle(JNIEnv.NewHandle(), JniHandleOwnership.TransferLocalRef); }
        public Throwable(string message) : base(message) { SetHandle(JNIEnv.NewHandle(), JniHandleOwnership.TransferLocalRef); }
        public Throwable(string message, Throwable cause) : base(message, cause) { SetHandle(JNIEnv.NewHandle(), JniHandleOwnership.TransferLocalRef); }
        public Throwable(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }
        public IntPtr Handle { get; private set; }
        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { Handle = value; JNIEnv.Register(value, this); }
        public string LocalizedMessage => Message;
        public Throwable Cause => InnerException as Throwable;
        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { JNIEnv.Unregister(Handle); }
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message);
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, Throwable cause) : base(message, cause) { }
        public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class SecurityException : RuntimeException { public SecurityException() { } public SecurityException(string message) : base(message) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException() { } public IllegalStateException(string message) : base(message) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException() { } public IllegalArgumentException(string message) : base(message) { } }
    public class InterruptedException : Exception { public InterruptedException() { } }

    public class ClassLoader : Object { }

    public static class Math
    {
        public static int Max(int a, int b) => System.Math.Max(a, b);
        public static long Max(long a, long b) => System.Math.Max(a, b);
        public static double Max(double a, double b) => System.Math.Max(a, b);
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static double Min(double a, double b) => System.Math.Min(a, b);
    }

    public abstract class Enum : Object
    {
        protected Enum(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action _action;
        public Runnable(Action action) { _action = action; }
        public void Run() => _action?.Invoke();
    }

    public class Thread : Object
    {
        public static void Sleep(long ms) => System.Threading.Thread.Sleep((int)ms);
        public class RunnableImplementor : Runnable { public RunnableImplementor(Action a) : base(a) { } }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static long NanoTime() => System.Diagnostics.Stopwatch.GetTimestamp() * (1_000_000_000L / System.Diagnostics.Stopwatch.Frequency);
    }
}

namespace Java.Lang.Annotation
{
    public interface IAnnotation : IJavaObject { }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object { internal string Path { get; set; } }
    public class IOException : Java.Lang.Exception { public IOException() { } public IOException(string message) : base(message) { } }
    public class FileNotFoundException : IOException { public FileNotFoundException(string message) : base(message) { } }
    public interface ICloseable : IJavaObject { void Close(); }
    public interface ISerializable : IJavaObject { }
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = Path = path; }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name)) { }
        public string Path { get; }
        public string AbsolutePath { get; }
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public override string ToString() => Path;
    }
}

namespace Java.Nio
{
    public class Buffer : Java.Lang.Object { }
    public class ByteBuffer : Buffer { }
    public class ShortBuffer : Buffer { }
}

namespace Java.Util
{
    public interface ICollection : Java.Lang.IIterable { }
    public interface IList : ICollection { }
    public interface IEnumeration : IJavaObject { bool HasMoreElements { get; } Java.Lang.Object NextElement(); }

    public class ArrayList : Java.Lang.Object, IList
    {
        readonly List<Java.Lang.Object> _items = new();
        public ArrayList() { }
        public ArrayList(System.Collections.ICollection items) { foreach (var o in items) _items.Add(o as Java.Lang.Object ?? new Java.Lang.String(o?.ToString())); }
        public int Size() => _items.Count;
        public Java.Lang.Object Get(int i) => _items[i];
        public bool Add(Java.Lang.Object o) { _items.Add(o); return true; }
    }

    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _g;
        UUID(Guid g) { _g = g; }
        public static UUID FromString(string s) => new UUID(Guid.Parse(s));
        public static UUID RandomUUID() => new UUID(Guid.NewGuid());
        public UUID(long mostSigBits, long leastSigBits) : this(FromBits(mostSigBits, leastSigBits)) { }
        static Guid FromBits(long m, long l) => Guid.Parse((((ulong)m).ToString("x16") + ((ulong)l).ToString("x16")).Insert(20, "-").Insert(16, "-").Insert(12, "-").Insert(8, "-"));
        string Hex => _g.ToString("N");
        public long MostSignificantBits => (long)Convert.ToUInt64(Hex.Substring(0, 16), 16);
        public long LeastSignificantBits => (long)Convert.ToUInt64(Hex.Substring(16), 16);
        public override string ToString() => _g.ToString();
        public override bool Equals(object obj) => obj is UUID u && u._g == _g;
        public override int GetHashCode() => _g.GetHashCode();
    }

    public class Locale : Java.Lang.Object
    {
        public static Locale Default => new Locale();
        public string Country => System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
        public string Language => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        public static string[] GetISOCountries() => System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures).Select(c => { try { return new System.Globalization.RegionInfo(c.Name).TwoLetterISORegionName; } catch (ArgumentException) { return null; } }).Where(r => r != null && r.Length == 2).Distinct().OrderBy(r => r).ToArray();
        public override string ToString() => System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_');
    }
}

namespace Java.Util.Concurrent
{
    public interface IFuture : IJavaObject { bool Cancel(bool mayInterruptIfRunning); bool IsDone { get; } bool IsCancelled { get; } }
    public enum TimeUnit { Nanoseconds, Microseconds, Milliseconds, Seconds, Minutes, Hours, Days }
}
