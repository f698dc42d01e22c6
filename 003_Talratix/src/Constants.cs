/*
 * Holds the app's fixed values in one static class with nested static classes by topic: timing
 * intervals, the system service name, lock types, showroom list keys, upload size limits, platform
 * tags, cloud error names, app and device status strings, and the keys and file names used by the
 * local store. Most members are compile-time constants. A few are static properties or a static
 * field, so their values are read at run time instead.
 */
using Android.Content;
using System.Linq;
using static Android.Provider.Settings;
using AlertDialog = Android.App.AlertDialog;

namespace Talratix
{
    static class Constants
    {
        /// <summary>
        /// 60000 milliseconds is one minute between timestamp updates.
        /// </summary>
        public const int TIMESTAMP_UPDATE_INTERVAL_MS = 60000;
        /// <summary>
        /// 30000 milliseconds gives a device 30 seconds to connect.
        /// </summary>
        public const int DEVICE_CONNECTION_TIMEOUT_MS = 30000;
        /// <summary>
        /// Starts with SYSTEM_SERVICE_INDICATOR's "$", which is a property rather than a const, so
        /// it cannot be used in a switch case or another constant expression.
        /// </summary>
        public const string SYSTEM_SERVICE = "$system";
        public static string SYSTEM_SERVICE_INDICATOR { get; } = "$";
        /// <summary>
        /// 17.0 / 4.5 evaluates to about 3.78 and is computed once when the class is initialized.
        /// </summary>
        public static double DASHBOARD_CARD_ASPECT_RATIO { get; } = 17.0 / 4.5;


        //Cloud's default customizable value configurator
        public static string SERVICE_CUSTOMIZABLE_VALUES = "default";

        //Lock type; presently not configurable or exported
        public const string LOCK_TYPE_SHARED = "shared";
        /// <summary>
        /// Exclusive counterpart of the shared lock type above; both are plain strings, so a
        /// misspelled literal elsewhere would not be caught by the compiler.
        /// </summary>
        public const string LOCK_TYPE_EXCLUSIVE = "exclusive";

        //Showroom lists we care about
        public const string SHOWROOM_TRENDING_APPS = "trendingAppDefs";
        /// <summary>
        /// Showroom list keys are mostly camel-case identifiers; SHOWROOM_RELATED_APPS instead
        /// holds a display-style category name with a space.
        /// </summary>
        public const string SHOWROOM_TRENDING_DEVICES = "trendingDeviceDefs";
        public const string SHOWROOM_DEVICE_APPS = "deviceDefAppDefs"; //apps built for a device definition
        public const string SHOWROOM_SIMILAR_APPS = "similarAppDefs"; //Apps similar to that specified
        public const string SHOWROOM_CATEGORY_APPS = "categoryAppDefs"; //apps in a category
        public const string SHOWROOM_CATEGORY_DEVICES = "categoryDeviceDefs"; //Devices in a category
        public const string SHOWROOM_RELATED_APPS = "Recommended DApps"; //Recommended category in Rapid
        public const string SHOWROOM_DEVICE_DEF_CONTRIBUTORS = "deviceDefContributors"; //Contributors to a device def
        public const string SHOWROOM_USER_PUBLISHED_APPS = "userAppDefs"; //Published apps from a user
        public const string SHOWROOM_USER_PUBLISHED_DEVICE_DEFS = "userDeviceDefs"; //Published device defs from a user

        /// <summary>
        /// Unlike the camel-case list keys above, these two use lower-case hyphenated values.
        /// </summary>
        public const string SHOWROOM_INNOVATION_CIRCLE = "innovation-circle";
        public const string SHOWROOM_INTERDEVICE_DAPPS = "interdevice-dapps";

        //Images
        //The rule about uploading images is that they have to be less than
        //1024x1024 and/or less than 1 MB in size
        public const ulong MAX_CLOUD_IMAGE_HEIGHT = 1024;
        /// <summary>
        /// Width shares the 1024-pixel bound with height, so a square image may be at most
        /// 1024x1024.
        /// </summary>
        public const ulong MAX_CLOUD_IMAGE_WIDTH = 1024;
        /// <summary>
        /// 1024 * 1024 = 1,048,576 bytes. The ulong type means a signed long file length must be
        /// cast before comparing.
        /// </summary>
        public const ulong MAX_CLOUD_IMAGE_SIZE = 1024 * 1024;

        //Podmine files
        public const ulong MAX_CLOUD_FILE_SIZE = 4 * 1024 * 1024;

