namespace Talratix
{
    /// <summary>
    /// State of a video upload.
    /// </summary>
    internal enum VideoUploadStatus
    {
        None,
        Pending,
        InProgress,
        Completed,
        Failed,
        Canceled,
    }
}
