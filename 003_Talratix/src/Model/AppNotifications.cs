/*
 * Holds two notification flags, email and mobile, read from JSON with true passed as the default
 * for each and written back under the same keys by ToJson.
 */
namespace Talratix.Model
{
    using Newtonsoft.Json.Linq;

    internal class AppNotifications
    {
        private const string EmailAlertsKey = "emailAlerts";
        private const string MobileAlertsKey = "mobileAlerts";

        public bool EmailAlerts { get; set; }
        public bool MobileAlerts { get; set; }

        public AppNotifications(JObject json)
        {
            EmailAlerts = json.BoolOrDefault(EmailAlertsKey, true);
            MobileAlerts = json.BoolOrDefault(MobileAlertsKey, true);
        }

        public JObject ToJson()
        {
            // Both keys are always written, so a value read back from this output keeps the flags
            // that were set.
            var json = new JObject
            {
                [EmailAlertsKey] = EmailAlerts,
                [MobileAlertsKey] = MobileAlerts
            };

            return json;
        }
    }
}
