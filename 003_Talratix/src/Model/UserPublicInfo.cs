/*
 * Models a user's public profile read from JSON, including counts, published showroom lists and
 * five badges. The constructor reads every field through default-giving helpers. A badge counts as
 * held when its key is present, and its timestamp is converted from cloud time. GetCopyForEdit and
 * ToJson form the edit path: the copy carries the editable fields, and ToJson writes only full
 * name, icon source and bio. The nested Converter lets Json.NET build instances through the
 * JObject constructor.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// Json.NET uses the nested Converter whenever it deserializes this type, including when it is
    /// nested inside other objects.
    /// </summary>
    [JsonConverter(typeof(Converter))]
    class UserPublicInfo
    {
        private const string UsernameKey = "username";
        private const string FullNameKey = "fullName";
        private const string IconURIKey = "iconURI";
        private const string IconSourceURIKey = "iconSourceURI";
        private const string BadgesKey = "badges";
        private const string BioKey = "bio";
        private const string ShareLinkKey = "shareLink";
        private const string DevicesAddedKey = "devicesAdded";
        private const string AppsAddedKey = "appsAdded";
        private const string MakerWantedFulfilledKey = "makerWantedFulfilled";
        private const string AppsPublishedForDevicesKey = "appsPublishedForDevices";
        private const string PublishedAppsKey = "publishedApps";
        private const string PublishedDevicesKey = "publishedDevices";
        private const string PublishedAppCountKey = "publishedAppCount";
        private const string PublishedSoftDeviceCountKey = "publishedSoftDeviceCount";

        // ReSharper disable InconsistentNaming
        private const string CreatorBadgeKey = "creator";
        private const string MakerBadgeKey = "maker";
        private const string EarlyAccessBadgeKey = "earlyAccess";
        private const string InnovatorBadgeKey = "innovator";
        private const string PioneerClubBadgeKey = "pioneerClub";
        // ReSharper restore InconsistentNaming

        public string Username { get; set; }
        public string FullName { get; set; }
        public string Bio { get; set; }

        public string IconURI { get; set; }
        public string IconSourceURI { get; set; }

        /// <summary>
        /// Only an empty string is passed as the email part.
        /// </summary>
        public string DisplayName => Util.GetPublicUserDisplayName(FullName, "");

        public string ShareLink { get; }
        public long DevicesAdded { get; }
        public long AppsAdded { get; }
        public long MakerWantedFulfilled { get; }
        public long AppsPublishedForDevices { get; }

        /// <summary>
        /// Each is null unless the JSON contains the matching key.
        /// </summary>
        public ShowroomList PublishedApps { get; }
        public ShowroomList PublishedDevices { get; }
        public long PublishedAppCount { get; }
        public long PublishedSoftDeviceCount { get; }

        public bool IsCreator { get; }
        public DateTime CreatorTimestamp { get; }

        public bool IsMaker { get; }
        public DateTime MakerTimestamp { get; }

        public bool IsEarlyAccess { get; }
        public DateTime EarlyAccessTimestamp { get; }

        public bool IsInnovator { get; }
        public DateTime InnovatorTimestamp { get; }

        public bool IsPioneerClub { get; }
        public DateTime PioneerClubTimestamp { get; }

        /// <summary>
        /// True when the source object had no properties at all, e.g. {}.
        /// </summary>
        public bool IsEmpty { get; }

        public UserPublicInfo(JObject json)
        {
            // A null input throws here, while {} is accepted and only sets IsEmpty.
            if (json == null) throw new ArgumentNullException(nameof(json));

            IsEmpty = !json.HasValues;

            // Every badge timestamp starts at the construction time, so an absent badge reports
            // "now" rather than DateTime.MinValue; check the matching Is flag before using a
            // timestamp.
            var now = DateTime.Now;
            CreatorTimestamp = now;
            MakerTimestamp = now;
            EarlyAccessTimestamp = now;
            InnovatorTimestamp = now;
            PioneerClubTimestamp = now;

            Username = json.StringOrEmpty(UsernameKey);
            FullName = json.StringOrEmpty(FullNameKey);
            // Bio uses StringOrDefault, while the other strings use StringOrEmpty.
            Bio = json.StringOrDefault(BioKey);
            IconURI = json.StringOrEmpty(IconURIKey);
            IconSourceURI = json.StringOrEmpty(IconSourceURIKey);
            ShareLink = json.StringOrEmpty(ShareLinkKey);

            DevicesAdded = json.LongOrZero(DevicesAddedKey);
            AppsAdded = json.LongOrZero(AppsAddedKey);
            MakerWantedFulfilled = json.LongOrZero(MakerWantedFulfilledKey);
            AppsPublishedForDevices = json.LongOrZero(AppsPublishedForDevicesKey);

            if (json.ContainsKey(PublishedAppsKey))
            {
                PublishedApps = new ShowroomList((JObject)json[PublishedAppsKey]);
            }

            if (json.ContainsKey(PublishedDevicesKey))
            {
                PublishedDevices = new ShowroomList((JObject)json[PublishedDevicesKey]);
            }

            PublishedAppCount = json.LongOrZero(PublishedAppCountKey);
            PublishedSoftDeviceCount = json.LongOrZero(PublishedSoftDeviceCountKey);

            // Each badge value is cast to long as cloud time; a present key sets the flag and
            // replaces the default timestamp.
            if (json[BadgesKey] != null)
            {
                var badges = (JObject)json[BadgesKey];

                if (badges[CreatorBadgeKey] != null)
                {
                    IsCreator = true;
                    CreatorTimestamp = Util.ConvertFromCloudTime((long)badges[CreatorBadgeKey]);
                }

                if (badges[MakerBadgeKey] != null)
                {
                    IsMaker = true;
                    MakerTimestamp = Util.ConvertFromCloudTime((long)badges[MakerBadgeKey]);
                }

                if (badges[EarlyAccessBadgeKey] != null)
                {
                    IsEarlyAccess = true;
                    EarlyAccessTimestamp = Util.ConvertFromCloudTime((long)badges[EarlyAccessBadgeKey]);
                }

                if (badges[InnovatorBadgeKey] != null)
                {
                    IsInnovator = true;
                    InnovatorTimestamp = Util.ConvertFromCloudTime((long)badges[InnovatorBadgeKey]);
                }

                if (badges[PioneerClubBadgeKey] != null)
                {
                    IsPioneerClub = true;
                    PioneerClubTimestamp = Util.ConvertFromCloudTime((long)badges[PioneerClubBadgeKey]);
                }
            }
        }

        /// <summary>
        /// Used by GetCopyForEdit. Instances made this way skip all parsing, so counts, flags and
        /// lists keep their type defaults, and badge timestamps are DateTime.MinValue.
        /// </summary>
        private UserPublicInfo() { }

        /// <summary>
        /// Copies only username, bio, full name and icon URI. IconSourceURI is not copied, so
        /// ToJson on a copy writes a null for it unless the caller sets it.
        /// </summary>
        public UserPublicInfo GetCopyForEdit()
        {
            return new UserPublicInfo
            {
                Username = Username,
                Bio = Bio,
                FullName = FullName,
                IconURI = IconURI
            };
        }

        
        /// <summary>
        /// Writes only the editable fields; username and IconURI are left out.
        /// </summary>
        public JObject ToJson()
        {
            return new JObject
            {
                [FullNameKey] = FullName,
                [IconSourceURIKey] = IconSourceURI,
                [BioKey] = Bio
            };
        }

        

        private class Converter : JsonConverter {
            /// <summary>
            /// Claims only the exact UserPublicInfo type.
            /// </summary>
            public override bool CanConvert(Type objectType) {
                return objectType == typeof(UserPublicInfo);
            }

            /// <summary>
            /// Loads the current token as a JObject and parses it through the public constructor;
            /// existingValue is ignored.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                return new UserPublicInfo(JObject.Load(reader));
            }

            /// <summary>
            /// With CanWrite false, Json.NET does not call WriteJson and serializes the object with
            /// its default handling instead.
            /// </summary>
            public override bool CanWrite { get; } = false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
                throw new NotImplementedException();
            }
        }
    }
}
