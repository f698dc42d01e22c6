namespace Talratix
{
    /// <summary>
    /// Where the device-definition editor shows its preview.
    /// </summary>
    internal enum DdePreviewTarget
    {
        SoftPanel,
    }
}
