using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// A member of the user's circle: the user (absent for someone invited by email who has no
    /// account), and the devices and apps shared with or by them.
    /// </summary>
    internal class CircleUserDetail
    {
        private const string UserKey = "user";
        private const string EmailKey = "email";
        private const string IsAnonymousKey = "isAnonymous";
        private const string IsActiveKey = "isActive";
        private const string CreatedAtKey = "createdAt";
        private const string DevicesKey = "devices";
        private const string AppsKey = "apps";

        public UserPublicInfo User { get; }
        public string Email { get; }
        public bool IsAnonymous { get; }
        public bool IsActive { get; }
        public long CreatedAt { get; }
        public List<SharedCircleItem> Devices { get; }
        public List<SharedCircleItem> Apps { get; }

        public CircleUserDetail(JObject json)
        {
            if (json[UserKey] is JObject user)
                User = new UserPublicInfo(user);
            Email = json.StringOrEmpty(EmailKey);
            IsAnonymous = json.BoolOrDefault(IsAnonymousKey, false);
            IsActive = json.BoolOrDefault(IsActiveKey, false);
            CreatedAt = json.LongOrZero(CreatedAtKey);
            Devices = (json[DevicesKey] as JArray)?.OfType<JObject>().Select(j => new SharedCircleItem(j)).ToList();
            Apps = (json[AppsKey] as JArray)?.OfType<JObject>().Select(j => new SharedCircleItem(j)).ToList();
        }

        /// <summary>
        /// A member is matched by username when one is given, otherwise by email.
        /// </summary>
        public bool Matches(string email, string username)
        {
            if (!string.IsNullOrEmpty(username))
                return User?.Username == username;
            return !string.IsNullOrEmpty(email) && string.Equals(Email, email, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
