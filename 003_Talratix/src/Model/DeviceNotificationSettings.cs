/*
 * Maps a device's four notification flags (email and mobile, for access requests and for alerts)
 * between a JSON object and bool properties. The constructor reads the flags and ToJson writes
 * them back under the same key constants.
 */
using Newtonsoft.Json.Linq;
namespace Talratix.Model
{
    internal class DeviceNotificationSettings
    {
        public const string EmailAccessRequestsKey = "emailAccessRequests";
        public const string MobileAccessRequestsKey = "mobileAccessRequests";
        public const string EmailAlertsKey = "emailAlerts";
        public const string MobileAlertsKey = "mobileAlerts";

        public bool EmailAccessRequests { get; set; }
        public bool MobileAccessRequests { get; set; }
        public bool EmailAlerts { get; set; }
        public bool MobileAlerts { get; set; }

        /// <summary>
        /// Each flag is read with true as the fallback handed to BoolOrDefault. HomeDeviceDetail
        /// passes an empty object here when its settings key is missing.
        /// </summary>
        public DeviceNotificationSettings(JObject json)
        {
            EmailAccessRequests = json.BoolOrDefault(EmailAccessRequestsKey, true);
            MobileAccessRequests = json.BoolOrDefault(MobileAccessRequestsKey, true);
            EmailAlerts = json.BoolOrDefault(EmailAlertsKey, true);
            MobileAlerts = json.BoolOrDefault(MobileAlertsKey, true);
        }

        public JObject ToJson()
        {
            // Writes all four flags, including ones the JSON never set, so the result carries
            // every key the constructor reads.
            return new JObject()
            {
                [EmailAccessRequestsKey] = EmailAccessRequests,
                [MobileAccessRequestsKey] = MobileAccessRequests,
                [EmailAlertsKey] = EmailAlerts,
                [MobileAlertsKey] = MobileAlerts
            };
        }
    }
}
