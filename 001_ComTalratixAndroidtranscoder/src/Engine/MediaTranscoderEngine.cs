/*
 * Exposes a Java transcoding engine to managed code, and lets managed subclasses override its
 * methods when Java calls them. Each managed member forwards to the Java method through the shared
 * _members table. It uses a "name.signature" key and puts the arguments in a stack-allocated JNI
 * argument array. The reverse path starts in a static n_ method, which finds the managed peer and
 * calls the virtual member. Each n_ method is reached through a Get...Handler method, which
 * creates and caches its delegate on first use. Progress and ProgressCallback keep no managed copy
 * and query Java on every access.
 */
using Android.Runtime;
using System;
using Java.Interop;
using Java.Lang;
using Java.IO;
using Com.Talratix.Androidtranscoder.Format;


namespace Com.Talratix.Androidtranscoder.Engine {

  	// Metadata.xml XPath class reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']"
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/MediaTranscoderEngine", DoNotGenerateAcw=true)]
	public partial class MediaTranscoderEngine : global::Java.Lang.Object {
		/// <summary>
		/// One table for this Java class, keyed by its JNI name. Every method and constructor call
		/// below resolves its JNI IDs through it, and class_ref and ThresholdClass read the class
		/// reference it holds.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/engine/MediaTranscoderEngine", typeof (MediaTranscoderEngine));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "The base constructor is constructing the exact instance type.")]
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL3050:RequiresDynamicCode", Justification = "The base constructor is construction the exact instance type.")]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Used when wrapping a Java object that already exists; transfer states whether this peer
		/// takes ownership of javaReference.
		/// </summary>
		protected MediaTranscoderEngine (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/constructor[@name='MediaTranscoderEngine' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe MediaTranscoderEngine () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java object is already attached to this peer, so no second
			// one is created.
			if (Handle != IntPtr.Zero)
				return;

			// GetType() rather than the declared type lets a managed subclass be created as its
			// own Java class. StartCreateInstance and FinishCreateInstance bracket the Java
			// construction, and between them SetHandle takes ownership of the returned local
			// reference.
			var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Holds the delegate Java uses to reach n_GetProgress; it stays null until
		/// GetGetProgressHandler first runs.
		/// </summary>
		static Delegate cb_getProgress;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/method[@name='getProgress' and count(parameter)=0]"
		public virtual unsafe double Progress {
			[Register ("getProgress", "()D", "GetGetProgressHandler")]
			get {
				// Lookup key of the form name.signature; ()D is a method with no arguments that
				// returns a double.
				const string __id = "getProgress.()D";

				try {
					return _members.InstanceMethods.InvokeVirtualDoubleMethod (__id, this, null);
				} finally {
				}
			}
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Delegate creation only happens in a static constructor.")]
		static Delegate GetGetProgressHandler ()
		{
			// Created on the first request and kept in the static field, so later requests return
			// the same delegate. The getter's Register attribute names this method.
			if (cb_getProgress == null)
				cb_getProgress = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, double>) n_GetProgress);
			return cb_getProgress;
		}

		/// <summary>
		/// Called from Java for a managed subclass. The this handle is borrowed, so DoNotTransfer
		/// leaves its release to Java, and the virtual getter dispatches to any override.
		/// </summary>
		static double n_GetProgress (IntPtr jnienv, IntPtr native__this)
		{
			MediaTranscoderEngine __this = global::Java.Lang.Object.GetObject<MediaTranscoderEngine> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Progress;
		}

		/// <summary>
		/// The getter and the setter each keep their own cached delegate, filled by their matching
		/// handler methods below.
		/// </summary>
		static Delegate cb_getProgressCallback;
		static Delegate cb_setProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_;
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/interface[@name='MediaTranscoderEngine.ProgressCallback']"
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/method[@name='getProgressCallback' and count(parameter)=0]"
		public virtual unsafe global::Com.Talratix.Androidtranscoder.Engine.MediaTranscoderEngine.IProgressCallback? ProgressCallback {
			[Register ("getProgressCallback", "()Lcom/talratix/androidtranscoder/engine/MediaTranscoderEngine$ProgressCallback;", "GetGetProgressCallbackHandler")]
			get {
				const string __id = "getProgressCallback.()Lcom/talratix/androidtranscoder/engine/MediaTranscoderEngine$ProgressCallback;";

				try {
					var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
					// Ownership of the local reference returned by the call passes to GetObject
					// (TransferLocalRef), so this getter frees nothing itself. A Java null comes
					// back as a zero handle.
					return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.MediaTranscoderEngine.IProgressCallback> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
				} finally {
				}
			}
			[Register ("setProgressCallback", "(Lcom/talratix/androidtranscoder/engine/MediaTranscoderEngine$ProgressCallback;)V", "GetSetProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_Handler")]
			set {
				const string __id = "setProgressCallback.(Lcom/talratix/androidtranscoder/engine/MediaTranscoderEngine$ProgressCallback;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null value is sent as a Java null. A non-null value must derive from
				// Java.Lang.Object, because otherwise the cast throws InvalidCastException before
				// any Java call is made.
				__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				try {
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
				}
			}
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Delegate creation only happens in a static constructor.")]
		static Delegate GetGetProgressCallbackHandler ()
		{
			// Same caching pattern as the Progress handler, here for the getter's delegate.
			if (cb_getProgressCallback == null)
				cb_getProgressCallback = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetProgressCallback);
			return cb_getProgressCallback;
		}

		static IntPtr n_GetProgressCallback (IntPtr jnienv, IntPtr native__this)
		{
			MediaTranscoderEngine __this = global::Java.Lang.Object.GetObject<MediaTranscoderEngine> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// ToLocalJniHandle hands Java a new local reference as the method's result, separate
			// from the reference the managed wrapper holds.
			return JNIEnv.ToLocalJniHandle (__this.ProgressCallback);
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Delegate creation only happens in a static constructor.")]
		static Delegate GetSetProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_Handler ()
		{
			if (cb_setProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_ == null)
				cb_setProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_);
			return cb_setProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_;
		}

		static void n_SetProgressCallback_Lcom_talratix_androidtranscoder_engine_MediaTranscoderEngine_ProgressCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_progressCallback)
		{
			MediaTranscoderEngine __this = global::Java.Lang.Object.GetObject<MediaTranscoderEngine> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// The argument handle belongs to the Java caller, so it is wrapped without taking
			// ownership before the managed setter receives it.
			MediaTranscoderEngine.IProgressCallback? progressCallback = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.MediaTranscoderEngine.IProgressCallback> (native_progressCallback, JniHandleOwnership.DoNotTransfer)!;
			__this.ProgressCallback = progressCallback;
		}

