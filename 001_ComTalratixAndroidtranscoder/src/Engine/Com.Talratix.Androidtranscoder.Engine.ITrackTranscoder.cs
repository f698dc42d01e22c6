using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Talratix.Androidtranscoder.Engine {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']"
	[Register ("com/talratix/androidtranscoder/engine/TrackTranscoder", "", "Com.Talratix.Androidtranscoder.Engine.ITrackTranscoderInvoker")]
	public partial interface ITrackTranscoder : IJavaObject, IDisposable {
		global::Android.Media.MediaFormat? DeterminedFormat {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']/method[@name='getDeterminedFormat' and count(parameter)=0]"
			[Register ("getDeterminedFormat", "()Landroid/media/MediaFormat;", "GetGetDeterminedFormatHandler:Com.Talratix.Androidtranscoder.Engine.ITrackTranscoderInvoker, AndroidTranscoder")] get;
		}

		bool IsFinished {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']/method[@name='isFinished' and count(parameter)=0]"
			[Register ("isFinished", "()Z", "GetIsFinishedHandler:Com.Talratix.Androidtranscoder.Engine.ITrackTranscoderInvoker, AndroidTranscoder")] get;
		}

		long WrittenPresentationTimeUs {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']/method[@name='getWrittenPresentationTimeUs' and count(parameter)=0]"
			[Register ("getWrittenPresentationTimeUs", "()J", "GetGetWrittenPresentationTimeUsHandler:Com.Talratix.Androidtranscoder.Engine.ITrackTranscoderInvoker, AndroidTranscoder")] get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']/method[@name='release' and count(parameter)=0]"
		[Register ("release", "()V", "GetReleaseHandler:Com.Talratix.Androidtranscoder.Engine.ITrackTranscoderInvoker, AndroidTranscoder")]
		void Release ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']/method[@name='setup' and count(parameter)=0]"
		[Register ("setup", "()V", "GetSetupHandler:Com.Talratix.Androidtranscoder.Engine.ITrackTranscoderInvoker, AndroidTranscoder")]
		void Setup ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.talratix.androidtranscoder.engine']/interface[@name='TrackTranscoder']/method[@name='stepPipeline' and count(parameter)=0]"
		[Register ("stepPipeline", "()Z", "GetStepPipelineHandler:Com.Talratix.Androidtranscoder.Engine.ITrackTranscoderInvoker, AndroidTranscoder")]
		bool StepPipeline ();
	}
}
