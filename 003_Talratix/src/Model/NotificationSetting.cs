/*
 * One notification category's email and mobile flags, read from JSON with true passed as each
 * default and written back under the same two keys.
 */
namespace Talratix.Model
{
    using Newtonsoft.Json.Linq;

    internal class NotificationSetting
    {
        public const string EmailKey = "email";
        public const string MobileKey = "mobile";

        public bool Email { get; set; }
        public bool Mobile { get; set; }

        public NotificationSetting(JObject json)
        {
            Email = json.BoolOrDefault(EmailKey, true);
            Mobile = json.BoolOrDefault(MobileKey, true);
        }

        public JObject ToJson()
        {
            // Both keys are always written.
            var json = new JObject
            {
                [EmailKey] = Email,
                [MobileKey] = Mobile
            };

            return json;
        }
    }
}
