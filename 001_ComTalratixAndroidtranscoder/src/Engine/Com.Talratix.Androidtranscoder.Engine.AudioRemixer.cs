/*
 * Exposes the Java AudioRemixer type's three static fields, DOWNMIX, PASSTHROUGH and UPMIX, to
 * .NET as read-only properties typed as IAudioRemixer. The class is abstract and its constructor
 * is internal, so outside this assembly it serves only as a holder for these values. Each getter
 * reads the Java field again on every access and wraps the returned reference, so no remixer
 * object is cached on the managed side.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioRemixer']"
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/AudioRemixer", DoNotGenerateAcw=true)]
	public abstract class AudioRemixer : global::Java.Lang.Object {
		/// <summary>
		/// Peer-member table bound to the Java type name. The static-field reads below resolve
		/// through it, and each read is keyed by the field name joined to its JNI type signature.
		/// </summary>
		static JniPeerMembers _members = new JniPeerMembers ("com/talratix/androidtranscoder/engine/AudioRemixer", typeof (AudioRemixer));

		internal AudioRemixer ()
		{
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioRemixer']/field[@name='DOWNMIX']"
		[Register ("DOWNMIX")]
		public static global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer? Downmix {
			get {
				// The id must spell the field name and its JNI type exactly, or the field lookup
				// fails at run time.
				const string __id = "DOWNMIX.Lcom/talratix/androidtranscoder/engine/AudioRemixer;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				// TransferLocalRef hands the local reference from the field read to the wrapper.
				// The wrapper then frees that reference, so the getter must not free it again.
				return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioRemixer']/field[@name='PASSTHROUGH']"
		[Register ("PASSTHROUGH")]
		public static global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer? Passthrough {
			get {
				const string __id = "PASSTHROUGH.Lcom/talratix/androidtranscoder/engine/AudioRemixer;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioRemixer']/field[@name='UPMIX']"
		[Register ("UPMIX")]
		public static global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer? Upmix {
			get {
				const string __id = "UPMIX.Lcom/talratix/androidtranscoder/engine/AudioRemixer;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Com.Talratix.Androidtranscoder.Engine.IAudioRemixer> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
	}
}
