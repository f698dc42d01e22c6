namespace Talratix.Droid
{
    /// <summary>
    /// Request codes of the activities the app starts for a result.
    /// </summary>
    internal static class ActivityCodes
    {
        public const int RequestCodeGalleryImagePickedForImageResource = 1;
    }
}
