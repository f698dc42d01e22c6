/*
 * Binds a Java QueuedMuxer that is built from an Android MediaMuxer and a listener, and that
 * accepts output formats and encoded sample data tagged with a SampleType of AUDIO or VIDEO.
 * Managed calls reach Java through _members, keyed by JNI name and signature, and the static n_
 * methods route Java calls back into managed overrides. The nested Listener interface has two
 * managed sides: IListenerInvoker wraps a Java object implementing it so managed code can call it,
 * while IListenerImplementor is a Java-visible object whose callback raises a managed
 * EventHandler. SampleType wraps the Java enum and asks Java for its constants and lookups on
 * every call.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine
{
    /// <summary>
    /// Maps this type to the existing Java class; DoNotGenerateAcw=true means no separate Java
    /// wrapper class is produced for it.
    /// </summary>
    [global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/QueuedMuxer", DoNotGenerateAcw=true)]
    public class QueuedMuxer : global::Java.Lang.Object {
        /// <summary>
        /// Links the interface to its Java nested interface and names IListenerInvoker as the type
        /// used when a Java object of this interface reaches managed code without an existing
        /// managed peer.
        /// </summary>
        [global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/QueuedMuxer$Listener", "", "Com.Talratix.Androidtranscoder.Engine.QueuedMuxer/IListenerInvoker")]
        public interface IListener : global::Android.Runtime.IJavaObject
        {

            /// <summary>
            /// The third string names the connector method together with its declaring type and
            /// assembly, so a managed implementation can be reached from Java through
            /// GetOnDetermineOutputFormatHandler.
            /// </summary>
            [global::Android.Runtime.Register ("onDetermineOutputFormat", "()V", "GetOnDetermineOutputFormatHandler:Com.Talratix.Androidtranscoder.Engine.QueuedMuxer/IListenerInvoker, AndroidTranscoder")]
            void OnDetermineOutputFormat ();
        }

        /// <summary>
        /// Wraps any Java object implementing Listener; its calls are resolved on the object's own
        /// Java class, not on the interface.
        /// </summary>
        [global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/QueuedMuxer$Listener", DoNotGenerateAcw=true)]
        internal class IListenerInvoker : global::Java.Lang.Object, IListener {
            /// <summary>
            /// Global reference to the wrapped object's concrete Java class, owned by this invoker
            /// and freed in Dispose.
            /// </summary>
            nint class_ref;

            /// <summary>
            /// Class handle of the Listener interface itself, used by Validate for the instance-of
            /// check.
            /// </summary>
            static nint java_class_ref {
                get {
                    return _members.JniPeerType.PeerReference.Handle;
                }
            }

            public override global::Java.Interop.JniPeerMembers JniPeerMembers {
                get {
                    return _members;
                }
            }

            /// <summary>
            /// Returns the per-instance class_ref, which is the wrapped object's concrete class
            /// rather than the interface class.
            /// </summary>
            protected override nint ThresholdClass {
                get {
                    return class_ref;
                }
            }

            protected override global::System.Type ThresholdType {
                get {
                    return _members.ManagedPeerType;
                }
            }

            /// <summary>
            /// Converts a handle to IListener, reusing an existing managed peer when the runtime
            /// has one; transfer states who owns the handle.
            /// </summary>
            public static global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.IListener GetObject (nint handle, global::Android.Runtime.JniHandleOwnership transfer)
            {
                return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.IListener> (handle, transfer);
            }
            /// <summary>
            /// Runs as the argument to the base constructor, so an object of the wrong Java type is
            /// rejected with an InvalidCastException naming its real class before the wrapper takes
            /// the handle.
            /// </summary>
            private static nint Validate (nint handle)
            {
                if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                    throw new global::System.InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.", JNIEnv.GetClassNameFromInstance (handle), "com.talratix.androidtranscoder.engine.QueuedMuxer.Listener"));
                return handle;
            }

            /// <summary>
            /// Deletes the global class reference before base cleanup; zeroing class_ref makes a
            /// second Dispose skip the delete instead of freeing the same reference twice.
            /// </summary>
            protected override void Dispose (bool disposing)
            {
                if (class_ref != IntPtr.Zero)
                    JNIEnv.DeleteGlobalRef (class_ref);
                class_ref = IntPtr.Zero;
                base.Dispose (disposing);
            }

            /// <summary>
            /// Validate is evaluated inside the base call, so the type check happens before any
            /// ownership transfer.
            /// </summary>
            public IListenerInvoker (nint handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
            {
                // GetObjectClass returns a local reference valid only in the current native frame,
                // so it is promoted to a global reference and the local one is released at once.
                IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
                class_ref = JNIEnv.NewGlobalRef (local_ref);
                JNIEnv.DeleteLocalRef (local_ref);
            }

            /// <summary>
            /// Filled on first request by GetOnDetermineOutputFormatHandler and shared by all
            /// invokers.
            /// </summary>
            static Delegate cb_onDetermineOutputFormat;
#pragma warning disable 0169
            /// <summary>
            /// Connector named in IListener's Register attribute; repeated calls return the same
            /// delegate.
            /// </summary>
            static Delegate GetOnDetermineOutputFormatHandler ()
            {
                if (cb_onDetermineOutputFormat == null)
                    cb_onDetermineOutputFormat = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnDetermineOutputFormat);
                return cb_onDetermineOutputFormat;
            }

            static void n_OnDetermineOutputFormat (IntPtr jnienv, IntPtr native__this)
            {
                // Resolves the borrowed handle as IListener, which may be any managed
                // implementation, and calls it.
                var __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
                __this.OnDetermineOutputFormat ();
            }
#pragma warning restore 0169

            /// <summary>
            /// Method ID cached per invoker, because it is looked up on this instance's own
            /// class_ref.
            /// </summary>
            IntPtr id_onDetermineOutputFormat;
            public unsafe void OnDetermineOutputFormat ()
            {
                // The lookup happens on the first call only; later calls reuse the stored ID.
                if (id_onDetermineOutputFormat == IntPtr.Zero)
                    id_onDetermineOutputFormat = JNIEnv.GetMethodID (class_ref, "onDetermineOutputFormat", "()V");
                // Calls the Java method on the wrapped object with no arguments.
                JNIEnv.CallVoidMethod  (((global::Java.Lang.Object) this).Handle, id_onDetermineOutputFormat);
            }

            /// <summary>
            /// Lookup table keyed on the Listener interface name; it supplies java_class_ref and
            /// ManagedPeerType.
            /// </summary>
            internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/talratix/androidtranscoder/engine/QueuedMuxer$Listener", typeof (IListenerInvoker));
        }

        /// <summary>
        /// Registered under a Java class name with a mono/ prefix; Java objects of that class route
        /// onDetermineOutputFormat to the managed method below.
        /// </summary>
        [global::Android.Runtime.Register ("mono/com/talratix/androidtranscoder/engine/QueuedMuxer_ListenerImplementor")]
        internal sealed class IListenerImplementor : global::Java.Lang.Object, IListener {

            /// <summary>
            /// Passed as the first argument of every Handler call; fixed at construction.
            /// </summary>
            object sender;
            /// <summary>
            /// Null until a handler is attached; several handlers combine into one multicast
            /// delegate.
            /// </summary>
            public System.EventHandler Handler;

            /// <summary>
            /// Allocates the Java implementor object through its no-argument constructor, and the
            /// wrapper takes over the resulting local reference.
            /// </summary>
            public IListenerImplementor(object sender) :
                base (
                    global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/talratix/androidtranscoder/engine/QueuedMuxer_ListenerImplementor", "()V"),
                    JniHandleOwnership.TransferLocalRef)
            {
                // Completes the Java construction on the new handle before sender is stored.
                global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
                this.sender = sender;
            }

            public void OnDetermineOutputFormat ()
            {
                // Handler is copied to a local so that a Handler cleared by another thread between
                // the check and the call cannot cause a NullReferenceException; with no handler
                // the callback does nothing.
                var __h = Handler;
                if (__h != null)
                    __h (sender, new System.EventArgs());
            }

            /// <summary>
            /// True when no handler is attached; value itself must not be null, since it is
            /// dereferenced.
            /// </summary>
            internal static bool __IsEmpty (IListenerImplementor value)
            {
                return value.Handler == null;
            }
        }

        /// <summary>
        /// Wraps the Java enum; the only constants exposed are Audio and Video.
        /// </summary>
        [global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/QueuedMuxer$SampleType", DoNotGenerateAcw=true)]
        public sealed class SampleType : global::Java.Lang.Enum {

			/// <summary>
			/// Each read fetches the AUDIO static field from Java and wraps it; the field key pairs
			/// the field name with its JNI type.
			/// </summary>
			[Register ("AUDIO")]
			public static global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType Audio {
				get {
					return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType> (_members.StaticFields.GetObjectValue ("AUDIO.Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;").Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Same as Audio, for the VIDEO field; nothing is cached between reads.
			/// </summary>
			[Register ("VIDEO")]
			public static global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType Video {
				get {
					return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType> (_members.StaticFields.GetObjectValue ("VIDEO.Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;").Handle, JniHandleOwnership.TransferLocalRef);
				}
			}

            /// <summary>
            /// JNI class handle of the enum as resolved by its _members table.
            /// </summary>
            internal static nint class_ref {
                get {
                    return _members.JniPeerType.PeerReference.Handle;
                }
            }

            public override global::Java.Interop.JniPeerMembers JniPeerMembers {
                get {
                    return _members;
                }
            }

            protected override nint ThresholdClass {
                get {
                    return _members.JniPeerType.PeerReference.Handle;
                }
            }

            protected override global::System.Type ThresholdType {
                get {
                    return _members.ManagedPeerType;
                }
            }

            /// <summary>
            /// Wraps an existing Java enum constant; internal, so code outside this assembly gets
            /// values only through Audio, Video, ValueOf or Values.
            /// </summary>
            internal SampleType (nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

            // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='QueuedMuxer.SampleType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
            [global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;", "")]
            public static unsafe global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType ValueOf (string name)
            {
                // The name is copied into a new Java string held as a local reference.
                IntPtr native_name = JNIEnv.NewString (name);
                // The try ensures the string reference is deleted whether valueOf returns or
                // throws.
                try {
                    JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                    __args [0] = new JniArgumentValue (native_name);
                    // Calls the static Java valueOf, which matches constant names exactly: "VIDEO"
                    // gives Video, while "video" matches nothing and Java throws.
                    var __rm = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;", __args);
                    return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
                } finally {
                    // Releases the local string so repeated calls do not build up local
                    // references.
                    JNIEnv.DeleteLocalRef (native_name);
                }
            }

            // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='QueuedMuxer.SampleType']/method[@name='values' and count(parameter)=0]"
            [global::Android.Runtime.Register ("values", "()[Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;", "")]
            public static unsafe global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType[] Values ()
            {
                // Calls Java values() and copies the returned Java array into a new managed
                // SampleType array; TransferLocalRef releases the Java array reference after
                // copying.
                return (global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod  ("values.()[Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType));
            }

            /// <summary>
            /// Lookup table for the enum class, created once when the type is initialized.
            /// </summary>
            internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/engine/QueuedMuxer$SampleType", typeof (SampleType));
        }

		internal static nint class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override nint ThresholdClass {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// Used by the runtime to wrap a Java QueuedMuxer that already exists; transfer says
		/// whether the wrapper owns javaReference.
		/// </summary>
		protected QueuedMuxer (nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='QueuedMuxer']/constructor[@name='QueuedMuxer' and count(parameter)=2]"
		[Register (".ctor", "(Landroid/media/MediaMuxer;Lcom/talratix/androidtranscoder/engine/QueuedMuxer$Listener;)V", "")]
		public unsafe QueuedMuxer (global::Android.Media.MediaMuxer muxer, global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.IListener listener) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Key for the Java two-argument constructor; it must match the managed parameter types
			// and order.
			const string __id = "(Landroid/media/MediaMuxer;Lcom/talratix/androidtranscoder/engine/QueuedMuxer$Listener;)V";

			// A non-zero handle means a Java object already exists for this peer, so no second one
			// is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// Two slots in signature order; a null muxer or listener is passed as Java null,
			// leaving its handling to the Java constructor.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue ((muxer == null) ? IntPtr.Zero : ((global::Java.Lang.Object) muxer).Handle);
			__args [1] = new JniArgumentValue ((listener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
			// The runtime type lets a managed subclass create its own Java counterpart instead of
			// the base Java class.
			var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
		}

		/// <summary>
		/// Lookup table for QueuedMuxer, shared by all instances and used by every call below.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/engine/QueuedMuxer", typeof (QueuedMuxer));
		
		/// <summary>
		/// Connector delegate cache for setOutputFormat; the field name spells out the parameter
		/// types, so overloads would not collide.
		/// </summary>
		static Delegate cb_setOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_;
#pragma warning disable 0169
		static Delegate GetSetOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_Handler ()
		{
			if (cb_setOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_ == null)
				cb_setOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_SetOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_);
			return cb_setOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_;
		}

		/// <summary>
		/// Java enters here when setOutputFormat is called on a managed peer.
		/// </summary>
		static void n_SetOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_ (IntPtr jnienv, IntPtr native__this, IntPtr native_sampleType, IntPtr native_format)
		{
			// All three handles belong to the Java caller and are wrapped with DoNotTransfer
			// before the virtual SetOutputFormat runs.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var sampleType = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType> (native_sampleType, JniHandleOwnership.DoNotTransfer);
			var format = global::Java.Lang.Object.GetObject<global::Android.Media.MediaFormat> (native_format, JniHandleOwnership.DoNotTransfer);
			__this.SetOutputFormat (sampleType, format);
		}
#pragma warning restore 0169
		
		/// <summary>
		/// Connector delegate cache for writeSampleData, created on first request.
		/// </summary>
		static Delegate cb_writeSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_;
#pragma warning disable 0169
		static Delegate GetWriteSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_Handler ()
		{
			if (cb_writeSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_ == null)
				cb_writeSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_WriteSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_);
			return cb_writeSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_;
		}

		/// <summary>
		/// Java enters here when writeSampleData is called on a managed peer.
		/// </summary>
		static void n_WriteSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_ (IntPtr jnienv, IntPtr native__this, IntPtr native_sampleType, IntPtr native_byteBuf, IntPtr native_bufferInfo)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			var sampleType = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType> (native_sampleType, JniHandleOwnership.DoNotTransfer);
			var byteBuf = global::Java.Lang.Object.GetObject<global::Java.Nio.ByteBuffer> (native_byteBuf, JniHandleOwnership.DoNotTransfer);
			// Each argument is wrapped without taking ownership; the ByteBuffer wrapper refers to
			// the same Java buffer, so no sample bytes are copied here.
			var bufferInfo = global::Java.Lang.Object.GetObject<global::Android.Media.MediaCodec.BufferInfo> (native_bufferInfo, JniHandleOwnership.DoNotTransfer);
			__this.WriteSampleData (sampleType, byteBuf, bufferInfo);
		}
#pragma warning restore 0169
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='QueuedMuxer']/method[@name='setOutputFormat' and count(parameter)=2 and parameter[1][@type='com.talratix.androidtranscoder.engine.QueuedMuxer.SampleType'] and parameter[2][@type='android.media.MediaFormat']]"
		[Register ("setOutputFormat", "(Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;Landroid/media/MediaFormat;)V", "GetSetOutputFormat_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Landroid_media_MediaFormat_Handler")]
		public virtual unsafe void SetOutputFormat (global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType sampleType, global::Android.Media.MediaFormat format)
		{
			// Key pairs the Java method name with its exact signature: sample type first, then
			// format.
			const string __id = "setOutputFormat.(Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;Landroid/media/MediaFormat;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			// Null arguments become Java null, so null handling is left to the Java method.
			__args [0] = new JniArgumentValue ((sampleType == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sampleType).Handle);
			__args [1] = new JniArgumentValue ((format == null) ? IntPtr.Zero : ((global::Java.Lang.Object) format).Handle);
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}
		
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='QueuedMuxer']/method[@name='writeSampleData' and count(parameter)=3 and parameter[1][@type='com.talratix.androidtranscoder.engine.QueuedMuxer.SampleType'] and parameter[2][@type='java.nio.ByteBuffer'] and parameter[3][@type='android.media.MediaCodec.BufferInfo']]"
		[Register ("writeSampleData", "(Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;Ljava/nio/ByteBuffer;Landroid/media/MediaCodec$BufferInfo;)V", "GetWriteSampleData_Lcom_talratix_androidtranscoder_engine_QueuedMuxer_SampleType_Ljava_nio_ByteBuffer_Landroid_media_MediaCodec_BufferInfo_Handler")]
		public virtual unsafe void WriteSampleData (global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType sampleType, global::Java.Nio.ByteBuffer byteBuf, global::Android.Media.MediaCodec.BufferInfo bufferInfo)
		{
			// Key for writeSampleData with its three parameters in order: sample type, buffer,
			// buffer info.
			const string __id = "writeSampleData.(Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;Ljava/nio/ByteBuffer;Landroid/media/MediaCodec$BufferInfo;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [3];
			__args [0] = new JniArgumentValue ((sampleType == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sampleType).Handle);
			// Only the buffer's handle is passed, so Java reads the sample data straight from that
			// buffer object.
			__args [1] = new JniArgumentValue ((byteBuf == null) ? IntPtr.Zero : ((global::Java.Lang.Object) byteBuf).Handle);
			__args [2] = new JniArgumentValue ((bufferInfo == null) ? IntPtr.Zero : ((global::Java.Lang.Object) bufferInfo).Handle);
			// Dispatches to Java writeSampleData; any exception the Java method raises comes back
			// through this call.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
		}
	}
}