        /// <summary>
        /// Platform tags are matched as exact strings, including the slash in the Windows tag.
        /// </summary>
        public const string PLATFORM_TYPE_WIN10 = "PC/Win10";
        public const string PLATFORM_TYPE_ANDROID = "Android";
        public const string PLATFORM_TYPE_IOS = "iOS";

        /// <summary>
        /// Badge icon names are display-style strings, and three of them contain spaces.
        /// </summary>
        internal static class UserProfile
        {
            public const string CREATOR_BADGE_ICON_NAME = "Creator";
            public const string MAKER_BADGE_ICON_NAME = "Maker";
            public const string EARLY_ACCESS_BADGE_ICON_NAME = "Early Access";
            public const string INNOVATOR_BADGE_ICON_NAME = "Innovation Circle";
            public const string PIONEER_CLUB_BADGE_ICON_NAME = "Pioneer Club";
        }

        /// <summary>
        /// Each value is a const string, so callers can match an error name in a switch statement.
        /// </summary>
        internal static class ErrorName
        {
            public const string NOT_FOUND_ERROR = "NotFoundError";
            public const string SERVICE_UNAVAILABLE = "ServiceUnavailable";
            public const string SYSTEM_BUSY = "SystemBusy";
            public const string DEVICE_DEF_IN_USE = "DevDeviceDefInUse";
            public const string EMAIL_EXISTS = "EmailAddressAlreadyExists";
            public const string USER_EXISTS = "UserAlreadyExists";
            public const string USERNAME_EXISTS = "UsernameAlreadyExists";
            public const string INVALID_LOGIN = "InvalidLogin";
            public const string NAME_EXISTS = "NameAlreadyExists";
            public const string DEVICE_OWNED = "DeviceOwned";
            public const string DEVICE_LOCKED = "DeviceLocked"; // if app is in running, stopping, starting.
            public const string DEVICE_LOCKED_CANNOT_CHANGE_LINKS = "DeviceLockedCannotChangeAppDeviceLinks"; // if the link failed
            /// <summary>
            /// The bridge names below share a "Bridge" prefix and follow the device errors.
            /// </summary>
            public const string DEVICE_UNREACHABLE = "DeviceUnreachable";
            public const string DEVICE_ACTION_FAILED = "DeviceActionFailed";
            public const string ACTION_ITEM_EXPIRED = "ActionItemExpired";
            public const string APP_STILL_RUNNING = "AppStillRunning";
            public const string APP_STILL_SHARED = "AppStillShared";
            public const string SOFT_DEVICE_STILL_SHARED = "SoftDeviceStillShared";
            public const string APP_SHARE_ONLY_OWNED_DEVICES = "AppShareOnlyWithOwnedDevices";
            public const string SESSION_INVALID = "SessionInvalid";
            public const string UPGRADE_REQUIRED = "UpgradeRequired";
            public const string NAME_ALREADY_PUBLISHED = "NameAlreadyPublished";
            public const string UNQUALIFIED_TO_VOTE = "UnqualifiedToVote";
            public const string VERIFICATION_CODE_INVALID = "VerificationCodeInvalid";
            public const string NEW_USER_AGREEMENT = "NewUserAgreement";
            public const string RESERVE_ONLY_ONE = "ReserveOnlyOne";
            public const string REQUEST_RESERVED = "AlreadyReserved";
            public const string REQUEST_FULFILLED = "AlreadyFulfilled";
            public const string REQUEST_FAILED = "RequestFailed";
            public const string COMPILE_FAILED = "CompileFailed";
            public const string PANEL_COMMAND_FAILED = "PanelCommandFailed";
            public const string APP_START_FAILED = "AppStartFailed";
            public const string INVALID_VIDEO_ASPECT_RATIO = "InvalidVideoAspectRatio";

            public const string BRIDGE_UNREACHABLE = "BridgeUnreachable";
            public const string BRIDGE_CONTROLLER = "BridgeController";
            public const string BRIDGE_CONTROLLER_UNSUPPORTED = "BridgeControllerUnsupported";
            public const string BRIDGE_CONTROLLER_DISCONNECTED = "BridgeControllerDisconnected";
            public const string BRIDGE_DEVICE = "BridgeDevice";
            public const string BRIDGE_PROTOCOL_UNSUPPORTED = "BridgeProtocolUnsupported";
            public const string BRIDGE_PERMISSION_DENIED = "BridgePermissionDenied";
            public const string BRIDGE_HUEBRIDGE_LINK_NOT_PRESSED = "BridgeHueBridgeLinkNotPressed";
            public const string BRIDGE_HUEBRIDGE_NOT_FOUND = "BridgeHueBridgeNotFound";
            public const string BRIDGE_HUEBRIDGE_AUTH = "BridgeHueBridgeAuth";
            public const string BRIDGE_HUEBRIDGE_FW_VERSION = "BridgeHueBridgeFWVersion";
            public const string BRIDGE_BLUETOOTHGATT_WINDOWS_HANG = "BridgeBluetoothGattWindowsHang";
            public const string BRIDGE_INVALID_ARGS_ERROR = "BridgeInvalidArgsError";
            public const string BRIDGE_INVALID_OPERATION_ERROR = "BridgeInvalidOperationError";
            public const string BRIDGE_INTERNAL_ERROR = "BridgeInternalError";
        }

