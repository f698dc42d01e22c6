/*
 * Binds a Java RuntimeException subclass used for an invalid output format, so .NET code can
 * create it with a message and catch it as a Java exception wrapper. The message constructor
 * converts the string to a Java string and builds the Java object with it. It then frees the
 * temporary string reference whether or not the build succeeds.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='InvalidOutputFormatException']"
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/InvalidOutputFormatException", DoNotGenerateAcw=true)]
	public class InvalidOutputFormatException : global::Java.Lang.RuntimeException {
		/// <summary>
		/// Peer-member table keyed on the Java class name. class_ref, ThresholdClass and the
		/// constructor calls all resolve through it.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/engine/InvalidOutputFormatException", typeof (InvalidOutputFormatException));

		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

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
		/// Used by the runtime to wrap an exception that Java has already created, for example one
		/// thrown across the boundary.
		/// </summary>
		protected InvalidOutputFormatException (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='InvalidOutputFormatException']/constructor[@name='InvalidOutputFormatException' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe InvalidOutputFormatException (string? detailMessage) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already present when the runtime activates this wrapper for an exception
			// that Java created, so no second Java object is built.
			if (Handle != IntPtr.Zero)
				return;

			// Local reference to the Java copy of the message, needed only until the constructor
			// call returns.
			IntPtr native_detailMessage = JNIEnv.NewString (detailMessage);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_detailMessage);
				var __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;)V", GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;)V", this, __args);
			} finally {
				// Runs even when creation throws, so the local reference is freed on every path;
				// the Java exception holds its own reference to the message.
				JNIEnv.DeleteLocalRef (native_detailMessage);
			}
		}

	}
}
