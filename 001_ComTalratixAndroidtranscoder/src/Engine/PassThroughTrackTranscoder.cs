/*
 * Gives managed code a proxy for a Java track transcoder. The transcoder is built from a
 * MediaExtractor, a track index, a QueuedMuxer, a sample type and a trim range, and exposes setup,
 * pipeline stepping, release, a finished flag, a determined MediaFormat and a written presentation
 * time. Each managed member forwards over JNI to the Java method named in its Register attribute,
 * resolved through the shared static _members table. In the other direction, each static n_ method
 * is where Java enters managed code: it finds the managed peer of the Java object and calls the
 * virtual member, so a managed override runs. The delegates for these entry points are created on
 * first request and cached in static fields that all instances share.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine
{
    /// <summary>
    /// Maps this type to the Java class by its JNI name; DoNotGenerateAcw=true means no separate
    /// Java wrapper class is produced for this type, so the existing Java class is used as is.
    /// </summary>
    [global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/PassThroughTrackTranscoder", DoNotGenerateAcw=true)]
    public class PassThroughTrackTranscoder : global::Java.Lang.Object, global::Com.Talratix.Androidtranscoder.Engine.ITrackTranscoder {

        /// <summary>
        /// JNI class handle resolved by _members for the Java class, visible within this assembly.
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

        /// <summary>
        /// ThresholdClass and ThresholdType report this binding's Java class handle and managed
        /// type to the Java.Lang.Object base; both come from the same _members table.
        /// </summary>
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
        /// Used by the runtime to wrap a Java object that already exists; transfer tells the
        /// wrapper whether it now owns javaReference or must take its own reference.
        /// </summary>
        protected PassThroughTrackTranscoder (nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='PassThroughTrackTranscoder']/constructor[@name='PassThroughTrackTranscoder' and count(parameter)=5]"
        [Register (".ctor", "(Landroid/media/MediaExtractor;ILcom/talratix/androidtranscoder/engine/QueuedMuxer;Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;)V", "")]
        public unsafe PassThroughTrackTranscoder (global::Android.Media.MediaExtractor extractor, int trackIndex, global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer muxer, global::Com.Talratix.Androidtranscoder.Engine.QueuedMuxer.SampleType sampleType, global::Com.Talratix.Androidtranscoder.Engine.MediaTrimTime mediaTrimTime) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // This JNI signature is the key used to find the Java five-argument constructor, so it
            // must match the managed parameter list type for type and in order.
            const string __id = "(Landroid/media/MediaExtractor;ILcom/talratix/androidtranscoder/engine/QueuedMuxer;Lcom/talratix/androidtranscoder/engine/QueuedMuxer$SampleType;Lcom/talratix/androidtranscoder/engine/MediaTrimTime;)V";

            // A non-zero handle means the Java object already exists and this managed peer is
            // being attached to it, so creating another Java instance here would produce a second,
            // unrelated object.
            if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
                return;

            // One stack slot per Java parameter, in signature order; a null managed argument is
            // passed as IntPtr.Zero, which Java receives as null, leaving null handling to the
            // Java constructor.
            JniArgumentValue* __args = stackalloc JniArgumentValue [5];
            __args [0] = new JniArgumentValue ((extractor == null) ? IntPtr.Zero : ((global::Java.Lang.Object) extractor).Handle);
            __args [1] = new JniArgumentValue (trackIndex);
            __args [2] = new JniArgumentValue ((muxer == null) ? IntPtr.Zero : muxer.Handle);
            __args [3] = new JniArgumentValue ((sampleType == null) ? IntPtr.Zero : ((global::Java.Lang.Object) sampleType).Handle);
            __args [4] = new JniArgumentValue ((mediaTrimTime == null) ? IntPtr.Zero : mediaTrimTime.Handle);
            // Passing the runtime type instead of this class lets a managed subclass create an
            // instance of its own Java counterpart rather than of the base Java class.
            var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
            // TransferLocalRef hands the local reference from creation to this wrapper;
            // FinishCreateInstance then completes construction on that handle with the same __id
            // and arguments.
            SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance (__id, this, __args);
        }

        /// <summary>
        /// Filled on the first call to GetGetDeterminedFormatHandler; one delegate serves every
        /// instance.
        /// </summary>
        static Delegate cb_getDeterminedFormat;
#pragma warning disable 0169
        /// <summary>
        /// Named in the Register attribute on DeterminedFormat, so the runtime calls it when wiring
        /// the Java method to a managed override; repeated calls return the same cached delegate.
        /// </summary>
        static Delegate GetGetDeterminedFormatHandler ()
        {
            if (cb_getDeterminedFormat == null)
                cb_getDeterminedFormat = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, IntPtr> (n_GetDeterminedFormat));
            return cb_getDeterminedFormat;
        }

        /// <summary>
        /// Java enters here when getDeterminedFormat is called on a managed peer; native__this
        /// belongs to the Java caller (DoNotTransfer), and the result goes back as a new local
        /// reference for Java.
        /// </summary>
        static IntPtr n_GetDeterminedFormat (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<PassThroughTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle (__this.DeterminedFormat);
        }
#pragma warning restore 0169

        /// <summary>
        /// Calls Java getDeterminedFormat on every read with no managed-side caching;
        /// TransferLocalRef lets GetObject take over the local reference Java returned, so it is
        /// not left behind.
        /// </summary>
        public virtual unsafe global::Android.Media.MediaFormat DeterminedFormat {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='PassThroughTrackTranscoder']/method[@name='getDeterminedFormat' and count(parameter)=0]"
            [Register ("getDeterminedFormat", "()Landroid/media/MediaFormat;", "GetGetDeterminedFormatHandler")]
            get {
                const string __id = "getDeterminedFormat.()Landroid/media/MediaFormat;";
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
                return global::Java.Lang.Object.GetObject<global::Android.Media.MediaFormat> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        static Delegate cb_isFinished;
#pragma warning disable 0169
        static Delegate GetIsFinishedHandler ()
        {
            if (cb_isFinished == null)
                cb_isFinished = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, bool> (n_IsFinished));
            return cb_isFinished;
        }

        /// <summary>
        /// Resolves the borrowed peer and returns the managed IsFinished value to Java as a JNI
        /// boolean.
        /// </summary>
        static bool n_IsFinished (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<PassThroughTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.IsFinished;
        }
#pragma warning restore 0169

        /// <summary>
        /// Reads the Java isFinished result on every access; nothing is stored on the managed side.
        /// </summary>
        public virtual unsafe bool IsFinished {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='PassThroughTrackTranscoder']/method[@name='isFinished' and count(parameter)=0]"
            [Register ("isFinished", "()Z", "GetIsFinishedHandler")]
            get {
                const string __id = "isFinished.()Z";
                bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
                return __rm;
            }
        }

        static Delegate cb_getWrittenPresentationTimeUs;
#pragma warning disable 0169
        static Delegate GetGetWrittenPresentationTimeUsHandler ()
        {
            if (cb_getWrittenPresentationTimeUs == null)
                cb_getWrittenPresentationTimeUs = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, long> (n_GetWrittenPresentationTimeUs));
            return cb_getWrittenPresentationTimeUs;
        }

        /// <summary>
        /// Resolves the borrowed peer and returns the managed WrittenPresentationTimeUs to Java.
        /// </summary>
        static long n_GetWrittenPresentationTimeUs (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<PassThroughTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.WrittenPresentationTimeUs;
        }
#pragma warning restore 0169

        /// <summary>
        /// The ()J signature is a 64-bit Java long, which maps to the managed long without
        /// conversion.
        /// </summary>
        public virtual unsafe long WrittenPresentationTimeUs {
            // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='PassThroughTrackTranscoder']/method[@name='getWrittenPresentationTimeUs' and count(parameter)=0]"
            [Register ("getWrittenPresentationTimeUs", "()J", "GetGetWrittenPresentationTimeUsHandler")]
            get {
                const string __id = "getWrittenPresentationTimeUs.()J";
                long __rm = _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
                return __rm;
            }
        }

        static Delegate cb_release;
#pragma warning disable 0169
        static Delegate GetReleaseHandler ()
        {
            if (cb_release == null)
                cb_release = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Release);
            return cb_release;
        }

        /// <summary>
        /// Java release() on a managed peer lands here and runs the virtual Release.
        /// </summary>
        static void n_Release (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<PassThroughTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.Release ();
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='PassThroughTrackTranscoder']/method[@name='release' and count(parameter)=0]"
        [Register ("release", "()V", "GetReleaseHandler")]
        public virtual unsafe void Release ()
        {
            // Forwards to Java release(); what gets freed is decided by the Java implementation.
            const string __id = "release.()V";
            _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
        }

        static Delegate cb_setup;
#pragma warning disable 0169
        static Delegate GetSetupHandler ()
        {
            if (cb_setup == null)
                cb_setup = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Setup);
            return cb_setup;
        }

        /// <summary>
        /// Java setup() on a managed peer lands here and runs the virtual Setup.
        /// </summary>
        static void n_Setup (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<PassThroughTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.Setup ();
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='PassThroughTrackTranscoder']/method[@name='setup' and count(parameter)=0]"
        [Register ("setup", "()V", "GetSetupHandler")]
        public virtual unsafe void Setup ()
        {
            // Forwards to Java setup() with no arguments.
            const string __id = "setup.()V";
            _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
        }

        static Delegate cb_stepPipeline;
#pragma warning disable 0169
        static Delegate GetStepPipelineHandler ()
        {
            if (cb_stepPipeline == null)
                cb_stepPipeline = JNINativeWrapper.CreateDelegate (new Func<IntPtr, IntPtr, bool> (n_StepPipeline));
            return cb_stepPipeline;
        }

        /// <summary>
        /// Java stepPipeline() on a managed peer lands here; the managed result goes back to Java
        /// as a JNI boolean.
        /// </summary>
        static bool n_StepPipeline (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<PassThroughTrackTranscoder> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return __this.StepPipeline ();
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='PassThroughTrackTranscoder']/method[@name='stepPipeline' and count(parameter)=0]"
        [Register ("stepPipeline", "()Z", "GetStepPipelineHandler")]
        public virtual unsafe bool StepPipeline ()
        {
            // Forwards to Java stepPipeline(); the returned boolean is passed through unchanged.
            const string __id = "stepPipeline.()Z";
            bool __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
            return __rm;
        }

        /// <summary>
        /// Lookup table for this Java class, created once when the type is initialized; every
        /// member above finds its Java class, constructor and methods through it by JNI
        /// name-and-signature strings.
        /// </summary>
        internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/engine/PassThroughTrackTranscoder", typeof (PassThroughTrackTranscoder));
    }
}
