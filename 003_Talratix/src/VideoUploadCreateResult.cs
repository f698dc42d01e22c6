/*
 * Outcome of creating an upload: either the created VideoUpload with no error, or an error reason
 * with Upload left null.
 */
namespace Talratix
{
    class VideoUploadCreateResult
    {
        public VideoUpload Upload { get; }
        public VideoUploadErrorReason ErrorReason { get; }

        public VideoUploadCreateResult(VideoUpload upload)
        {
            Upload = upload;
            ErrorReason = VideoUploadErrorReason.None;
        }

        public VideoUploadCreateResult(VideoUploadErrorReason reason)
        {
            ErrorReason = reason;
        }
    }
}
