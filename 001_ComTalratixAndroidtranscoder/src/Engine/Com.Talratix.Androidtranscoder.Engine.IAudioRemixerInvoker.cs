/*
 * Wraps a Java object that implements the Java AudioRemixer interface but has no managed peer, so
 * .NET code can call its remix method through IAudioRemixer. The constructor checks the object's
 * type and then keeps a global reference to its runtime class. Remix resolves the Java method
 * against that class once per wrapper and then calls it with two ShortBuffer arguments. Dispose
 * frees the class reference before the base wrapper releases the object itself.
 */
using System;
using Android.Runtime;
using Java.Interop;


namespace Com.Talratix.Androidtranscoder.Engine {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='AudioRemixer']"
	[Register ("com/talratix/androidtranscoder/engine/AudioRemixer", DoNotGenerateAcw=true)]
	internal class IAudioRemixerInvoker : global::Java.Lang.Object, global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer {
		internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/talratix/androidtranscoder/engine/AudioRemixer", typeof (IAudioRemixerInvoker));

		/// <summary>
		/// Global reference to the wrapped object's own class, not the interface, so method lookups
		/// and ThresholdClass match the concrete implementation. The constructor creates it and
		/// Dispose frees it.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// The interface's class handle, used only to check incoming objects in Validate.
		/// </summary>
		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Runs before the base constructor takes over the handle, so an object of the wrong
			// type fails with an InvalidCastException naming both classes.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.talratix.androidtranscoder.engine.AudioRemixer"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Zeroing the field after deletion stops a second Dispose from freeing the same global
			// reference twice.
			if (class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (class_ref);
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IAudioRemixerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that is valid only during this call. It is
			// promoted to a global reference and the local one is freed at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate? cb_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_;
#pragma warning disable 0169
		static Delegate GetRemix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_Handler ()
		{
			if (cb_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_ == null)
				cb_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_Remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_);
			return cb_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_;
		}

		/// <summary>
		/// Callback for Java calls into a managed IAudioRemixer. Both buffers are wrapped without
		/// taking over their references, which stay with the Java caller.
		/// </summary>
		static void n_Remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer __this = global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Java.Nio.ShortBuffer p0 = global::Java.Lang.Object.GetObject<global::Java.Nio.ShortBuffer> (native_p0, JniHandleOwnership.DoNotTransfer)!;
			global::Java.Nio.ShortBuffer p1 = global::Java.Lang.Object.GetObject<global::Java.Nio.ShortBuffer> (native_p1, JniHandleOwnership.DoNotTransfer)!;
			__this.Remix (p0, p1);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cached per wrapper and not statically, because each wrapper may hold a
		/// different implementing class.
		/// </summary>
		IntPtr id_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_;
		public unsafe void Remix (global::Java.Nio.ShortBuffer? p0, global::Java.Nio.ShortBuffer? p1)
		{
			if (id_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_ == IntPtr.Zero)
				id_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_ = JNIEnv.GetMethodID (class_ref, "remix", "(Ljava/nio/ShortBuffer;Ljava/nio/ShortBuffer;)V");
			// The two buffers are packed in signature order, and each JValue carries the buffer's
			// Java reference.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (Handle, id_remix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_, __args);
		}

	}
}
