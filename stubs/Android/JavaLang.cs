// Stand-in for the Android host's Java.Lang, Java.IO, Java.Nio and Java.Util types: plain managed objects.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        public Object() { SetHandle(JNIEnv.NewHandle(), JniHandleOwnership.TransferLocalRef); }
        public Object(IntPtr handle, JniHandleOwnership transfer) { if (handle != IntPtr.Zero) SetHandle(handle, transfer); }

        public IntPtr Handle { get; private set; }
        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { Handle = value; JNIEnv.Register(value, this); }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class => JNIEnv.Peer(handle) as T;
        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class => JNIEnv.Peer(handle) as T;

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { JNIEnv.Unregister(Handle); Handle = IntPtr.Zero; }
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { Handle = JNIEnv.NewHandle(); JNIEnv.Register(Handle, this); }
        public Throwable(string message) : base(message) { Handle = JNIEnv.NewHandle(); JNIEnv.Register(Handle, this); }
        public Throwable(IntPtr handle, JniHandleOwnership transfer) { SetHandle(handle, transfer); }
        public IntPtr Handle { get; private set; }
        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual Type ThresholdType => GetType();
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer) { Handle = value; JNIEnv.Register(value, this); }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { JNIEnv.Unregister(Handle); }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public abstract class Enum : Object
    {
        protected Enum(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object { }
}

namespace Java.Nio
{
    public class Buffer : Java.Lang.Object { }
    public class ByteBuffer : Buffer { }
    public class ShortBuffer : Buffer { }
}

namespace Java.Util.Concurrent
{
    public interface IFuture : IJavaObject { }
}