		static Delegate cb_setDataSource_Ljava_io_FileDescriptor_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/method[@name='setDataSource' and count(parameter)=1 and parameter[1][@type='java.io.FileDescriptor']]"
		[Register ("setDataSource", "(Ljava/io/FileDescriptor;)V", "GetSetDataSource_Ljava_io_FileDescriptor_Handler")]
		public virtual unsafe void SetDataSource (global::Java.IO.FileDescriptor fileDescriptor)
		{
			const string __id = "setDataSource.(Ljava/io/FileDescriptor;)V";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			// A null descriptor is sent as a zero handle, which Java receives as null.
			__args [0] = new JniArgumentValue ((fileDescriptor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) fileDescriptor).Handle);
			try {
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Delegate creation only happens in a static constructor.")]
		static Delegate GetSetDataSource_Ljava_io_FileDescriptor_Handler ()
		{
			if (cb_setDataSource_Ljava_io_FileDescriptor_ == null)
				cb_setDataSource_Ljava_io_FileDescriptor_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetDataSource_Ljava_io_FileDescriptor_);
			return cb_setDataSource_Ljava_io_FileDescriptor_;
		}

		static void n_SetDataSource_Ljava_io_FileDescriptor_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fileDescriptor)
		{
			MediaTranscoderEngine __this = global::Java.Lang.Object.GetObject<MediaTranscoderEngine> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Java.IO.FileDescriptor? fileDescriptor = global::Java.Lang.Object.GetObject<global::Java.IO.FileDescriptor> (native_fileDescriptor, JniHandleOwnership.DoNotTransfer)!;
			__this.SetDataSource (fileDescriptor);
		}

