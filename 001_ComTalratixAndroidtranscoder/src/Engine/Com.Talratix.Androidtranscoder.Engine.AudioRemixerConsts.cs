/*
 * Keeps the older AudioRemixerConsts name usable. It adds nothing to AudioRemixer, and its private
 * constructor stops any other type from creating or deriving from it, so callers only reach the
 * inherited static properties.
 */
using System;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/class[@name='AudioRemixer']"
	[global::Android.Runtime.Register ("com/talratix/androidtranscoder/engine/AudioRemixer", DoNotGenerateAcw=true)]
	[global::System.Obsolete ("Use the 'AudioRemixer' type. This type will be removed in a future release.")]
	public abstract class AudioRemixerConsts : global::Com.Talratix.Androidtranscoder.Engine.AudioRemixer {
		private AudioRemixerConsts ()
		{
		}
	}
}
