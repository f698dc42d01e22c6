/*
 * Result of PrepareOutputAsync: output width, height and rotation on success, or an error reason
 * with all three set to zero. InitAsync checks ErrorReason first and passes the dimensions on only
 * when it is None.
 */
namespace Talratix
{
    class VideoUploadPrepareResult
    {
        public uint Width { get; }
        public uint Height { get; }
        public int Rotation { get; }
        public VideoUploadErrorReason ErrorReason { get; }

        public VideoUploadPrepareResult(uint width, uint height, int rotation)
        {
            Width = width;
            Height = height;
            Rotation = rotation;
            ErrorReason = VideoUploadErrorReason.None;
        }

        public VideoUploadPrepareResult(VideoUploadErrorReason reason)
        {
            Width = 0;
            Height = 0;
            Rotation = 0;
            ErrorReason = reason;
        }
    }
}
