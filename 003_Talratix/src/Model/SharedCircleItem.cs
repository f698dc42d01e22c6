/*
 * Models one item shared within a circle, read from JSON through the key constants, which are
 * public so other code can use the same names. The Type string drives two derived flags. The
 * hardware id is kept as a raw object with a separate presence flag.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class SharedCircleItem
    {
        public const string NameKey = "name";
        public const string OwnerNameKey = "ownerName";
        public const string IconKey = "iconURI";
        public const string CoverImageURIKey = "coverImageURI";
        public const string TypeKey = "type";
        public const string ExpiresAtKey = "expirationDate";
        public const string SharedByMeKey = "sharedByMe";
        public const string SharedAtKey = "issueDate";
        public const string HwIdKey = "hwId";

        // Ex: 'Circle Import'
        [JsonProperty(NameKey)]
        public string Name { get; }

        // Ex: jdoe - can be empty
        [JsonProperty(OwnerNameKey)]
        public string OwnerUsername { get; }

        // Url, can be empty
        public string Icon { get; }

        // May be empty
        public string CoverImageURI { get; }

        /// <summary>
        /// Compared against fixed strings by Pending and IsInvite below.
        /// </summary>
        public string Type { get; }

        // The timestamp this will expire
        public long ExpiresAt { get; }

        public bool SharedByMe { get; }

        // The timestamp this was shared
        public long IssueDate { get; }

        // The hardware id of the loaded software device
        public JObject HwId { get; }

        public bool HasHwId { get; }

        // Is this pending install / acceptance
        public bool Pending
        {
            get 
            { 
                // deviceShareRequested counts as pending but not as an invite, so a pending item
                // that is not an invite is a request; any other type, the empty string included,
                // is neither.
                return Type == "deviceShareInvited" || 
                       Type == "deviceShareRequested" ||
                       Type == "appShareInvited";
            }
        }

        // Is this an invitation
        public bool IsInvite
        {
            get
            {
                return Type == "deviceShareInvited" || Type == "appShareInvited";
            }
        }

        public SharedCircleItem(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            OwnerUsername = json.StringOrEmpty(OwnerNameKey);
            Icon = json.StringOrEmpty(IconKey);
            CoverImageURI = json.StringOrEmpty(CoverImageURIKey);
            Type = json.StringOrEmpty(TypeKey);
            ExpiresAt = json.LongOrZero(ExpiresAtKey);
            SharedByMe = json.BoolOrDefault(SharedByMeKey, false);
            IssueDate = json.LongOrZero(SharedAtKey);

            // A missing hwId yields an empty object rather than null, so HwId can be passed on
            // without a null check, while HasHwId records whether the key was present in the
            // reply.
            if (json[HwIdKey] == null)
            {
                HwId = new JObject();
                HasHwId = false;
            } 
            else
            {
                HwId = json[HwIdKey] as JObject;
                HasHwId = true;
            }
        }
    }
}
