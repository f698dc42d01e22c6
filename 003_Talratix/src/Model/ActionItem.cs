/*
 * Turns one JSON action item into a typed record whose properties can only be set inside the
 * class. The constructor reads the required fields, copies optional fields only when their keys
 * are present, and then maps the API "type" string to a Kind value. Each participant is wrapped in
 * a UserHolder, and UserHolder's equality and hash feed into ActionItem's own value equality, so
 * two items built from the same JSON compare equal and hash alike. StudioVideoErrorActionItem
 * builds an item locally through the private constructor and an object initializer, taking the
 * icon from the shared data model.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Serilog;

namespace Talratix.Model
{
    class ActionItem
    {
        public const string REQUEST_SHARE_DEVICE = "requestShareDevice";
        public const string SHARE_DEVICE = "shareDevice";
        public const string SHARE_APP = "shareApp";
        public const string MAKER_DEF_AVAILABLE = "deviceDefAvailable";
        public const string MAKER_DEF_REQUESTED = "deviceDefRequested";

        public enum Kind
        {
            /// <summary>
            /// An enum field starts at its first member, so DEVICE_ACCESS_REQUEST is the value an
            /// unmapped type string leaves behind; reordering the members changes that fallback.
            /// </summary>
            DEVICE_ACCESS_REQUEST,
            DEVICE_ACCESS_PERMITTED,
            MAKER_WANTED_REQUEST,
            MAKER_WANTED_FULFILLED,
            QUESTION_ANSWERED,
            DEVICE_DEF_VETTING_SUBMITTED,
            DEVICE_DEF_VETTING_PASSED,
            DEVICE_DEF_VETTING_FAILED,
            DEVICE_DEF_VETTING_AVAILABLE,
            DEVICE_DEF_VETTING_OPEN,
            DEVICE_DEF_VETTING_VOTE_REMINDER,
            DEVICE_DEF_VETTING_FEEDBACK,
            NEW_REIVEW,
            BADGE_GRANTED,
            DEVICE_SHARE_INVITED,
            APP_SHARE_INVITED,
            REFERRAL_INVITED,
            APP_SHARE_INVITE_ACCEPTED,
            DEVICE_SHARE_INVITE_ACCEPTED,
            DEVICE_DISABLED,
            SOFTDEVICE_AVAILABLE,
            APP_VIDEO_SHOWROOM_PUBLISHED,
            APP_VIDEO_SHOWROOM_FAILED,
            APP_VIDEO_STUDIO_FAILED
        }

        /// <summary>
        /// Holds one participant of an action item, identified either by email alone or by username
        /// plus full name.
        /// </summary>
        internal class UserHolder
        {
            public String Username { get; }

            public String FullName { get; }

            public String Email { get; }

            /// <summary>
            /// Expects a non-null object. When an "email" key exists, only Email is set and
            /// Username and FullName stay null; otherwise Email stays null and the other two are
            /// read.
            /// </summary>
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

            /// <summary>
            /// Used for locally built items. The single name fills both Username and FullName, so
            /// this holder equals a JSON-built one only when that one has fullName equal to
            /// username and no email.
            /// </summary>
            public UserHolder(String username)
            {
                Username = username;
                FullName = username;
            }

            public override bool Equals(Object obj)
            {
                if (obj != null && obj is UserHolder)
                {
                    UserHolder tmp = obj as UserHolder;
                    // String == compares by value and treats two nulls as equal, so holders that
                    // carry only an email match on the email alone.
                    return Username == tmp.Username && FullName == tmp.FullName && Email == tmp.Email;
                }
                return false;
            }

            public override int GetHashCode()
            {
                // Seed 17 and multiplier 29, with a null field counting as 0; int overflow wraps
                // silently in the default unchecked context. Example: with all three fields null
                // the result is ((17*29+0)*29+0)*29+0 = 414613.
                int hash = 17;
                hash = hash * 29 + (Username == null ? 0 : Username.GetHashCode());
                hash = hash * 29 + (FullName == null ? 0 : FullName.GetHashCode());
                hash = hash * 29 + (Email == null ? 0 : Email.GetHashCode());
                return hash;
            }
        }

        public Kind Type { get; private set; }
        public UserHolder Sender { get; private set; }
        public UserHolder Receiver { get; private set; }
        /// <summary>
        /// False when "userStatus" is absent or holds any value other than 2.
        /// </summary>
        public bool UserActive { get; private set; }
        public UserHolder Owner { get; private set; }
        public String TargetName { get; private set; }
        public String PostUsername { get; private set; }
        public long PostTimestamp { get; private set; }
        public JObject Params { get; private set; }
        public String AcceptToken { get; private set; }
        public long Timestamp { get; private set; }
        public long ExpiresAt { get; private set; }

        /// <summary>
        /// Only the request kinds report as a request; notification kinds do not.
        /// </summary>
        public bool IsRequest => Type == Kind.DEVICE_ACCESS_REQUEST || Type == Kind.MAKER_WANTED_REQUEST;

        /// <summary>
        /// An email-only receiver has a null Username, so for such a receiver this is true only if
        /// the current username is also null.
        /// </summary>
        public bool IsMine => Receiver.Username == AppContext.CurrentUserUsername;

        /// <summary>
        /// Only StudioVideoErrorActionItem uses this constructor; its object initializer can reach
        /// the private setters.
        /// </summary>
        private ActionItem() { }

        public ActionItem(JObject actionItem)
        {
            // Timestamp, type and receiver are read without checking for the keys. Explicitly
            // casting a missing "timestamp" to long throws, and a missing "receiver" passes null
            // into UserHolder.
            Timestamp = (long)actionItem["timestamp"];
            string apiType = (string)actionItem["type"];
            Receiver = new UserHolder((JObject)actionItem["receiver"]);
            TargetName = (string)actionItem["targetName"];

            if (actionItem.ContainsKey("userStatus"))
            {
                // A JSON null becomes a null long?, which compares unequal to 2, so UserActive
                // stays false.
                long? status = (long?)actionItem["userStatus"];
                UserActive = status == 2;
            }
            if (actionItem.ContainsKey("expiresAt"))
            {
                // The ?? 0 makes an explicit JSON null behave the same as an absent key.
                ExpiresAt = ((long?)actionItem["expiresAt"]) ?? 0;
            }
            // Sender and Owner stay null when their keys are absent; Equals and GetHashCode both
            // allow for that.
            if (actionItem.ContainsKey("sender"))
            {
                Sender = new UserHolder((JObject)actionItem["sender"]);
            }
            if (actionItem.ContainsKey("owner"))
            {
                Owner = new UserHolder((JObject)actionItem["owner"]);
            }
            if (actionItem.ContainsKey("acceptToken"))
            {
                AcceptToken = (string)actionItem["acceptToken"];
            }
            if (actionItem.ContainsKey("postUsername"))
            {
                PostUsername = (string)actionItem["postUsername"];
            }
            if (actionItem.ContainsKey("postTimestamp"))
            {
                PostTimestamp = ((long?)actionItem["postTimestamp"]) ?? 0;
            }
            if (actionItem.ContainsKey("params"))
            {
                // The explicit cast throws if "params" holds a value that is not an object, such
                // as an array.
                Params = (JObject)actionItem["params"];
            }

            // Maps the server type to a Kind, and the names do not always match; for example,
            // "vettingUpdate" becomes DEVICE_DEF_VETTING_AVAILABLE. A null apiType falls through
            // to default.
            switch (apiType)
            {
                case "deviceShareRequested":
                    Type = Kind.DEVICE_ACCESS_REQUEST;
                    break;
                case "deviceShareRequestAccepted":
                    Type = Kind.DEVICE_ACCESS_PERMITTED;
                    break;
                case "makerWantedRequested":
                    Type = Kind.MAKER_WANTED_REQUEST;
                    break;
                case "makerWantedFulfilled":
                    Type = Kind.MAKER_WANTED_FULFILLED;
                    break;
                case "questionAnswered":
                    Type = Kind.QUESTION_ANSWERED;
                    break;
                case "vettingPassed":
                    Type = Kind.DEVICE_DEF_VETTING_PASSED;
                    break;
                case "newReview":
                    Type = Kind.NEW_REIVEW;
                    break;
                case "badgeEarned":
                    Type = Kind.BADGE_GRANTED;
                    break;
                case "deviceShareInvited":
                    Type = Kind.DEVICE_SHARE_INVITED;
                    break;
                case "appShareInvited":
                    Type = Kind.APP_SHARE_INVITED;
                    break;
                case "referralInvited":
                    Type = Kind.REFERRAL_INVITED;
                    break;
                case "appShareInviteAccepted":
                    Type = Kind.APP_SHARE_INVITE_ACCEPTED;
                    break;
                case "deviceShareInviteAccepted":
                    Type = Kind.DEVICE_SHARE_INVITE_ACCEPTED;
                    break;
                case "vettingSubmitted":
                    Type = Kind.DEVICE_DEF_VETTING_SUBMITTED;
                    break;
                case "vettingUpdate":
                    Type = Kind.DEVICE_DEF_VETTING_AVAILABLE;
                    break;
                case "vettingFailed":
                    Type = Kind.DEVICE_DEF_VETTING_FAILED;
                    break;
                case "vettingOpen":
                    Type = Kind.DEVICE_DEF_VETTING_OPEN;
                    break;
                case "vettingVoteReminder":
                    Type = Kind.DEVICE_DEF_VETTING_VOTE_REMINDER;
                    break;
                case "vettingFeedback":
                    Type = Kind.DEVICE_DEF_VETTING_FEEDBACK;
                    break;
                case "deviceDisabled":
                    Type = Kind.DEVICE_DISABLED;
                    break;
                case "softDeviceAvailable":
                    Type = Kind.SOFTDEVICE_AVAILABLE;
                    break;
                case "appVideoShowroomPublished":
                    Type = Kind.APP_VIDEO_SHOWROOM_PUBLISHED;
                    break;
                case "appVideoShowroomFailed":
                    Type = Kind.APP_VIDEO_SHOWROOM_FAILED;
                    break;
                case "appVideoStudioFailed":
                    Type = Kind.APP_VIDEO_STUDIO_FAILED;
                    break;
                default:
                    // An unknown type is only logged. Type keeps its default,
                    // DEVICE_ACCESS_REQUEST, so IsRequest reports true for such an item.
                    Log.Debug("Missed ActionItem type: " + apiType);
                    break;
            }
        }

        public override bool Equals(Object obj)
        {
            if (obj != null && obj is ActionItem)
            {
                ActionItem tmp = obj as ActionItem;
                // Object.Equals compares the nullable UserHolder references safely, and
                // JToken.DeepEquals matches Params by structure rather than by reference.
                return Type == tmp.Type &&
                        Object.Equals(Sender, tmp.Sender) &&
                        Object.Equals(Receiver, tmp.Receiver) &&
                        UserActive == tmp.UserActive &&
                        Object.Equals(Owner, tmp.Owner) &&
                        TargetName == tmp.TargetName &&
                        PostUsername == tmp.PostUsername &&
                        PostTimestamp == tmp.PostTimestamp &&
                        JToken.DeepEquals(Params, tmp.Params) &&
                        AcceptToken == tmp.AcceptToken &&
                        Timestamp == tmp.Timestamp &&
                        ExpiresAt == tmp.ExpiresAt;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Mixes the same twelve fields that Equals compares, using the 17/29 scheme from
            // UserHolder. JToken.EqualityComparer hashes Params by content, so deep-equal objects
            // produce the same hash and equal items hash alike.
            int hash = 17;
            hash = hash * 29 + Type.GetHashCode();
            hash = hash * 29 + (Sender == null ? 0 : Sender.GetHashCode());
            hash = hash * 29 + (Receiver == null ? 0 : Receiver.GetHashCode());
            hash = hash * 29 + UserActive.GetHashCode();
            hash = hash * 29 + (Owner == null ? 0 : Owner.GetHashCode());
            hash = hash * 29 + (TargetName == null ? 0 : TargetName.GetHashCode());
            hash = hash * 29 + (PostUsername == null ? 0 : PostUsername.GetHashCode());
            hash = hash * 29 + PostTimestamp.GetHashCode();
            hash = hash * 29 + (Params == null ? 0 : JToken.EqualityComparer.GetHashCode(Params));
            hash = hash * 29 + (AcceptToken == null ? 0 : AcceptToken.GetHashCode());
            hash = hash * 29 + Timestamp.GetHashCode();
            hash = hash * 29 + ExpiresAt.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Builds a local APP_VIDEO_STUDIO_FAILED item for the named app. The icon is the matching
        /// home app's cover image, or null when no home app is found. Params nests the app name and
        /// icon under "target", while Sender and Owner stay null and UserActive stays false.
        /// </summary>
        public static ActionItem StudioVideoErrorActionItem(String dAppName, String username)
        {
            String icon = null;
            HomeApp homeApp = AppContext.DataModel.GetHomeApp(dAppName, username);
            if (homeApp != null)
            {
                icon = homeApp.CoverImageUri;
            }
            return new ActionItem
            {
                Timestamp = Util.ConvertToCloudTime(DateTime.Now),
                Receiver = new UserHolder(username),
                TargetName = dAppName,
                Params = new JObject
                {
                    { "target", new JObject
                        {
                            { "name" , dAppName },
                            { "icon", icon }
                        }
                    }
                },
                Type = Kind.APP_VIDEO_STUDIO_FAILED
            };
        }
    }
}
