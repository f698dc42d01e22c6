/*
 * A read-only record of one share of a device, parsed from a JSON object. It holds the user as
 * UserPublicInfo, the share type, issue and expiration dates as longs, and an email.
 * HomeDeviceDetail builds one Share per entry of its shares array.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class Share
    {
        private const string UserKey = "user";
        private const string TypeKey = "type";
        private const string IssueDateKey = "issueDate";
        private const string ExpirationDateKey = "expirationDate";
        private const string EmailKey = "email";

        public UserPublicInfo User { get; }

        public string Type { get; }

        public long IssueDate { get; }

        public long ExpirationDate { get; }

        public string Email { get; }

        public Share(JObject json)
        {
            // The user entry is cast straight to JObject with no presence check, unlike the scalar
            // fields, which go through the helpers.
            User = new UserPublicInfo((JObject)json[UserKey]);
            Type = json.StringOrEmpty(TypeKey);
            IssueDate = json.LongOrZero(IssueDateKey);
            ExpirationDate = json.LongOrZero(ExpirationDateKey);
            Email = json.StringOrEmpty(EmailKey);
        }
    }
}