        /// <summary>
        /// Release statuses and run statuses are separate string sets. The publish statuses are
        /// ints: 0 is published and 1 is hidden.
        /// </summary>
        internal static class App
        {
            public const string RELEASE_STATUS_DEVELOPMENT = "development";
            public const string RELEASE_STATUS_PRODUCTION = "production";
            public const string RELEASE_STATUS_AUTOSAVE = "auto-save";

            public const string STATUS_STARTED = "started";
            public const string STATUS_STOPPED = "stopped";
            public const string STATUS_STARTING = "starting";
            public const string STATUS_STOPPING = "stopping";
            /// <summary>
            /// A key name rather than a status value; it sits beside the four run statuses
            /// STATUS_STARTED through STATUS_STOPPING.
            /// </summary>
            public const string STATUS_KEY = "status";
            public const int PUBLISH_STATUS_PUBLISHED = 0;
            public const int PUBLISH_STATUS_HIDDEN = 1;
        }

        internal static class Showroom
        {
            /// <summary>
            /// Default page size of 20 for showroom previews. The two limits below clamp specific
            /// lists further, to 3 and 6.
            /// </summary>
            public const int ITEM_PREVIEW_BATCH_SIZE = 20;

            //Similar app suggestions are clamped to the first N results
            public const int SIMILAR_APPS_ITEM_PREVIEW_BATCH_SIZE = 3;

            //Recommended app suggestions are clamped to the first N results
            public const int RECOMMENDED_APPS_ITEM_PREVIEW_BATCH_SIZE = 6;
            /// <summary>
            /// Composite format string whose {0} placeholder receives an app identifier through
            /// string.Format.
            /// </summary>
            public const string ANDROID_BASE_URL = "https://play.google.com/store/apps/details?id={0}";
        }

        internal static class Device
        {
            /// <summary>
            /// Device connection states as display strings.
            /// </summary>
            public const string CONNECTED_STATUS = "Connected";
            public const string DISCONNECTED_STATUS = "Disconnected";
        }

        internal static class LocalStoreConstants
        {
            /// <summary>
            /// Keys for entries in the local store file named by
            /// LocalStoreFileNames.LOCAL_STORE_FILE_NAME.
            /// </summary>
            public const string DATA_FORMAT = "DATA_FORMAT";
            public const string ACCESS_TOKEN = "ACCESS_TOKEN";
            /// <summary>
            /// Two separate keys for session certificate data: one for PFX bytes and one for the
            /// certificate chain.
            /// </summary>
            public const string SESSION_PFX_BYTES = "SESSION_PFX_BYTES";
            public const string SESSION_CRT_CHAIN = "SESSION_CRT_CHAIN";
            public const string SESSION_ID = "SESSION_ID";
            /// <summary>
            /// There are separate keys for general and QA recent searches, so the two lists are
            /// stored apart.
            /// </summary>
            public const string RECENT_SEARCHES_JSON_KEY = "RECENT_SEARCHES_JSON_KEY";
            public const string RECENT_QA_SEARCHES_JSON_KEY = "RECENT_QA_SEARCHES_JSON_KEY";
            public const string USER_EMAIL = "USER_EMAIL";
            public const string USERNAME = "USERNAME";
        }

        internal static class LocalStoreFileNames
        {
            /// <summary>
            /// Name of the local store file without an extension, unlike the JSON debug file below.
            /// </summary>
            public const string LOCAL_STORE_FILE_NAME = "local_store";
            public const string LOGIN_DEBUG_FILE_NAME = "login_debug.json";
            /// <summary>
            /// The leading underscore lets this suffix be appended to a prefix to form a per-prefix
            /// JSON file name.
            /// </summary>
            public const string RECENT_SEARCHES_FILE_NAME_SUFFIX = "_recent_searches.json";
        }

    }
}
