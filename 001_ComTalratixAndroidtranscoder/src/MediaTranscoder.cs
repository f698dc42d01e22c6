/*
 * Lets .NET code drive a Java video transcoder through JNI. Each public TranscodeVideo overload
 * turns its managed arguments into JNI argument values and calls the Java method that has the same
 * signature string, through the shared _members table. It then wraps the returned Java Future as
 * IFuture. Each overload also has a cached delegate and an n_ method, so Java can call back into a
 * managed override. The nested IListener has two helpers: an invoker that forwards calls on a Java
 * listener to Java, and an implementor that raises .NET EventHandler fields when Java invokes its
 * callbacks.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder {
	/// <summary>
	/// <para>MediaTranscoder helps transcoding input video/audio to specific video/audio format. </para>
	/// </summary>
	/// <java-name>
	/// com/talratix/androidtranscoder/MediaTranscoder
	/// </java-name>
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/MediaTranscoder", DoNotGenerateAcw=true)]
	public class MediaTranscoder : global::Java.Lang.Object {

		/// <summary>
		/// Returns the JNI class handle held by _members; `new` hides the base member of the same
		/// name.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands _members to the Java.Lang.Object base, so every call the base makes resolves
		/// against this Java class.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, tells the base object which Java class and managed type
		/// this binding stands for.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when the runtime wraps an existing Java reference; transfer says whether the
		/// wrapper takes over that reference or leaves it to the caller.
		/// </summary>
		protected MediaTranscoder (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <java-name>
		/// getInstance
		/// </java-name>
		public static unsafe global::Com.Talratix.Androidtranscoder.MediaTranscoder Instance {
			// Each read calls the static Java getInstance method anew, with no arguments (null
			// argument pointer); nothing is cached on the managed side.
			[global::Android.Runtime.Register ("getInstance", "()Lcom/talratix/androidtranscoder/MediaTranscoder;", "GetGetInstanceHandler")]
			get {
				const string __id = "getInstance.()Lcom/talratix/androidtranscoder/MediaTranscoder;";
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
				// TransferLocalRef gives the returned local reference to the wrapper, so it must
				// not be deleted here.
				return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.MediaTranscoder>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate for the five-argument callback; it stays null until the handler getter first
		/// runs, and is then reused.
		/// </summary>
		static Delegate? cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_;
#pragma warning disable 0169
		static Delegate GetTranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_Handler ()
		{
			if (cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ == null)
				cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_TranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_);
			return cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_;
		}

		/// <summary>
		/// Java-to-managed path. Every handle is wrapped with DoNotTransfer because Java still owns
		/// those local references. The managed virtual TranscodeVideo is called, so a subclass
		/// override runs.
		/// </summary>
		static IntPtr n_TranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_inFileDescriptor, IntPtr native_outPath, IntPtr native_outFormatStrategy, IntPtr native_mediaTrimTime, IntPtr native_listener)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.MediaTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var inFileDescriptor = global::Java.Lang.Object.GetObject<global::Java.IO.FileDescriptor> (native_inFileDescriptor, JniHandleOwnership.DoNotTransfer)!;
			string? outPath = Android.Runtime.JNIEnv.GetString (native_outPath, JniHandleOwnership.DoNotTransfer);
			var outFormatStrategy = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy> (native_outFormatStrategy, JniHandleOwnership.DoNotTransfer)!;
			var mediaTrimTime = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.MediaTrimTime> (native_mediaTrimTime, JniHandleOwnership.DoNotTransfer)!;
			var listener = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.MediaTranscoder.IListener> (native_listener, JniHandleOwnership.DoNotTransfer)!;
			// ToLocalJniHandle turns the managed IFuture into a fresh local reference that Java
			// receives as the return value.
			IntPtr __ret = JNIEnv.ToLocalJniHandle ( __this.TranscodeVideo (inFileDescriptor, outPath!, outFormatStrategy, mediaTrimTime, listener) );
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// <para>Starts trim and transcode specific input file to out file.</para>
		/// </summary>
		/// <java-name>
		/// transcodeVideo
		/// </java-name>
		[global::Android.Runtime.Register ("transcodeVideo", "(Ljava/io/FileDescriptor;Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;Lcom/talratix/androidtranscoder/MediaTranscoder$Listener;)Ljava/util/concurrent/Future;", "GetTranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_Handler")]
		public virtual unsafe global::Java.Util.Concurrent.IFuture TranscodeVideo (global::Java.IO.FileDescriptor? inFileDescriptor, string? outPath, global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy? outFormatStrategy, global::Com.Talratix.Androidtranscoder.Engine.MediaTrimTime? mediaTrimTime, global::Com.Talratix.Androidtranscoder.MediaTranscoder.IListener? listener)
		{
			// The string gets its own local reference, which the finally block always deletes,
			// even when the Java call throws.
			IntPtr native_outPath = JNIEnv.NewString (outPath);
			try {
				// Five slots on the stack, filled in the same order as the Java signature:
				// descriptor, path, strategy, trim time, listener.
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				// A null managed argument becomes IntPtr.Zero, which Java sees as null. The cast
				// to Java.Lang.Object reaches Handle on interface-typed parameters.
				__args [0] = new JniArgumentValue (inFileDescriptor == null ? IntPtr.Zero : ((global::Java.Lang.Object) inFileDescriptor).Handle);
				__args [1] = new JniArgumentValue (native_outPath);
				__args [2] = new JniArgumentValue (outFormatStrategy == null ? IntPtr.Zero : ((global::Java.Lang.Object) outFormatStrategy).Handle);
				__args [3] = new JniArgumentValue (mediaTrimTime == null ? IntPtr.Zero : mediaTrimTime.Handle);
				__args [4] = new JniArgumentValue (listener == null ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				// The key is the method name plus its JNI signature. It must match the Register
				// attribute exactly, or the method lookup fails at call time.
				const string __id = "transcodeVideo.(Ljava/io/FileDescriptor;Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;Lcom/talratix/androidtranscoder/MediaTranscoder$Listener;)Ljava/util/concurrent/Future;";
				// Virtual invocation, so a Java subclass override of transcodeVideo runs rather
				// than the base Java method.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// The wrapper adopts the returned local reference; the `!` assumes Java never
				// returns null here.
				return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.IFuture>(__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				JNIEnv.DeleteLocalRef (native_outPath);
			}
		}

		/// <summary>
		/// Cached delegate for the three-argument callback, built lazily like the five-argument
		/// one.
		/// </summary>
		static Delegate? cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_;
#pragma warning disable 0169
		/// <summary>
		/// Marked Obsolete to match the deprecated overload it serves.
		/// </summary>
		[Obsolete]
		static Delegate GetTranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_Handler ()
		{
			if (cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ == null)
				cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_TranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_);
			return cb_transcodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_;
		}

		/// <summary>
		/// Unwraps the three Java arguments without taking ownership and forwards them to the
		/// managed three-argument overload.
		/// </summary>
		[Obsolete]
		static IntPtr n_TranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_inFileDescriptor, IntPtr native_outPath, IntPtr native_listener)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.MediaTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var inFileDescriptor = global::Java.Lang.Object.GetObject<global::Java.IO.FileDescriptor> (native_inFileDescriptor, JniHandleOwnership.DoNotTransfer)!;
			string? outPath = Android.Runtime.JNIEnv.GetString (native_outPath, JniHandleOwnership.DoNotTransfer);
			var listener = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.MediaTranscoder.IListener> (native_listener, JniHandleOwnership.DoNotTransfer)!;
			IntPtr __ret = JNIEnv.ToLocalJniHandle ( __this.TranscodeVideo (inFileDescriptor, outPath!, listener) );
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Deprecated overload without a format strategy or trim time; it otherwise marshals
		/// exactly like the five-argument form.
		/// </summary>
		[Obsolete ("deprecated")]
		[global::Android.Runtime.Register ("transcodeVideo", "(Ljava/io/FileDescriptor;Ljava/lang/String;Lcom/talratix/androidtranscoder/MediaTranscoder$Listener;)Ljava/util/concurrent/Future;", "GetTranscodeVideo_Ljava_io_FileDescriptor_Ljava_lang_String_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_Handler")]
		public virtual unsafe global::Java.Util.Concurrent.IFuture TranscodeVideo (global::Java.IO.FileDescriptor? inFileDescriptor, string? outPath, global::Com.Talratix.Androidtranscoder.MediaTranscoder.IListener? listener)
		{
			IntPtr native_outPath = JNIEnv.NewString (outPath);
			try {
				// Three slots, ordered as in the Java signature: descriptor, path, listener.
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (inFileDescriptor == null ? IntPtr.Zero : ((global::Java.Lang.Object) inFileDescriptor).Handle);
				__args [1] = new JniArgumentValue (native_outPath);
				__args [2] = new JniArgumentValue (listener == null ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				const string __id = "transcodeVideo.(Ljava/io/FileDescriptor;Ljava/lang/String;Lcom/talratix/androidtranscoder/MediaTranscoder$Listener;)Ljava/util/concurrent/Future;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.IFuture>(__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				// Releases the path string's local reference whether or not the call succeeded.
				JNIEnv.DeleteLocalRef (native_outPath);
			}
		}

		/// <summary>
		/// Cached delegate for the path-based four-argument callback.
		/// </summary>
		static Delegate? cb_transcodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_;
#pragma warning disable 0169
		static Delegate GetTranscodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_Handler ()
		{
			if (cb_transcodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ == null)
				cb_transcodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_TranscodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_);
			return cb_transcodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_;
		}

		/// <summary>
		/// Converts both path handles to managed strings (DoNotTransfer, since Java keeps them)
		/// before calling the managed path-based overload.
		/// </summary>
		static IntPtr n_TranscodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_inPath, IntPtr native_outPath, IntPtr native_outFormatStrategy, IntPtr native_listener)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.MediaTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? inPath = Android.Runtime.JNIEnv.GetString (native_inPath, JniHandleOwnership.DoNotTransfer);
			string? outPath = Android.Runtime.JNIEnv.GetString (native_outPath, JniHandleOwnership.DoNotTransfer);
			var outFormatStrategy = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy> (native_outFormatStrategy, JniHandleOwnership.DoNotTransfer)!;
			var listener = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.MediaTranscoder.IListener> (native_listener, JniHandleOwnership.DoNotTransfer)!;
			IntPtr __ret = JNIEnv.ToLocalJniHandle ( __this.TranscodeVideo (inPath!, outPath!, outFormatStrategy, listener) );
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// <para>Starts transcode specific input file to out file.</para>
		/// </summary>
		/// <java-name>
		/// transcodeVideo
		/// </java-name>
		[global::Android.Runtime.Register ("transcodeVideo", "(Ljava/lang/String;Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;Lcom/talratix/androidtranscoder/MediaTranscoder$Listener;)Ljava/util/concurrent/Future;", "GetTranscodeVideo_Ljava_lang_String_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_MediaTranscoder_Listener_Handler")]
		public virtual unsafe global::Java.Util.Concurrent.IFuture TranscodeVideo (string? inPath, string? outPath, global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy? outFormatStrategy, global::Com.Talratix.Androidtranscoder.MediaTranscoder.IListener? listener)
		{
			// Both paths become separate local references; each is deleted in the finally block.
			IntPtr native_inPath = JNIEnv.NewString (inPath);
			IntPtr native_outPath = JNIEnv.NewString (outPath);
			try {
				// Four slots, ordered to match the Java signature: input path, output path,
				// strategy, listener.
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (native_inPath);
				__args [1] = new JniArgumentValue (native_outPath);
				__args [2] = new JniArgumentValue (outFormatStrategy == null ? IntPtr.Zero : ((global::Java.Lang.Object) outFormatStrategy).Handle);
				__args [3] = new JniArgumentValue (listener == null ? IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				const string __id = "transcodeVideo.(Ljava/lang/String;Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;Lcom/talratix/androidtranscoder/MediaTranscoder$Listener;)Ljava/util/concurrent/Future;";
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Java.Util.Concurrent.IFuture>(__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				// Both string references are released after the call, whether it returned or
				// threw.
				JNIEnv.DeleteLocalRef (native_inPath);
				JNIEnv.DeleteLocalRef (native_outPath);
			}
		}

#pragma warning disable 649
		/// <summary>
		/// The single member table used by every member of this class. It binds the Java class name
		/// to the managed type, and method IDs are looked up by the __id keys.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/MediaTranscoder", typeof (MediaTranscoder));
#pragma warning restore 649
		/// <summary>
		/// Wraps a Java object that implements the Listener interface, so managed code can call it
		/// as IListener and each call goes to Java.
		/// </summary>
		[global::Android.Runtime.Register ("com/talratix/androidtranscoder/MediaTranscoder$Listener", DoNotGenerateAcw=true)]
		internal class IListenerInvoker : global::Java.Lang.Object, IListener {
			/// <summary>
			/// Global reference to the wrapped object's concrete Java class, which is not the
			/// interface. Method IDs are looked up on it, and Dispose releases it.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// The Listener interface class itself; Validate uses it for the instance check.
			/// </summary>
			static IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Unlike the outer class, reports the object's own runtime class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Returns an IListener wrapper for the handle, honoring the given ownership transfer.
			/// </summary>
			public static new IListener? GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IListener> (handle, transfer);
			}

			/// <summary>
			/// Runs inside the base(...) argument, before the wrapper exists, so a handle that does
			/// not implement Listener throws InvalidCastException and is never wrapped.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.talratix.androidtranscoder.MediaTranscoder.Listener"));
				return handle;
			}

			/// <summary>
			/// The global reference is deleted at most once: it is zeroed afterward, so a repeated
			/// Dispose skips the delete. The base is then disposed.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			public IListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass returns a local reference; it is promoted to a global reference
				// so it outlives the current JNI frame, and the local one is deleted.
				var type = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (type);
				JNIEnv.DeleteLocalRef (type);
			}

			/// <summary>
			/// Lazily built delegate for onTranscodeCanceled, used when Java invokes a managed
			/// IListener implementation.
			/// </summary>
			static Delegate? cb_onTranscodeCanceled;
#pragma warning disable 0169
			static Delegate GetOnTranscodeCanceledHandler ()
			{
				if (cb_onTranscodeCanceled == null)
					cb_onTranscodeCanceled = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnTranscodeCanceled);
				return cb_onTranscodeCanceled!;
			}

			/// <summary>
			/// Wraps the Java this without taking ownership and calls the managed listener's
			/// OnTranscodeCanceled.
			/// </summary>
			static void n_OnTranscodeCanceled (IntPtr jnienv, IntPtr native__this)
			{
				var __this = global::Java.Lang.Object.GetObject<Com.Talratix.Androidtranscoder.MediaTranscoder.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.OnTranscodeCanceled ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Per-instance method ID. Zero means it has not been looked up yet; after the first
			/// call it is reused.
			/// </summary>
			IntPtr id_onTranscodeCanceled;
			public unsafe void OnTranscodeCanceled ()
			{
				if (id_onTranscodeCanceled == IntPtr.Zero)
					id_onTranscodeCanceled = JNIEnv.GetMethodID (class_ref, "onTranscodeCanceled", "()V");

				JNIEnv.CallVoidMethod (Handle, id_onTranscodeCanceled);
			}

			/// <summary>
			/// Lazily built delegate for onTranscodeCompleted, following the same pattern as the
			/// canceled callback.
			/// </summary>
			static Delegate? cb_onTranscodeCompleted;
#pragma warning disable 0169
			static Delegate GetOnTranscodeCompletedHandler ()
			{
				if (cb_onTranscodeCompleted == null)
					cb_onTranscodeCompleted = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_OnTranscodeCompleted);
				return cb_onTranscodeCompleted!;
			}

			static void n_OnTranscodeCompleted (IntPtr jnienv, IntPtr native__this)
			{
				var __this = global::Java.Lang.Object.GetObject<Com.Talratix.Androidtranscoder.MediaTranscoder.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.OnTranscodeCompleted ();
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached method ID for onTranscodeCompleted, filled on first use.
			/// </summary>
			IntPtr id_onTranscodeCompleted;
			public unsafe void OnTranscodeCompleted ()
			{
				if (id_onTranscodeCompleted == IntPtr.Zero)
					id_onTranscodeCompleted = JNIEnv.GetMethodID (class_ref, "onTranscodeCompleted", "()V");

				JNIEnv.CallVoidMethod (Handle, id_onTranscodeCompleted);
			}

			/// <summary>
			/// Lazily built delegate for onTranscodeFailed; it takes one extra handle for the
			/// exception.
			/// </summary>
			static Delegate? cb_onTranscodeFailed_Ljava_lang_Exception_;
#pragma warning disable 0169
			static Delegate GetOnTranscodeFailed_Ljava_lang_Exception_Handler ()
			{
				if (cb_onTranscodeFailed_Ljava_lang_Exception_ == null)
					cb_onTranscodeFailed_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnTranscodeFailed_Ljava_lang_Exception_);
				return cb_onTranscodeFailed_Ljava_lang_Exception_!;
			}

			static void n_OnTranscodeFailed_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
			{
				var __this = global::Java.Lang.Object.GetObject<Com.Talratix.Androidtranscoder.MediaTranscoder.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				// The Java exception is wrapped without taking ownership before being passed to
				// the managed listener.
				var p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (native_p0, JniHandleOwnership.DoNotTransfer)!;
				__this.OnTranscodeFailed (p0);
			}
#pragma warning restore 0169

			/// <summary>
			/// Cached method ID for onTranscodeFailed(Exception), looked up on first use.
			/// </summary>
			IntPtr id_onTranscodeFailed_Ljava_lang_Exception_;
			public unsafe void OnTranscodeFailed (global::Java.Lang.Exception? p0)
			{
				if (id_onTranscodeFailed_Ljava_lang_Exception_ == IntPtr.Zero)
					id_onTranscodeFailed_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "onTranscodeFailed", "(Ljava/lang/Exception;)V");
				// One JValue carries the exception argument to CallVoidMethod.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod (Handle, id_onTranscodeFailed_Ljava_lang_Exception_, __args);
			}

			/// <summary>
			/// Delegate for onTranscodeProgress; its Action passes a double rather than a handle.
			/// </summary>
			static Delegate? cb_onTranscodeProgress_D;
#pragma warning disable 0169
			static Delegate GetOnTranscodeProgress_DHandler ()
			{
				if (cb_onTranscodeProgress_D == null)
					cb_onTranscodeProgress_D = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, double>) n_OnTranscodeProgress_D);
				return cb_onTranscodeProgress_D!;
			}

			/// <summary>
			/// The progress value arrives as a plain double and is passed through unchanged.
			/// </summary>
			static void n_OnTranscodeProgress_D (IntPtr jnienv, IntPtr native__this, double p0)
			{
				var __this = global::Java.Lang.Object.GetObject<Com.Talratix.Androidtranscoder.MediaTranscoder.IListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				__this.OnTranscodeProgress (p0);
			}
#pragma warning restore 0169

			IntPtr id_onTranscodeProgress_D;
			public unsafe void OnTranscodeProgress (double p0)
			{
				if (id_onTranscodeProgress_D == IntPtr.Zero)
					id_onTranscodeProgress_D = JNIEnv.GetMethodID (class_ref, "onTranscodeProgress", "(D)V");
				// One JValue carries the double; signature (D)V means one double argument and a
				// void return.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod (Handle, id_onTranscodeProgress_D, __args);
			}

#pragma warning disable 649
			/// <summary>
			/// Member table for the Listener interface. It uses plain JniPeerMembers, where the
			/// outer class uses XAPeerMembers.
			/// </summary>
			internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/talratix/androidtranscoder/MediaTranscoder$Listener", typeof (MediaTranscoder.IListenerInvoker));
#pragma warning restore 649
		}

		/// <summary>
		/// Carries the exception from onTranscodeFailed to subscribers of OnTranscodeFailedHandler,
		/// exposed read-only as P0.
		/// </summary>
		public class TranscodeFailedEventArgs : global::System.EventArgs {

			public TranscodeFailedEventArgs (global::Java.Lang.Exception p0)
			{
				this.p0 = p0;
			}

			global::Java.Lang.Exception p0;
			public global::Java.Lang.Exception P0 {
				get { return p0; }
			}
		}

		/// <summary>
		/// Carries the double from onTranscodeProgress to subscribers, unchanged and read-only.
		/// </summary>
		public class TranscodeProgressEventArgs : global::System.EventArgs {

			public TranscodeProgressEventArgs (double p0)
			{
				this.p0 = p0;
			}

			double p0;
			public double P0 {
				get { return p0; }
			}
		}

		/// <summary>
		/// A Java-visible class, registered under its own mono/ name, that implements Listener.
		/// Each Java callback on it raises the matching handler field, passing the stored sender.
		/// </summary>
		[global::Android.Runtime.Register ("mono/com/talratix/androidtranscoder/MediaTranscoder_ListenerImplementor")]
		internal sealed class IListenerImplementor : global::Java.Lang.Object, IListener {

			/// <summary>
			/// Passed as the sender argument of every event this object raises.
			/// </summary>
			object sender;
			public IListenerImplementor (object sender)
				: base (
					global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/talratix/androidtranscoder/MediaTranscoder_ListenerImplementor", "()V"),
					JniHandleOwnership.TransferLocalRef)
			{
				global::Android.Runtime.JNIEnv.FinishCreateInstance (this.Handle, "()V");
				this.sender = sender;
			}

			/// <summary>
			/// One public delegate field per callback. A null field means the matching Java
			/// callback does nothing on the managed side.
			/// </summary>
			public global::System.EventHandler? OnTranscodeCanceledHandler;
#pragma warning disable 0067
			public global::System.EventHandler? OnTranscodeCompletedHandler;
#pragma warning restore 0067

#pragma warning disable 0067

			public global::System.EventHandler<TranscodeFailedEventArgs>? OnTranscodeFailedHandler;
#pragma warning restore 0067
#pragma warning disable 0067

			public global::System.EventHandler<TranscodeProgressEventArgs>? OnTranscodeProgressHandler;
#pragma warning restore 0067

			public void OnTranscodeCanceled ()
			{
				// The field is copied to a local before the null check, so a concurrent
				// unsubscribe cannot null it between the check and the call.
				global::System.EventHandler? handler = OnTranscodeCanceledHandler;
				if (handler != null)
					handler (sender, new global::System.EventArgs ());
			}

			public void OnTranscodeCompleted ()
			{
				global::System.EventHandler? handler = OnTranscodeCompletedHandler;
				if (handler != null)
					handler (sender, new global::System.EventArgs ());
			}

			/// <summary>
			/// Raises the failed event with the Java exception wrapped in TranscodeFailedEventArgs.
			/// </summary>
			public void OnTranscodeFailed (global::Java.Lang.Exception? p0)
			{
				global::System.EventHandler<TranscodeFailedEventArgs>? handler = OnTranscodeFailedHandler;
				if (handler != null)
					handler (sender, new TranscodeFailedEventArgs (p0));
			}

			/// <summary>
			/// Raises the progress event with the double wrapped in TranscodeProgressEventArgs.
			/// </summary>
			public void OnTranscodeProgress (double p0)
			{
				global::System.EventHandler<TranscodeProgressEventArgs>? handler = OnTranscodeProgressHandler;
				if (handler != null)
					handler (sender, new TranscodeProgressEventArgs (p0));
			}

			/// <summary>
			/// True only when all four handler fields are null, meaning the implementor would
			/// forward nothing.
			/// </summary>
			internal static bool __IsEmpty (IListenerImplementor value)
			{
				return value.OnTranscodeCanceledHandler == null && value.OnTranscodeCompletedHandler == null && value.OnTranscodeFailedHandler == null && value.OnTranscodeProgressHandler == null;
			}
		}

		/// <summary>
		/// Links the Java Listener interface to IListenerInvoker, so a Java listener reaching
		/// managed code is wrapped by that type.
		/// </summary>
		[global::Android.Runtime.Register ("com/talratix/androidtranscoder/MediaTranscoder$Listener", "", "Com.Talratix.Androidtranscoder.MediaTranscoder/IListenerInvoker")]
		public interface IListener : IJavaObject, IDisposable
		{
			/// <summary>
			/// Each Register entry names the IListenerInvoker handler getter, in assembly
			/// AndroidTranscoder, that supplies the callback for a managed implementation.
			/// </summary>
			[global::Android.Runtime.Register ("onTranscodeCanceled", "()V", "GetOnTranscodeCanceledHandler:Com.Talratix.Androidtranscoder.MediaTranscoder/IListenerInvoker, AndroidTranscoder")]
			void OnTranscodeCanceled ();

			[global::Android.Runtime.Register ("onTranscodeCompleted", "()V", "GetOnTranscodeCompletedHandler:Com.Talratix.Androidtranscoder.MediaTranscoder/IListenerInvoker, AndroidTranscoder")]
			void OnTranscodeCompleted ();

			/// <summary>
			/// Signature (Ljava/lang/Exception;)V: one exception argument, void return.
			/// </summary>
			[global::Android.Runtime.Register ("onTranscodeFailed", "(Ljava/lang/Exception;)V", "GetOnTranscodeFailed_Ljava_lang_Exception_Handler:Com.Talratix.Androidtranscoder.MediaTranscoder/IListenerInvoker, AndroidTranscoder")]
			void OnTranscodeFailed (global::Java.Lang.Exception? p0);

			/// <summary>
			/// Signature (D)V: one double argument, void return.
			/// </summary>
			[global::Android.Runtime.Register ("onTranscodeProgress", "(D)V", "GetOnTranscodeProgress_DHandler:Com.Talratix.Androidtranscoder.MediaTranscoder/IListenerInvoker, AndroidTranscoder")]
			void OnTranscodeProgress (double p0);
		}

	}
}

#pragma warning restore 1591
