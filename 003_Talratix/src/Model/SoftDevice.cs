/*
 * Shared constants for soft devices: protocol identifiers, release status and abandon reason
 * strings, system variable topic paths and a reset command name. Two small helpers go with them:
 * IsVisibleVersion filters by release status, and ComposeName joins a manufacturer and a model
 * into one name.
 */
using System.Collections.Generic;

namespace Talratix.Model
{
    /// <summary>
    /// 'SoftDevice's are a combination of SoftPanelDef and SoftDriverDef.
    /// They are uniquely identified by a ProtocolId.  
    /// The SoftDriverDef is what is stored in the repository and revisioned.
    /// </summary>
    internal static class SoftDevice
    {
        /// <summary>
        /// Protocol identifiers are plain strings, so any comparison against them is exact and
        /// case-sensitive.
        /// </summary>
        public const string INSTEON_PROTOCOL_ID = "com.dalvadex.insteonplm";
        public const string ZWAVE_PROTOCOL_ID = "com.dalvadex.openzwave";
        public const string DEBUG_PROTOCOL_ID = "com.dalvadex.debugext";
        public const string LAN_PROTOCOL_ID = "com.dalvadex.lan";
        public const string BLUETOOTHGATT_PROTOCOL_ID = "com.dalvadex.bluetoothgatt";
        public const string BLUETOOTHSPP_PROTOCOL_ID = "com.dalvadex.bluetoothspp";
        public const string APPANDROID_PROTOCOL_ID = "com.dalvadex.app.android";
        public const string BUILTIN_PROTOCOL_ID = "com.dalvadex.builtin";
        public const string NOTIFICATION_PROTOCOL_ID = "com.dalvadex.notification";
        public const string HUE_PROTOCOL_ID = "com.dalvadex.hue";
        public const string CONNECTOR_PROTOCOL_ID = "com.dalvadex.connector";

        /// <summary>
        /// Release status strings. IsVisibleVersion below checks for the wanted and abandoned
        /// values, and the auto-save value contains a hyphen.
        /// </summary>
        public const string RELEASE_STATUS_PRODUCTION = "production";
        public const string RELEASE_STATUS_EXPERIMENTAL = "experimental";
        public const string RELEASE_STATUS_DEVELOPMENT = "development";
        public const string RELEASE_STATUS_ABANDONED = "abandoned";
        public const string RELEASE_STATUS_AUTOSAVE = "auto-save";
        public const string RELEASE_STATUS_WANTED = "wanted";

        public const string ABANDON_REASON_MAKER_DISCARDED = "makerDiscarded";
        public const string ABANDON_REASON_VETTING_FAILED = "vettingFailed";
        public const string ABANDON_REASON_VETTING_EXPIRED = "vettingExpired";

        public const string DEVELOPMENT_VERSION = "(Development)";


        /// <summary>
        /// Each topic path has three segments: pVar, then $system, then a variable name. The status
        /// topic ends with the same name as HomeDeviceDetail.DEVICE_STATUS_KEY.
        /// </summary>
        public static readonly IReadOnlyList<string> CONNECTED_TOPIC = new List<string>() { "pVar", "$system", "connected" };
        public static readonly IReadOnlyList<string> STATUS_TOPIC = new List<string>() { "pVar", "$system", "Device Status" };
        public static readonly IReadOnlyList<string> DEBUG_TOPIC = new List<string>() { "pVar", "$system", "debug" };
        public const string CONFIG_RESET_COMMAND_NAME = "reset";

        /// <summary>
        /// Hides only the wanted and abandoned statuses. Any other value counts as visible,
        /// including production, auto-save, an unknown string, an empty string or null.
        /// </summary>
        public static bool IsVisibleVersion(string releaseStatus)
        {
            return (releaseStatus != RELEASE_STATUS_WANTED && releaseStatus != RELEASE_STATUS_ABANDONED);
        }
        /// <summary>
        /// Joins the two parts with a single space, so ("Brand", "M7") gives "Brand M7". A null
        /// part becomes empty, so (null, "M7") gives " M7".
        /// </summary>
        public static string ComposeName(string manufacturer, string model)
        {
            return manufacturer + " " + model;
        }
    }
}
