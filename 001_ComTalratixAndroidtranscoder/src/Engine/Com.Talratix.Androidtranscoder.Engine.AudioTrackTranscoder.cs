/*
 * Binds the Java AudioTrackTranscoder class to .NET so managed code can construct it, call setup,
 * step its pipeline, and read isFinished, the determined format and the written presentation time
 * before releasing it. Every managed member forwards to the Java method of the same name through
 * the shared peer-member table. Each static n_ callback carries calls the other way, so a Java
 * call reaches a managed subclass's override. The callbacks are wired by name through the third
 * argument of each Register attribute, which names a Get...Handler method that builds one delegate
 * and caches it. The Java object holds all transcoding state, and the managed side keeps only its
 * handle.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine {
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/AudioTrackTranscoder", DoNotGenerateAcw=true)]
	public class AudioTrackTranscoder : global::Java.Lang.Object, global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder {
		/// <summary>
		/// Resolves method IDs by JNI name and signature, so each __id string below must match the
		/// Java declaration exactly or the call fails when it is first made.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/engine/AudioTrackTranscoder", typeof (AudioTrackTranscoder));

		/// <summary>
		/// Raw handle of this Java class. It hides the inherited class_ref so that code in this
		/// assembly reaches this type's class and not the base class.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// ThresholdClass and ThresholdType tell the invoke helpers where this binding sits in the
		/// hierarchy. For a managed subclass, calls made through InvokeVirtual* go non-virtually to
		/// this Java class's implementation, so an override that calls base does not loop back into
		/// itself.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used by the runtime to wrap a Java instance that already exists; transfer says whether
		/// the wrapper takes over the given reference.
		/// </summary>
		protected AudioTrackTranscoder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}


		/// <summary>
		/// Callback delegate built on the first request and reused for every later one.
		/// </summary>
		static Delegate? cb_getDeterminedFormat;
#pragma warning disable 0169
		static Delegate GetGetDeterminedFormatHandler ()
		{
			if (cb_getDeterminedFormat is null)
				cb_getDeterminedFormat = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetDeterminedFormat);
			return cb_getDeterminedFormat;
		}

		/// <summary>
		/// Runs when Java calls getDeterminedFormat on an object whose managed type overrides
		/// DeterminedFormat. DoNotTransfer leaves the this reference with JNI, which owns it for
		/// the length of the call.
		/// </summary>
		static IntPtr n_GetDeterminedFormat (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The managed result goes back as a new local reference, which Java receives as the
			// method's return value.
			return JNIEnv.ToLocalJniHandle (__this.DeterminedFormat);
		}
#pragma warning restore 0169

		public virtual unsafe global::Android.Media.MediaFormat? DeterminedFormat {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioTrackTranscoder']/method[@name='getDeterminedFormat' and count(parameter)=0]"
			[Register ("getDeterminedFormat", "()Landroid/media/MediaFormat;", "GetGetDeterminedFormatHandler")]
			get {
				const string __id = "getDeterminedFormat.()Landroid/media/MediaFormat;";
				// A null argument pointer matches the empty parameter list in the signature. The
				// returned local reference is passed to the wrapper, which frees it.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<global::Android.Media.MediaFormat> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate? cb_isFinished;
#pragma warning disable 0169
		static Delegate GetIsFinishedHandler ()
		{
			if (cb_isFinished is null)
				cb_isFinished = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsFinished);
			return cb_isFinished;
		}

		/// <summary>
		/// Reverse path for isFinished: the bool returned by the managed override becomes the Java
		/// boolean result.
		/// </summary>
		static bool n_IsFinished (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.IsFinished;
		}
#pragma warning restore 0169

		public virtual unsafe bool IsFinished {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioTrackTranscoder']/method[@name='isFinished' and count(parameter)=0]"
			[Register ("isFinished", "()Z", "GetIsFinishedHandler")]
			get {
				const string __id = "isFinished.()Z";
				var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				return __rm;
			}
		}

		static Delegate? cb_getWrittenPresentationTimeUs;
#pragma warning disable 0169
		static Delegate GetGetWrittenPresentationTimeUsHandler ()
		{
			if (cb_getWrittenPresentationTimeUs is null)
				cb_getWrittenPresentationTimeUs = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetWrittenPresentationTimeUs);
			return cb_getWrittenPresentationTimeUs;
		}

		static long n_GetWrittenPresentationTimeUs (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.WrittenPresentationTimeUs;
		}
#pragma warning restore 0169

		public virtual unsafe long WrittenPresentationTimeUs {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioTrackTranscoder']/method[@name='getWrittenPresentationTimeUs' and count(parameter)=0]"
			[Register ("getWrittenPresentationTimeUs", "()J", "GetGetWrittenPresentationTimeUsHandler")]
			get {
				const string __id = "getWrittenPresentationTimeUs.()J";
				// The J in the signature means a Java long, so the Int64 call variant is required;
				// the return type selects the JNI call variant.
				var __rm = _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
				return __rm;
			}
		}

		static Delegate? cb_release;
#pragma warning disable 0169
		static Delegate GetReleaseHandler ()
		{
			if (cb_release is null)
				cb_release = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Release);
			return cb_release;
		}

		/// <summary>
		/// Lets Java's release call reach a managed override of Release. Like every other n_
		/// callback, it only wraps the caller's this without taking over its reference.
		/// </summary>
		static void n_Release (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Release ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioTrackTranscoder']/method[@name='release' and count(parameter)=0]"
		[Register ("release", "()V", "GetReleaseHandler")]
		public virtual unsafe void Release ()
		{
			const string __id = "release.()V";
			// Release and Setup take no arguments and return nothing, so they use the void call
			// variant with a null argument pointer.
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		static Delegate? cb_setup;
#pragma warning disable 0169
		static Delegate GetSetupHandler ()
		{
			if (cb_setup is null)
				cb_setup = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Setup);
			return cb_setup;
		}

		static void n_Setup (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			__this.Setup ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioTrackTranscoder']/method[@name='setup' and count(parameter)=0]"
		[Register ("setup", "()V", "GetSetupHandler")]
		public virtual unsafe void Setup ()
		{
			const string __id = "setup.()V";
			_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
		}

		static Delegate? cb_stepPipeline;
#pragma warning disable 0169
		static Delegate GetStepPipelineHandler ()
		{
			if (cb_stepPipeline is null)
				cb_stepPipeline = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_StepPipeline);
			return cb_stepPipeline;
		}

		static bool n_StepPipeline (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.AudioTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.StepPipeline ();
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioTrackTranscoder']/method[@name='stepPipeline' and count(parameter)=0]"
		[Register ("stepPipeline", "()Z", "GetStepPipelineHandler")]
		public virtual unsafe bool StepPipeline ()
		{
			const string __id = "stepPipeline.()Z";
			// The boolean from Java's stepPipeline is returned unchanged, and the Java
			// implementation decides what true means.
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			return __rm;
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioTrackTranscoder']/constructor[@name='AudioTrackTranscoder' and count(parameter)=5 and parameter[1][@type='android.media.MediaExtractor'] and parameter[2][@type='int'] and parameter[3][@type='android.media.MediaFormat'] and parameter[4][@type='com.talratix.androidtranscoder.engine.QueuedMuxer'] and parameter[5][@type='com.talratix.androidtranscoder.engine.MediaTrimTime']]"
		[Register (".ctor", "(Landroid/media/MediaExtractor;ILandroid/media/MediaFormat;Lcom/talratix/androidtranscoder/engine/QueuedMuxer;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;)V", "")]
		public unsafe AudioTrackTranscoder (global::Android.Media.MediaExtractor? extractor, int trackIndex, global::Android.Media.MediaFormat? outputFormat, global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer? muxer, global::Com.Talratix.Androidtranscoder.Engine.MediaTrimTime? mediaTrimTime) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// When Java created this object first and the runtime is only building its managed
			// peer, Handle is already set, so a second Java instance must not be made.
			if (Handle != IntPtr.Zero)
				return;

			// Argument slots on the stack, in the same order as the constructor signature:
			// extractor, trackIndex, outputFormat, muxer, mediaTrimTime. Reordering them without
			// changing the signature would send values to the wrong parameters.
			JniArgumentValue* __args = stackalloc JniArgumentValue [5];
			__args [0] = new JniArgumentValue (extractor);
			__args [1] = new JniArgumentValue (trackIndex);
			__args [2] = new JniArgumentValue (outputFormat);
			__args [3] = new JniArgumentValue (muxer);
			__args [4] = new JniArgumentValue (mediaTrimTime);
			// StartCreateInstance allocates the Java object for GetType(), so a managed subclass
			// gets its own Java class and not the base class.
			var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/media/MediaExtractor;ILandroid/media/MediaFormat;Lcom/talratix/androidtranscoder/engine/QueuedMuxer;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;)V", GetType (), __args);
			// The handle is attached before FinishCreateInstance runs the Java constructor, so a
			// callback made during construction already finds this managed peer.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(Landroid/media/MediaExtractor;ILandroid/media/MediaFormat;Lcom/talratix/androidtranscoder/engine/QueuedMuxer;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;)V", this, __args);
		}

	}
}
