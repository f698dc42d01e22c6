using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix
{
    /// <summary>
    /// The video uploads of this session, at most one started upload per app name. The platform
    /// subclass makes the upload from the picked input (file, stream or platform handle).
    /// </summary>
    abstract class VideoUploadPool
    {
        private readonly Dictionary<string, VideoUpload> uploads = new Dictionary<string, VideoUpload>();

        public abstract Task<VideoUploadCreateResult> CreateUploadAsync(string dAppName, object input, CancellationToken ctoken);

        /// <summary>
        /// The started upload for the app, or null.
        /// </summary>
        public VideoUpload GetUpload(string dAppName)
        {
            lock (uploads)
                return uploads.TryGetValue(dAppName, out var upload) ? upload : null;
        }

        /// <summary>
        /// Starts the upload in place of any earlier one for the same app, which is cancelled.
        /// </summary>
        public async Task<bool> StartUploadAsync(VideoUpload upload)
        {
            VideoUpload previous;
            lock (uploads)
            {
                uploads.TryGetValue(upload.DAppName, out previous);
                uploads[upload.DAppName] = upload;
            }
            if (previous != null && previous != upload)
                previous.Cancel();
            return await upload.StartAsync();
        }

        public void CancelUpload(VideoUpload upload)
        {
            lock (uploads)
            {
                if (GetUpload(upload.DAppName) == upload)
                    uploads.Remove(upload.DAppName);
            }
            upload.Cancel();
        }

        public void CancelAllUploads()
        {
            VideoUpload[] all;
            lock (uploads)
            {
                all = uploads.Values.ToArray();
                uploads.Clear();
            }
            foreach (var upload in all)
                upload.Cancel();
        }
    }
}
