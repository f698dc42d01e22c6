using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Format {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talratix.androidtranscoder.format']/interface[@name='MediaFormatStrategy']"
	[Register ("com/talratix/androidtranscoder/format/MediaFormatStrategy", "", "")]
	public partial interface IMediaFormatStrategy : IJavaObject, IDisposable {
	}
}
