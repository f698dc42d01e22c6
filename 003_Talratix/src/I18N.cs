using Android.Util;

namespace Talratix
{
    /// <summary>
    /// Helper functions to access application's internationalization resources.
    /// </summary>
    internal static partial class I18N
    {
        /// <summary>
        /// Both helpers forward to the platform app, so AppContext.Initialize must have run before
        /// any resource lookup.
        /// </summary>
        public static string Format(object key, params object[] paramList)
        {
            return AppContext.PlatformApp.Format(key, paramList);
        }

        public static string String(object key)
        {
            return AppContext.PlatformApp.String(key);
        }
    }
}
