namespace Talratix.Droid.Common
{
    /// <summary>
    /// Picks the ring drawn with a device's icon from the icon's URI.
    /// </summary>
    internal static class DefaultAvatarHelper
    {
        /// <summary>
        /// An icon URI carries no health state, so every icon gets the neutral ring.
        /// </summary>
        public static int GetRingResIdFromIconUri(string iconUri)
        {
            return Resource.Mipmap.dashboard_ring_neutral_64dp;
        }
    }
}
