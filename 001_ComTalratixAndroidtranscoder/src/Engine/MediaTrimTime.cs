/*
 * Wraps a Java object that holds a start time and an end time as two long fields; the engine's
 * three-argument transcode takes one. The properties read and write those Java fields directly
 * through the shared _members table on every access, with no managed copy. The two constructors
 * create the Java object either with default fields or with both values given.
 */
using Android.Runtime;
using System;
using Java.Interop;
using Java.Lang;

namespace Com.Talratix.Androidtranscoder.Engine {

  	// Metadata.xml XPath class reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTrimTime']"
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/MediaTrimTime", DoNotGenerateAcw=true)]
	public class MediaTrimTime : global::Java.Lang.Object {
	
		// Metadata.xml XPath field reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTrimTime']/field[@name='DO_NOT_TRIM_TIME']"
		[global::Android.Runtime.Register ("DO_NOT_TRIM_TIME")]
		public const long DoNotTrimTime = (long) -1;
		
		// Metadata.xml XPath field reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTrimTime']/field[@name='endTimeInUs']"
		[Register ("endTimeInUs")]
		public long EndTimeInUs {
			get {
				const string __id = "endTimeInUs.J";

				// In the key endTimeInUs.J, J is the JNI type code for long, so the value comes
				// back as a 64-bit integer read from the Java field.
				var __v = _members.InstanceFields.GetInt64Value (__id, this);
				return __v;
			}
			set {
				const string __id = "endTimeInUs.J";

				// Writes straight into the Java field. Nothing here checks the value against
				// StartTimeInUs or against DoNotTrimTime.
				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTrimTime']/field[@name='startTimeInUs']"
		[Register ("startTimeInUs")]
		public long StartTimeInUs {
			get {
				const string __id = "startTimeInUs.J";

				// Read from the Java object on each access, so a change made on the Java side
				// shows on the next read.
				var __v = _members.InstanceFields.GetInt64Value (__id, this);
				return __v;
			}
			set {
				const string __id = "startTimeInUs.J";

				_members.InstanceFields.SetValue (__id, this, value);
			}
		}

		/// <summary>
		/// Class table keyed by this class's JNI name. Both field keys and both constructor
		/// signatures are resolved through it.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/engine/MediaTrimTime", typeof (MediaTrimTime));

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

		protected MediaTrimTime (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTrimTime']/constructor[@name='MediaTrimTime' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe MediaTrimTime () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A Java object already attached to this peer means construction is skipped.
			if (Handle != IntPtr.Zero)
				return;

			var __o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='MediaTrimTime']/constructor[@name='MediaTrimTime' and count(parameter)=2 and parameter[1][@type='long'] and parameter[2][@type='long']]"
		[Register (".ctor", "(JJ)V", "")]
		public unsafe MediaTrimTime (long startTimeInUs, long endTimeInUs) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// Start and end are passed in that order to match the (JJ)V signature of two longs.
			// They are not checked here, so DoNotTrimTime or any other long reaches the Java
			// constructor as given.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (startTimeInUs);
			__args [1] = new JniArgumentValue (endTimeInUs);
			var __o = _members.InstanceMethods.StartCreateInstance ("(JJ)V", GetType (), __args);
			SetHandle (__o.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("(JJ)V", this, __args);
		}

	}
}
