using System.Threading;
using System.Threading.Tasks;
using Android.App;

namespace Talratix.Droid.Common.Video
{
    /// <summary>
    /// Makes uploads from the content URI (as a string) that the video picker returned.
    /// </summary>
    internal class AndroidVideoUploadPool : VideoUploadPool
    {
        private readonly Application _app;
        private long _lastId;

        public AndroidVideoUploadPool(Application app)
        {
            _app = app;
        }

        public override async Task<VideoUploadCreateResult> CreateUploadAsync(string dAppName, object input, CancellationToken ctoken)
        {
            var upload = new AndroidVideoUpload(_app, dAppName, Interlocked.Increment(ref _lastId), Android.Net.Uri.Parse(input.ToString()));
            // InitAsync reads the video and fetches the upload credential; on failure the upload
            // holds the reason.
            return await upload.InitAsync(ctoken)
                ? new VideoUploadCreateResult(upload)
                : new VideoUploadCreateResult(upload.ErrorReason);
        }
    }
}
