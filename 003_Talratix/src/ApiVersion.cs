using System;

namespace Talratix
{
    /// <summary>Version of App and SoftDevice controlled by this code.</summary>
    /// <remarks>To be bumped when making a breaking change.</remarks>
    internal static class ApiVersion
    {
        /// <summary>Version of this App.</summary>
        public const int DApp = 3;

        /// <summary>Version of SoftDevice implemented by this App.</summary>
        public const int SoftDevice = 3;

        /// <summary>Is given version supported by the App.</summary>
        public static bool IsSupportedDAppApiVersion(int version)
        {
            // Any version up to and including DApp is accepted, so older callers still pass and
            // only newer ones are refused.
            return version <= DApp;
        }

        /// <summary>Is given version supported by the App as a SoftDevice.</summary>
        public static bool IsSupportedSoftDeviceApiVersion(int version)
        {
            // Same rule as above: versions at or below SoftDevice are accepted, higher ones are
            // refused.
            return version <= SoftDevice;
        }
    }
}
