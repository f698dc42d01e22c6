/*
 * Turns one activity-feed entry, given as a JObject, into a read-only Activity. The constructor
 * reads the timestamp, alert flag, order and the optional model and data objects. It then derives
 * the subject's name, icon and object kind (device or app process) and wraps the owner, actor and
 * target users in UserHolder. Last, it maps the type string to a Kind value. Only the timestamp is
 * kept raw: LocalTimestamp converts it on first read and caches the result, and every other
 * property is assigned only in the constructor.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    class Activity
    {
        /// <summary>
        /// UNKNOWN is the first member, so it is also the enum's default value; the constructor's
        /// switch falls back to it for any type string it does not list.
        /// </summary>
        public enum Kind
        {
            UNKNOWN,
            DEVICE_ADDED,
            DEVICE_SHARE_INVITED,
            DEVICE_SHARE_INVITE_EXPIRED,
            DEVICE_SHARE_INVITE_ACCEPTED,
            DEVICE_SHARE_REQUESTED,
            DEVICE_SHARE_REQUEST_ACCEPTED,
            DEVICE_REMOVED,
            DEVICE_ERROR,
            DEVICE_UPDATED,
            DEVICE_HEALTH,
            DEVICE_ALERT,
            SOFT_PANEL_SET_PVAR,
            SOFT_PANEL_SET_PVAR_ERROR,
            SOFT_PANEL_EXEC_CMD,
            SOFT_PANEL_EXEC_CMD_ERROR,
            APP_ADDED,
            APP_SHARE_INVITED,
            APP_SHARE_INVITE_EXPIRED,
            APP_SHARE_INVITE_ACCEPTED,
            APP_REMOVED,
            APP_STARTED,
            APP_STOPPED,
            APP_UPDATED,
            APP_HEALTH,
            APP_NOTIFY,
            APP_NOTIFY_DISABLED,
            APP_ALERT,
            APP_ALERT_DISABLED,
            APP_DEVICE_LOCK_REQUIRED_ERROR,
            APP_LOST_PERMIT_ERROR,
            APP_GET_PVAR_ERROR,
            APP_SET_PVAR_ERROR,
            APP_EXEC_CMD_ERROR,
            DEVICE_CONNECTED,
            DEVICE_DISCONNECTED,
            ACTIVITY_LAST_SEEN,

        }

        /// <summary>
        /// Reads one user object in one of two shapes: if it has an "email" key, only Email is
        /// filled and the constructor returns early, leaving Username and FullName null; otherwise
        /// Username and FullName are read and Email stays null.
        /// </summary>
        internal class UserHolder
        {
            public string Username { get; }
            public string FullName { get; }
            public string Email { get; }

            /// <summary>
            /// Both parts go to Util.GetPublicUserDisplayName, and either may be null depending on
            /// which shape was parsed.
            /// </summary>
            public string DisplayName => Util.GetPublicUserDisplayName(FullName, Email);

            public UserHolder(JObject json)
            {
                if (json.ContainsKey("email"))
                {
                    Email = (string)json["email"];
                    return;
                }
                Username = (string)json["username"];
                FullName = (string)json["fullName"];
            }
        }

        /// <summary>
        /// Set only by the switch at the end of the constructor, which is why the setter is
        /// private.
        /// </summary>
        public Kind Type { get; private set; }

        public string Name { get; }
        public bool Alert { get; }

        public UserHolder Actor { get; }
        public UserHolder Target { get; }
        public UserHolder Owner { get; }

        /// <summary>
        /// These are true only when the matching JSON field was present and passed the non-empty
        /// test; Actor and Target come from data, Owner from model.
        /// </summary>
        public bool HasActor => Actor != null;
        public bool HasTarget => Target != null;
        public bool HasOwner => Owner != null;

        /// <summary>
        /// Both read model.type and are mutually exclusive; both are false when model is missing or
        /// its type is anything else.
        /// </summary>
        public bool IsObjectDevice { get; }
        public bool IsObjectAppProcess { get; }

        public string IconUrl { get; }

        public JObject Data { get; }

        /// <summary>
        /// Raw cloud time as sent; DateTime.MinValue in localTimestamp marks "not yet converted".
        /// </summary>
        private long timestamp;
        private DateTime localTimestamp = DateTime.MinValue;

        public DateTime LocalTimestamp
        {
            get
            {
                // On the first read this calls Util.ConvertFromCloudTime, and later reads return
                // the cached value.
                if (localTimestamp == DateTime.MinValue)
                {
                    localTimestamp = Util.ConvertFromCloudTime(timestamp);
                }
                return localTimestamp;
            }
        }

        /// <summary>
        /// Read through the LongOrZero extension on the activity object.
        /// </summary>
        public long Order { get; }


        public Activity(JObject activity)
        {
            var type = (string)activity["type"];
            // Casting to long? or bool? gives null for a missing key, so the Util helpers decide
            // the fallback value.
            timestamp = Util.LongOrZero((long?)activity["timestamp"]);
            Alert = Util.BoolOrFalse((bool?)activity["alert"]);

            // Both are optional in the payload; a null model leaves Name, IconUrl and Owner unset.
            var model = (JObject)activity["model"];
            Data = (JObject)activity["data"];

            IsObjectDevice = (string)model?["type"] == "device";
            IsObjectAppProcess = (string)model?["type"] == "appProcess";

            if (model != null)
            {
                Name = (string)model["name"];

                // A present coverImageURI wins over icon. An explicit JSON null still counts as
                // present, because the indexer returns a null JValue rather than C# null, so
                // IconUrl becomes null without falling back to icon.
                if (model["coverImageURI"] != null)
                {
                    IconUrl = (string)model["coverImageURI"];
                } else {
                    IconUrl = (string)model["icon"];
                }
                
                // Owner is built only when Util.IsNullOrEmpty returns false for the token;
                // otherwise HasOwner stays false.
                if (!Util.IsNullOrEmpty(model?["owner"]))
                {
                    Owner = new UserHolder((JObject)model["owner"]);
                }
            }

            Order = activity.LongOrZero("order");

            // Target and actor live under data, not model, and each uses the same non-empty test
            // as owner.
            if (Data != null)
            {
                if (!Util.IsNullOrEmpty(Data["target"]))
                {
                    Target = new UserHolder((JObject)Data["target"]);
                }

                if (!Util.IsNullOrEmpty(Data["actor"]))
                {
                    Actor = new UserHolder((JObject)Data["actor"]);
                }
            }

            // Runs after all fields are read, so the appAdded branch can override Name and
            // IconUrl. A null type string matches no case and lands in default.
            switch (type)
            {
                case "deviceAdded":
                    Type = Kind.DEVICE_ADDED;
                    break;
                case "deviceShareInvited":
                    Type = Kind.DEVICE_SHARE_INVITED;
                    break;
                case "deviceShareInviteExpired":
                    Type = Kind.DEVICE_SHARE_INVITE_EXPIRED;
                    break;
                case "deviceShareInviteAccepted":
                    Type = Kind.DEVICE_SHARE_INVITE_ACCEPTED;
                    break;
                case "deviceShareRequested":
                    Type = Kind.DEVICE_SHARE_REQUESTED;
                    break;
                case "deviceShareRequestAccepted":
                    Type = Kind.DEVICE_SHARE_REQUEST_ACCEPTED;
                    break;
                case "deviceRemoved":
                    Type = Kind.DEVICE_REMOVED;
                    break;
                case "deviceError":
                    Type = Kind.DEVICE_ERROR;
                    break;
                case "deviceUpdated":
                    Type = Kind.DEVICE_UPDATED;
                    break;
                case "deviceHealth":
                    Type = Kind.DEVICE_HEALTH;
                    break;
                case "deviceAlert":
                    Type = Kind.DEVICE_ALERT;
                    break;
                case "userSoftPanelSetPVar":
                    Type = Kind.SOFT_PANEL_SET_PVAR;
                    break;
                case "userSoftPanelSetPVarError":
                    Type = Kind.SOFT_PANEL_SET_PVAR_ERROR;
                    break;
                case "userSoftPanelExecuteCmd":
                    Type = Kind.SOFT_PANEL_EXEC_CMD;
                    break;
                case "userSoftPanelExecuteCmdError":
                    Type = Kind.SOFT_PANEL_EXEC_CMD_ERROR;
                    break;
                // Re-reads the name and always takes icon, ignoring coverImageURI, so IconUrl
                // holds the icon field here even when a cover image exists.
                case "appAdded":
                    Type = Kind.APP_ADDED;
                    Name = (string)model["name"];
                    IconUrl = (string)model["icon"];
                    break;
                case "appShareInvited":
                    Type = Kind.APP_SHARE_INVITED;
                    break;
                case "appShareInviteExpired":
                    Type = Kind.APP_SHARE_INVITE_EXPIRED;
                    break;
                case "appShareInviteAccepted":
                    Type = Kind.APP_SHARE_INVITE_ACCEPTED;
                    break;
                case "appRemoved":
                    Type = Kind.APP_REMOVED;
                    break;
                case "appStarted":
                    Type = Kind.APP_STARTED;
                    break;
                case "appStopped":
                    Type = Kind.APP_STOPPED;
                    break;
                case "appUpdated":
                    Type = Kind.APP_UPDATED;
                    break;
                case "appHealth":
                    Type = Kind.APP_HEALTH;
                    break;
                // Two wire names, appNotify and appMsg, map to the same Kind.
                case "appNotify":
                case "appMsg":
                    Type = Kind.APP_NOTIFY;
                    break;
                case "appNotifyDisabled":
                    Type = Kind.APP_NOTIFY_DISABLED;
                    break;
                case "appAlert":
                    Type = Kind.APP_ALERT;
                    break;
                case "appAlertDisabled":
                    Type = Kind.APP_ALERT_DISABLED;
                    break;
                case "appDeviceLockRequiredError":
                    Type = Kind.APP_DEVICE_LOCK_REQUIRED_ERROR;
                    break;
                case "appLostPermitError":
                    Type = Kind.APP_LOST_PERMIT_ERROR;
                    break;
                case "appSoftPanelGetPVarError":
                    Type = Kind.APP_GET_PVAR_ERROR;
                    break;
                case "appSoftPanelSetPVarError":
                    Type = Kind.APP_SET_PVAR_ERROR;
                    break;
                case "appSoftPanelExecuteCmdError":
                    Type = Kind.APP_EXEC_CMD_ERROR;
                    break;
                case "deviceConnected":
                    Type = Kind.DEVICE_CONNECTED;
                    break;
                case "deviceDisconnected":
                    Type = Kind.DEVICE_DISCONNECTED;
                    break;
                case "activityLastSeen":
                    Type = Kind.ACTIVITY_LAST_SEEN;
                    break;
                // An unlisted type is passed with its raw string to DebugAlert.Fail, then Type is
                // set to UNKNOWN.
                default:
                    DebugAlert.Fail($"Missed case: {type}");
                    Type = Kind.UNKNOWN;
                    break;
            }
        }
    }
}
