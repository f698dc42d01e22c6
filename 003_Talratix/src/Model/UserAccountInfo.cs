/*
 * Holds a user's account information read from JSON and writes it back with ToJson under the same
 * keys. Email and time zone go through StringOrEmpty, while phone goes through StringOrDefault. A
 * nested UserAccountInfoSettings is always created.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    class UserAccountInfo
    {
        public const string EmailKey = "email";
        public const string PhoneKey = "phone";
        public const string TimeZoneKey = "timeZone";
        public const string SettingsKey = "settings";

        public string Email { get; set; }
        public string Phone { get; set; }
        public string UserTimeZone { get; set; }
        public UserAccountInfoSettings Settings { get; set; }

        public UserAccountInfo(JObject json)
        {
            Email = json.StringOrEmpty(EmailKey);
            Phone = json.StringOrDefault(PhoneKey);
            UserTimeZone = json.StringOrEmpty(TimeZoneKey);

            // Without a settings key an empty JObject is passed, so Settings is non-null after
            // construction and ToJson can call Settings.ToJson.
            if (json.ContainsKey(SettingsKey))
            {
                Settings = new UserAccountInfoSettings((JObject)json[SettingsKey]);
            } else {
                Settings = new UserAccountInfoSettings(new JObject());
            }

        }

        public JObject ToJson()
        {
            return new JObject()
            {
                [EmailKey] = Email,
                [PhoneKey] = Phone,
                [TimeZoneKey] = UserTimeZone,
                [SettingsKey] = Settings.ToJson()
            };
        }

    }
}
