namespace Talratix
{
    /// <summary>
    /// Why a video upload failed (None: it did not).
    /// </summary>
    internal enum VideoUploadErrorReason
    {
        None,
        General,
        CouldNotOpenVideo,
        InvalidAspectRatio,
        Credentials,
        Transcoding,
        Upload,
    }
}
