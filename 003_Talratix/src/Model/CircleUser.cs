/*
 * Wraps a circle member read from JSON: an email plus, when the reply carries a user entry, that
 * user's public profile.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class CircleUser
    {
        private const string EmailKey = "email";
        private const string UserKey = "user";

        public string Email { get; }

        public UserPublicInfo User { get; }

        public CircleUser(JObject json)
        {
            Email = json.StringOrEmpty(EmailKey);
            // Without a user key, User stays null, so callers must check it before use.
            if (json[UserKey] != null)
            {
                User = new UserPublicInfo(json[UserKey] as JObject);
            }
        }
    }
}