		static Delegate cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/method[@name='transcodeVideo' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.talratix.androidtranscoder.format.MediaFormatStrategy']]"
		[Register ("transcodeVideo", "(Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;)V", "GetTranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Handler")]
		public virtual unsafe void TranscodeVideo (string outputPath, global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy formatStrategy)
		{
			const string __id = "transcodeVideo.(Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;)V";
			// NewString creates a Java string as a local reference for this call. The finally
			// block frees it even if the Java method throws, so repeated calls do not pile up
			// local references.
			IntPtr native_outputPath = JNIEnv.NewString (outputPath);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_outputPath);
				// Arguments follow the order of the JNI signature, string first and strategy
				// second; a null strategy is sent as a Java null.
				__args [1] = new JniArgumentValue ((formatStrategy == null) ? IntPtr.Zero : ((global::Java.Lang.Object) formatStrategy).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_outputPath);
			}
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Delegate creation only happens in a static constructor.")]
		static Delegate GetTranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Handler ()
		{
			if (cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_ == null)
				cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_TranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_);
			return cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_;
		}

		static void n_TranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_ (IntPtr jnienv, IntPtr native__this, IntPtr native_outputPath, IntPtr native_formatStrategy)
		{
			MediaTranscoderEngine __this = global::Java.Lang.Object.GetObject<MediaTranscoderEngine> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Both handles are borrowed from Java. GetString reads the Java string into a managed
			// string, and GetObject wraps the strategy without taking ownership.
			string? outputPath = JNIEnv.GetString (native_outputPath, JniHandleOwnership.DoNotTransfer);
			global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy? formatStrategy = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy> (native_formatStrategy, JniHandleOwnership.DoNotTransfer)!;
			__this.TranscodeVideo (outputPath, formatStrategy);
		}

		static Delegate cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTranscoderEngine']/method[@name='transcodeVideo' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.talratix.androidtranscoder.format.MediaFormatStrategy'] and parameter[3][@type='com.talratix.androidtranscoder.engine.MediaTrimTime']]"
		[Register ("transcodeVideo", "(Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;)V", "GetTranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Handler")]
		public virtual unsafe void TranscodeVideo (string outputPath, global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy formatStrategy, global::Com.Talratix.Androidtranscoder.Engine.MediaTrimTime mediaTrimTime)
		{
			// Same path as the two-argument overload, with the trim range added as the third JNI
			// argument.
			const string __id = "transcodeVideo.(Ljava/lang/String;Lcom/talratix/androidtranscoder/format/MediaFormatStrategy;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;)V";
			IntPtr native_outputPath = JNIEnv.NewString (outputPath);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue (native_outputPath);
				__args [1] = new JniArgumentValue ((formatStrategy == null) ? IntPtr.Zero : ((global::Java.Lang.Object) formatStrategy).Handle);
				// A null range is sent as a Java null, the same way as a null strategy.
				__args [2] = new JniArgumentValue ((mediaTrimTime == null) ? IntPtr.Zero : ((global::Java.Lang.Object) mediaTrimTime).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
				// Only the string created above is deleted here. The strategy and trim handles
				// belong to their wrappers and are left alone.
				JNIEnv.DeleteLocalRef (native_outputPath);
			}
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Delegate creation only happens in a static constructor.")]
		static Delegate GetTranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_Handler ()
		{
			if (cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_ == null)
				cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_TranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_);
			return cb_transcodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_;
		}

		/// <summary>
		/// Unwraps the three borrowed handles in signature order, then calls the three-argument
		/// virtual overload so a managed override receives managed objects.
		/// </summary>
		static void n_TranscodeVideo_Ljava_lang_String_Lcom_talratix_androidtranscoder_format_MediaFormatStrategy_Lcom_talratix_androidtranscoder_engine_MediaTrimTime_ (IntPtr jnienv, IntPtr native__this, IntPtr native_outputPath, IntPtr native_formatStrategy, IntPtr native_mediaTrimTime)
		{
			MediaTranscoderEngine __this = global::Java.Lang.Object.GetObject<MediaTranscoderEngine> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			string? outputPath = JNIEnv.GetString (native_outputPath, JniHandleOwnership.DoNotTransfer);
			global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy? formatStrategy = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Format.IMediaFormatStrategy> (native_formatStrategy, JniHandleOwnership.DoNotTransfer)!;
			global::Com.Talratix.Androidtranscoder.Engine.MediaTrimTime? mediaTrimTime = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.MediaTrimTime> (native_mediaTrimTime, JniHandleOwnership.DoNotTransfer)!;
			__this.TranscodeVideo (outputPath, formatStrategy, mediaTrimTime);
		}

	}
}
