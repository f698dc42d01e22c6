#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Utils {
	/// <summary>
	/// <para>SPS NAL Unit: [0x00, 0x00, 0x00, 0x01 0x67(nal_unit_type=7)..., ...] </para>
	/// <para>PPS NAL Unit: [0x00, 0x00, 0x00, 0x01 0x68(nal_unit_type=8)..., ...] </para>
	/// <para>Reference:</para>
	/// <para>https://www.khronos.org/registry/OpenMAX-IL/extensions/TI/OMX_TI_Index.h</para>
	/// </summary>
	/// <java-name>
	/// com/talratix/androidtranscoder/utils/AvcCsdUtils
	/// </java-name>
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/utils/AvcCsdUtils", DoNotGenerateAcw=true)]
	public class AvcCsdUtils : global::Java.Lang.Object {

		/// <summary>
		/// JNI class handle taken from _members; hides the base member.
		/// </summary>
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
		/// Used only when wrapping an existing Java reference.
		/// </summary>
		protected AvcCsdUtils (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// A null format is sent as IntPtr.Zero. The returned local reference is adopted via
		/// TransferLocalRef, and the result is nullable.
		/// </summary>
		[global::Android.Runtime.Register ("getSpsBuffer", "(Landroid/media/MediaFormat;)Ljava/nio/ByteBuffer;", "")]
		public static unsafe global::Java.Nio.ByteBuffer? GetSpsBuffer (global::Android.Media.MediaFormat? format)
		{
			const string __id = "getSpsBuffer.(Landroid/media/MediaFormat;)Ljava/nio/ByteBuffer;";
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (format == null ? IntPtr.Zero : ((global::Java.Lang.Object) format).Handle);
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
			return global::Java.Lang.Object.GetObject<global::Java.Nio.ByteBuffer>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}

#pragma warning disable 649
		/// <summary>
		/// Member table binding the Java class name to this type; the __id key in GetSpsBuffer
		/// looks its method up here.
		/// </summary>
		internal static readonly JniPeerMembers _members = new XAPeerMembers ("com/talratix/androidtranscoder/utils/AvcCsdUtils", typeof (AvcCsdUtils));
#pragma warning restore 649
	}
}

#pragma warning restore 1591
