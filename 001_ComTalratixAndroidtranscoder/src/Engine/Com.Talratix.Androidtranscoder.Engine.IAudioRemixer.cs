using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='AudioRemixer']"
	[Register ("com/talratix/androidtranscoder/engine/AudioRemixer", "", "Com.Talratix.Androidtranscoder.Engine.IAudioRemixerInvoker")]
	public partial interface IAudioRemixer : IJavaObject, IDisposable {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='AudioRemixer']/method[@name='remix' and count(parameter)=2 and parameter[1][@type='java.nio.ShortBuffer'] and parameter[2][@type='java.nio.ShortBuffer']]"
		[Register ("remix", "(Ljava/nio/ShortBuffer;Ljava/nio/ShortBuffer;)V", "GetRemix_Ljava_nio_ShortBuffer_Ljava_nio_ShortBuffer_Handler:Com.Talratix.Androidtranscoder.Engine.IAudioRemixerInvoker, AndroidTranscoder")]
		void Remix (global::Java.Nio.ShortBuffer? p0, global::Java.Nio.ShortBuffer? p1);
	}
}
