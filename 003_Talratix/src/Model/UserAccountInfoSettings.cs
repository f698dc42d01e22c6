/*
 * Wraps the settings object, holding the promotional NotificationSetting and serializing it back
 * under the same key.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    class UserAccountInfoSettings
    {
        public const string PromotionalKey = "promotional";

        public NotificationSetting Promotional { get; set; }

        public UserAccountInfoSettings(JObject json)
        {
            // Without the key an empty JObject is passed, so Promotional is never null after
            // construction.
            if (json[PromotionalKey] != null)
            {
                Promotional = new NotificationSetting((JObject)json[PromotionalKey]);
            }
            else
            {
                Promotional = new NotificationSetting(new JObject());
            }
        }

        public JObject ToJson()
        {
            return new JObject()
            {
                [PromotionalKey] = Promotional.ToJson()
            };
        }

    }
}
