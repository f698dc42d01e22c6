namespace Talratix.Model
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Per-category notification choices, each holding an email flag and a mobile flag.
    /// </summary>
    internal class NotificationSettings
    {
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

        public NotificationSetting AppAlerts { get; }
        public NotificationSetting AppShared { get; }
        public NotificationSetting BadgeGranted { get; }
        public NotificationSetting DeviceAlerts { get; }
        public NotificationSetting DeviceAccess { get; }
        public NotificationSetting DeviceOwnership { get; }
        public NotificationSetting Featured { get; }
        public NotificationSetting MakerWanted { get; }
        public NotificationSetting NewApps { get; }
        public NotificationSetting NewDevices { get; }
        public NotificationSetting NewMakerWanted { get; }
        public NotificationSetting NewReview { get; }
        public NotificationSetting Publishing { get; }
        public NotificationSetting QuestionAnswered { get; }

        /// <summary>
        /// A category whose key is missing leaves its property null instead of getting a default
        /// setting.
        /// </summary>
        public NotificationSettings(JObject json)
        {
            // A value under a key that is not a JSON object makes the cast throw.
            if (json[AppAlertsKey] != null)
            {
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
        /// ToJson calls ToJson on every category, so all fourteen properties must be non-null
        /// before it is called.
        /// </summary>
        public JObject ToJson()
        {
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
