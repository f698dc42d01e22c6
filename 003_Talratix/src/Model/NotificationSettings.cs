/*
 * Groups fourteen notification categories, each a NotificationSetting with an email flag and a
 * mobile flag. Every property starts as a setting built from an empty object, the constructor
 * swaps in a parsed setting for each key the JSON contains, and ToJson writes all fourteen back.
 * Because ToJson always emits every key, passing its output to the constructor rebuilds each
 * category from JSON rather than from defaults. The properties are get-only, so a category's
 * object is fixed after construction and changes go through its Email and Mobile setters.
 */
namespace Talratix.Model
{
    using Newtonsoft.Json.Linq;

    internal class NotificationSettings
    {
        /// <summary>
        /// The constructor reads with these keys and ToJson writes with them, so renaming one
        /// changes the JSON format in both directions.
        /// </summary>
        public const string AppAlertsKey = "appAlerts";
        public const string AppSharedKey = "appShared";
        public const string BadgeGrantedKey = "badgeGranted";
        public const string DeviceAlertsKey = "deviceAlerts";
        public const string DeviceAccessKey = "deviceAccess";
        public const string DeviceOwnershipKey = "deviceOwnership";
        public const string FeaturedKey = "featured";
        public const string MakerWantedKey = "makerWanted";
        public const string NewAppsKey = "newApps";
        public const string NewDevicesKey = "newDevices";
        public const string NewMakerWantedKey = "newMakerWanted";
        public const string NewReviewKey = "newReview";
        public const string PublishingKey = "publishing";
        public const string QuestionAnsweredKey = "questionAnswered";

        /// <summary>
        /// Each initializer runs before the constructor body, so a category absent from the JSON
        /// keeps this default object.
        /// </summary>
        public NotificationSetting AppAlerts { get; } = new NotificationSetting(new JObject());
        public NotificationSetting AppShared { get; } = new NotificationSetting(new JObject());
        public NotificationSetting BadgeGranted { get; } = new NotificationSetting(new JObject());
        public NotificationSetting DeviceAlerts { get; } = new NotificationSetting(new JObject());
        public NotificationSetting DeviceAccess { get; } = new NotificationSetting(new JObject());
        public NotificationSetting DeviceOwnership { get; } = new NotificationSetting(new JObject());
        public NotificationSetting Featured { get; } = new NotificationSetting(new JObject());
        public NotificationSetting MakerWanted { get; } = new NotificationSetting(new JObject());
        public NotificationSetting NewApps { get; } = new NotificationSetting(new JObject());
        public NotificationSetting NewDevices { get; } = new NotificationSetting(new JObject());
        public NotificationSetting NewMakerWanted { get; } = new NotificationSetting(new JObject());
        public NotificationSetting NewReview { get; } = new NotificationSetting(new JObject());
        public NotificationSetting Publishing { get; } = new NotificationSetting(new JObject());
        public NotificationSetting QuestionAnswered { get; } = new NotificationSetting(new JObject());

        /// <summary>
        /// A category whose key is missing keeps its default setting, with both flags on as for a
        /// missing flag.
        /// </summary>
        public NotificationSettings(JObject json)
        {
            // The indexer returns null only for an absent key; a present key must hold an object,
            // because an explicit JSON null or any other value fails the cast.
            if (json[AppAlertsKey] != null)
            {
                // Example: {"featured":{"email":false}} replaces Featured with email off and
                // mobile at its default of true, while the other thirteen categories keep their
                // initial settings.
                AppAlerts = new NotificationSetting((JObject)json[AppAlertsKey]);
            }
            if (json[AppSharedKey] != null)
            {
                AppShared = new NotificationSetting((JObject)json[AppSharedKey]);
            }
            if (json[BadgeGrantedKey] != null)
            {
                BadgeGranted = new NotificationSetting((JObject)json[BadgeGrantedKey]);
            }
            if (json[DeviceAlertsKey] != null)
            {
                DeviceAlerts = new NotificationSetting((JObject)json[DeviceAlertsKey]);
            }
            if (json[DeviceAccessKey] != null)
            {
                DeviceAccess = new NotificationSetting((JObject)json[DeviceAccessKey]);
            }
            if (json[DeviceOwnershipKey] != null)
            {
                DeviceOwnership = new NotificationSetting((JObject)json[DeviceOwnershipKey]);
            }
            if (json[FeaturedKey] != null)
            {
                Featured = new NotificationSetting((JObject)json[FeaturedKey]);
            }
            if (json[MakerWantedKey] != null)
            {
                MakerWanted = new NotificationSetting((JObject)json[MakerWantedKey]);
            }
            if (json[NewAppsKey] != null)
            {
                NewApps = new NotificationSetting((JObject)json[NewAppsKey]);
            }
            if (json[NewDevicesKey] != null)
            {
                NewDevices = new NotificationSetting((JObject)json[NewDevicesKey]);
            }
            if (json[NewMakerWantedKey] != null)
            {
                NewMakerWanted = new NotificationSetting((JObject)json[NewMakerWantedKey]);
            }
            if (json[NewReviewKey] != null)
            {
                NewReview = new NotificationSetting((JObject)json[NewReviewKey]);
            }
            if (json[PublishingKey] != null)
            {
                Publishing = new NotificationSetting((JObject)json[PublishingKey]);
            }
            if (json[QuestionAnsweredKey] != null)
            {
                QuestionAnswered = new NotificationSetting((JObject)json[QuestionAnsweredKey]);
            }
        }

        /// <summary>
        /// ToJson writes every category, a missing one with its default setting.
        /// </summary>
        public JObject ToJson()
        {
            // Adding a category means adding a key, a property, a constructor check and an entry
            // here; a category missing from this list is dropped on write.
            var json = new JObject
            {
                [AppAlertsKey] = AppAlerts.ToJson(),
                [AppSharedKey] = AppShared.ToJson(),
                [BadgeGrantedKey] = BadgeGranted.ToJson(),
                [DeviceAlertsKey] = DeviceAlerts.ToJson(),
                [DeviceAccessKey] = DeviceAccess.ToJson(),
                [DeviceOwnershipKey] = DeviceOwnership.ToJson(),
                [FeaturedKey] = Featured.ToJson(),
                [MakerWantedKey] = MakerWanted.ToJson(),
                [NewAppsKey] = NewApps.ToJson(),
                [NewDevicesKey] = NewDevices.ToJson(),
                [NewMakerWantedKey] = NewMakerWanted.ToJson(),
                [NewReviewKey] = NewReview.ToJson(),
                [PublishingKey] = Publishing.ToJson(),
                [QuestionAnsweredKey] = QuestionAnswered.ToJson()
            };

            return json;
        }
    }
}
