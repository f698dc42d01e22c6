/*
 * Lets managed code call onProgress(double) on a Java progress callback object, and lets Java
 * reach managed implementations of it. IProgressCallbackInvoker wraps a raw JNI handle. Its
 * constructor checks the handle against the interface class, then keeps a global reference to the
 * object's concrete class. OnProgress uses that class to find and cache the method ID. The
 * interface's Register attribute names the invoker as the wrapper type, and GetOnProgress_DHandler
 * as the source of the delegate that routes Java calls through n_OnProgress_D.
 */
using Android.Runtime;
using System;
using Java.Lang;
using Java.IO;
using Com.Talratix.Androidtranscoder.Format;

namespace Com.Talratix.Androidtranscoder.Engine
{
    public partial class MediaTranscoderEngine
    {
        [Register("com/talratix/androidtranscoder/engine/MediaTranscoderEngine$ProgressCallback", DoNotGenerateAcw = true)]
        internal class IProgressCallbackInvoker : global::Java.Lang.Object, IProgressCallback
        {
            /// <summary>
            /// Peer metadata keyed by the JNI name of the interface. java_class_ref reads the
            /// interface class from it, while class_ref below holds the wrapped object's own class.
            /// </summary>
            internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Java.Interop.JniPeerMembers("com/talratix/androidtranscoder/engine/MediaTranscoderEngine$ProgressCallback", typeof(IProgressCallbackInvoker));

            static IntPtr java_class_ref
            {
                get { return _members.JniPeerType.PeerReference.Handle; }
            }

            public override global::Java.Interop.JniPeerMembers JniPeerMembers
            {
                get { return _members; }
            }

            protected override IntPtr ThresholdClass
            {
                get { return class_ref; }
            }

            protected override global::System.Type ThresholdType
            {
                get { return _members.ManagedPeerType; }
            }

            /// <summary>
            /// Global reference to the wrapped object's concrete Java class. It is set in the
            /// constructor and released in Dispose, and it is zero after disposal.
            /// </summary>
            IntPtr class_ref;

            public static IProgressCallback GetObject(IntPtr handle, JniHandleOwnership transfer)
            {
                return global::Java.Lang.Object.GetObject<IProgressCallback>(handle, transfer)!;
            }

            /// <summary>
            /// Runs before the base constructor takes the handle. A handle whose object does not
            /// implement the interface fails here with an InvalidCastException naming both types,
            /// so no invoker is built for it.
            /// </summary>
            static IntPtr Validate(IntPtr handle)
            {
                if (!JNIEnv.IsInstanceOf(handle, java_class_ref))
                    throw new InvalidCastException(string.Format("Unable to convert instance of type '{0}' to type '{1}'.",
                            JNIEnv.GetClassNameFromInstance(handle), "com.talratix.androidtranscoder.engine.MediaTranscoderEngine.ProgressCallback"));
                return handle;
            }

            protected override void Dispose(bool disposing)
            {
                // The zero check and the reset make a second Dispose skip DeleteGlobalRef, so the
                // same reference is not freed twice.
                if (this.class_ref != IntPtr.Zero)
                    JNIEnv.DeleteGlobalRef(this.class_ref);
                this.class_ref = IntPtr.Zero;
                base.Dispose(disposing);
            }

            public IProgressCallbackInvoker(IntPtr handle, JniHandleOwnership transfer) : base(Validate(handle), transfer)
            {
                // The local class reference is promoted to a global one so it outlives the current
                // JNI frame, and the local reference is then freed at once.
                IntPtr local_ref = JNIEnv.GetObjectClass(((global::Java.Lang.Object)this).Handle);
                this.class_ref = JNIEnv.NewGlobalRef(local_ref);
                JNIEnv.DeleteLocalRef(local_ref);
            }

            static Delegate cb_onProgress_D;
#pragma warning disable 0169
            static Delegate GetOnProgress_DHandler()
            {
                if (cb_onProgress_D == null)
                    cb_onProgress_D = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, double>)n_OnProgress_D);
                return cb_onProgress_D;
            }

            /// <summary>
            /// Entry point when Java calls onProgress. The this handle is borrowed (DoNotTransfer),
            /// and the managed peer found for it receives the double unchanged.
            /// </summary>
            static void n_OnProgress_D(IntPtr jnienv, IntPtr native__this, double p0)
            {
                IProgressCallback __this = global::Java.Lang.Object.GetObject<IProgressCallback>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
                __this.OnProgress(p0);
            }
#pragma warning restore 0169

            IntPtr id_onProgress_D;
            public unsafe void OnProgress (double p0)
			{
				// Looked up on the object's class on the first call only, then reused for later
				// calls on this instance.
				if (id_onProgress_D == IntPtr.Zero)
					id_onProgress_D = JNIEnv.GetMethodID (class_ref, "onProgress", "(D)V");
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onProgress_D, __args);
			}

        }

        [Register("com/talratix/androidtranscoder/engine/MediaTranscoderEngine$ProgressCallback", "", "Com.Talratix.Androidtranscoder.Engine.MediaTranscoderEngine/IProgressCallbackInvoker")]
        public interface IProgressCallback : IJavaObject, IDisposable
        {
       		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/interface[@name='MediaTranscoderEngine.ProgressCallback']/method[@name='onProgress' and count(parameter)=1 and parameter[1][@type='double']]"
		[global::Android.Runtime.Register ("onProgress", "(D)V", "GetOnProgress_DHandler:Com.Talratix.Androidtranscoder.Engine.MediaTranscoderEngine/IProgressCallbackInvoker, AndroidTranscoder")] void OnProgress (double p0);
		}
    }
}
