/*
 * Lets .NET code drive a Java object that implements the TrackTranscoder interface but has no
 * managed peer, through ITrackTranscoder. Each member looks up its Java method ID against the
 * object's concrete class on first use, stores it in a per-instance field, and then calls it
 * directly through JNIEnv with no arguments. The static n_ callbacks go the other way, turning a
 * Java call into a call on a managed implementation. The class reference taken in the constructor
 * is shared by every lookup and has to stay valid until Dispose frees it.
 */
using System;
using Android.Runtime;
using Java.Interop;


namespace Com.Talratix.Androidtranscoder.Engine {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']"
	[Register ("com/talratix/androidtranscoder/engine/TrackTranscoder", DoNotGenerateAcw=true)]
	internal class ITrackTranscoderInvoker : global::Java.Lang.Object, global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder {
		internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/talratix/androidtranscoder/engine/TrackTranscoder", typeof (ITrackTranscoderInvoker));

		/// <summary>
		/// Global reference to the runtime class of the wrapped object, not to the TrackTranscoder
		/// interface; GetMethodID needs a class handle that outlives any single call.
		/// </summary>
		IntPtr class_ref;

		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Returns the concrete class held by this wrapper, not the interface class, so each
		/// wrapper reports the class its own object belongs to.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Converts a raw handle into an ITrackTranscoder, reusing an existing managed peer when
		/// there is one; transfer decides who frees the handle.
		/// </summary>
		public static global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// A handle whose object does not implement TrackTranscoder is rejected here, before
			// the base constructor ever takes ownership of it.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.talratix.androidtranscoder.engine.TrackTranscoder"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The class reference is freed and zeroed before base.Dispose releases the object, so
			// repeated disposal never frees it twice.
			if (class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (class_ref);
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public ITrackTranscoderInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The local class reference from GetObjectClass is promoted to a global one and then
			// freed, so that lookups can still use the class after this call returns.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate? cb_getDeterminedFormat;
#pragma warning disable 0169
		static Delegate GetGetDeterminedFormatHandler ()
		{
			if (cb_getDeterminedFormat == null)
				cb_getDeterminedFormat = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDeterminedFormat);
			return cb_getDeterminedFormat;
		}

		/// <summary>
		/// Called from Java when DeterminedFormat has a managed implementation. The format it
		/// returns is handed back as a new local reference.
		/// </summary>
		static IntPtr n_GetDeterminedFormat (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return JNIEnv.ToLocalJniHandle (__this.DeterminedFormat);
		}
#pragma warning restore 0169

		/// <summary>
		/// Zero means not yet looked up. The first DeterminedFormat read fills it, and later reads
		/// skip GetMethodID.
		/// </summary>
		IntPtr id_getDeterminedFormat;
		public global::Android.Media.MediaFormat? DeterminedFormat {
			get {
				if (id_getDeterminedFormat == IntPtr.Zero)
					id_getDeterminedFormat = JNIEnv.GetMethodID (class_ref, "getDeterminedFormat", "()Landroid/media/MediaFormat;");
				// CallObjectMethod returns a local reference, and TransferLocalRef makes the
				// MediaFormat wrapper responsible for freeing it.
				return global::Java.Lang.Object.GetObject<global::Android.Media.MediaFormat> (JNIEnv.CallObjectMethod (Handle, id_getDeterminedFormat), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate? cb_isFinished;
#pragma warning disable 0169
		static Delegate GetIsFinishedHandler ()
		{
			if (cb_isFinished == null)
				cb_isFinished = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsFinished);
			return cb_isFinished;
		}

		static bool n_IsFinished (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsFinished;
		}
#pragma warning restore 0169

		IntPtr id_isFinished;
		public bool IsFinished {
			get {
				if (id_isFinished == IntPtr.Zero)
					id_isFinished = JNIEnv.GetMethodID (class_ref, "isFinished", "()Z");
				// The Java boolean comes back as a .NET bool with no further conversion.
				return JNIEnv.CallBooleanMethod (Handle, id_isFinished);
			}
		}

		static Delegate? cb_getWrittenPresentationTimeUs;
#pragma warning disable 0169
		static Delegate GetGetWrittenPresentationTimeUsHandler ()
		{
			if (cb_getWrittenPresentationTimeUs == null)
				cb_getWrittenPresentationTimeUs = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetWrittenPresentationTimeUs);
			return cb_getWrittenPresentationTimeUs;
		}

		static long n_GetWrittenPresentationTimeUs (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.WrittenPresentationTimeUs;
		}
#pragma warning restore 0169

		IntPtr id_getWrittenPresentationTimeUs;
		public long WrittenPresentationTimeUs {
			get {
				if (id_getWrittenPresentationTimeUs == IntPtr.Zero)
					id_getWrittenPresentationTimeUs = JNIEnv.GetMethodID (class_ref, "getWrittenPresentationTimeUs", "()J");
				// CallLongMethod matches the J return code in the signature and passes the 64-bit
				// value through unchanged.
				return JNIEnv.CallLongMethod (Handle, id_getWrittenPresentationTimeUs);
			}
		}

		static Delegate? cb_release;
#pragma warning disable 0169
		static Delegate GetReleaseHandler ()
		{
			if (cb_release == null)
				cb_release = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Release);
			return cb_release;
		}

		static void n_Release (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Release ();
		}
#pragma warning restore 0169

		IntPtr id_release;
		/// <summary>
		/// Release, like Setup below, is a void call with no arguments, made on the wrapped handle
		/// with an ID cached the first time.
		/// </summary>
		public void Release ()
		{
			if (id_release == IntPtr.Zero)
				id_release = JNIEnv.GetMethodID (class_ref, "release", "()V");
			JNIEnv.CallVoidMethod (Handle, id_release);
		}

		static Delegate? cb_setup;
#pragma warning disable 0169
		static Delegate GetSetupHandler ()
		{
			if (cb_setup == null)
				cb_setup = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Setup);
			return cb_setup;
		}

		static void n_Setup (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Setup ();
		}
#pragma warning restore 0169

		IntPtr id_setup;
		public void Setup ()
		{
			if (id_setup == IntPtr.Zero)
				id_setup = JNIEnv.GetMethodID (class_ref, "setup", "()V");
			JNIEnv.CallVoidMethod (Handle, id_setup);
		}

		static Delegate? cb_stepPipeline;
#pragma warning disable 0169
		static Delegate GetStepPipelineHandler ()
		{
			if (cb_stepPipeline == null)
				cb_stepPipeline = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_StepPipeline);
			return cb_stepPipeline;
		}

		/// <summary>
		/// Gives Java's stepPipeline call to the managed implementation and returns its bool result
		/// to Java.
		/// </summary>
		static bool n_StepPipeline (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.StepPipeline ();
		}
#pragma warning restore 0169

		IntPtr id_stepPipeline;
		public bool StepPipeline ()
		{
			if (id_stepPipeline == IntPtr.Zero)
				id_stepPipeline = JNIEnv.GetMethodID (class_ref, "stepPipeline", "()Z");
			// The ID passed here must come from class_ref, because a method ID obtained from
			// another class may not apply to this object.
			return JNIEnv.CallBooleanMethod (Handle, id_stepPipeline);
		}

	}
}
