/*
 * Parses the full detail of a home device from one JSON object into read-only properties. These
 * are the name, the soft panel definition tied to its config service, the protocol id and owner,
 * the available, current and historical versions, the shares, notification settings, bridge list
 * and API version. Optional arrays and the settings object fall back to empty lists or a
 * default-built object when their keys are missing, while the current version and owner are cast
 * with no presence check. The class also holds SysVarsDef, a shared definition of system
 * variables, the static VersionComparison for x.y.z strings, and the nested BoundApp type for
 * Json.NET.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class HomeDeviceDetail
    {
        public const string BRIDGE_NAME_KEY = "bridgeName";
        public const string LOCK_KEY = "lock";
        public const string DEVICE_STATUS_KEY = "Device Status";
        public const string PRIVATE_VERSION_INDICATOR = "Development";

        private const string NameKey = "name";
        private const string SoftPanelKey = "softPanel";
        private const string ConfigServiceKey = "configService";
        private const string ProtocolIdKey = "protocolId";
        private const string AutoDiscoverableKey = "isAutoDiscoverable";
        private const string OwnerKey = "owner";
        private const string AvailableVersionsKey = "availableVersions";
        private const string CurrentVersionKey = "currentVersion";
        private const string VersionHistoryKey = "versionHistory";
        private const string SharesKey = "shares";
        private const string NotificationsSettingsKey = "notificationSettings";
        private const string BridgesKey = "bridges";
        private const string ApiVersionKey = "apiVersion";

        /// <summary>
        /// A shared static definition of the $system variables, built once from a JSON literal with
        /// a null hub service id. Its three entries use the same names as BRIDGE_NAME_KEY,
        /// DEVICE_STATUS_KEY and LOCK_KEY.
        /// </summary>
        public static SoftPanelDef SysVarsDef = new SoftPanelDef(JObject.Parse(@"{'$system':{'pVars':{'bridgeName':{'name':'User Preferred Bridge','type':'integer','access':'r','advanced':true},'Device Status':{'type':'object','access':'r','elements':{'value':{'type':'string','access':'r','enum':['Disconnected','Connected']},'connectionId':{'type':'integer','access':'r'}}},'lock':{'name':'Lock Status','type':'object','access':'r','advanced':true,'elements':{'status':{'type':'string','enum':['unlocked','locked']},'type':{'type':'string','enum':[null,'exclusive','shared']}}}}}}"), null);

        public string Name { get; }

        /// <summary>
        /// Computed on every read from Name and the owner's username and full name, so it
        /// dereferences Owner each time.
        /// </summary>
        public string DisplayName => Util.GetHomeDisplayName(this.Name, this.Owner.Username, this.Owner.FullName);

        public SoftPanelDef SoftPanel { get; }

        public string ProtocolId { get; }

        public UserPublicInfo Owner { get; }

        public List<DeviceVersion> AvailableVersions { get; }

        public DeviceVersion CurrentVersion { get; }

        public List<DeviceVersion> VersionHistory { get; }

        public List<Share> Shares { get; }

        public DeviceNotificationSettings NotificationSettings { get; }

        public List<string> Bridges { get; }

        public int ApiVersion { get; }

        public HomeDeviceDetail(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            // Json.NET's explicit string conversion gives null when configService is absent, and
            // that null is what SoftPanelDef receives as the hub service id.
            string hubServiceId = (string)json[ConfigServiceKey];
            SoftPanel = new SoftPanelDef((JObject)json[SoftPanelKey], hubServiceId);
            ProtocolId = json.StringOrEmpty(ProtocolIdKey);
            Owner = new UserPublicInfo((JObject)json[OwnerKey]);

            // Each optional array starts as an empty list and is filled only when its key is
            // present. Every element is cast to JObject, so a non-object entry throws
            // InvalidCastException.
            AvailableVersions = new List<DeviceVersion>();
            if (json[AvailableVersionsKey] != null)
            {
                foreach (JToken jtok in (JArray)json[AvailableVersionsKey])
                {
                    AvailableVersions.Add(new DeviceVersion((JObject)jtok));
                }
            }
            // There is no presence check here, so a missing currentVersion key passes null into
            // DeviceVersion's constructor.
            CurrentVersion = new DeviceVersion((JObject)json[CurrentVersionKey]);

            VersionHistory = new List<DeviceVersion>();
            if (json[VersionHistoryKey] != null)
            {
                foreach (JToken jtok in (JArray)json[VersionHistoryKey])
                {
                    VersionHistory.Add(new DeviceVersion((JObject)jtok));
                }
            }

            Shares = new List<Share>();
            if (json[SharesKey] != null)
            {
                foreach (JToken jtok in (JArray)json[SharesKey])
                {
                    Shares.Add(new Share((JObject)jtok));
                }
            }

            // Missing settings are built from an empty object, so NotificationSettings is assigned
            // either way and takes whatever defaults DeviceNotificationSettings supplies.
            if (json[NotificationsSettingsKey] != null)
            {
                NotificationSettings = new DeviceNotificationSettings((JObject)json[NotificationsSettingsKey]);
            }
            else
            {
                NotificationSettings = new DeviceNotificationSettings(new JObject());
            }

            // Json.NET converts the bridges token to a list of strings. When the key is absent,
            // Bridges is a new empty list.
            if (json[BridgesKey] != null)
            {
                Bridges = json[BridgesKey].ToObject<List<string>>();
            }
            else
            {
                Bridges = new List<string>();
            }

            ApiVersion = json.IntOrZero(ApiVersionKey);
        }

        //Returns 1 if first greater than second, 0 if equal, -1 if second is greater.
        //throws exception if input string is not correct format, e.g. x.y.z with only ints.
        public static int VersionComparison(string first, string second)
        {
            // Example: "1.10.0" against "1.9.3" splits into three parts each. The majors tie at 1,
            // then minor 10 beats 9, so the method returns 1. Text comparison would order these
            // two the other way.
            var vf = first.Split('.');
            var vs = second.Split('.');

            if (vf.Length != 3 || vs.Length != 3) { throw new Exception("Invalid version string format, must be 'x.y.z'"); }

            int majf = int.Parse(vf[0]); //throws exception if conversion error
            int majs = int.Parse(vs[0]);
            int minf = int.Parse(vf[1]);
            int mins = int.Parse(vs[1]);
            int patf = int.Parse(vf[2]);
            int pats = int.Parse(vs[2]);

            if (majf > majs) { return 1; }
            if (majs > majf) { return -1; }
            if (minf > mins) { return 1; }
            if (mins > minf) { return -1; }
            if (patf > pats) { return 1; }
            if (pats > patf) { return -1; }
            return 0;
        }

        /// <summary>
        /// Pairs an app name with its owner's name. The attribute makes Json.NET use this
        /// constructor and match the JSON properties name and ownerName to its parameters, so
        /// AppName comes from name.
        /// </summary>
        internal class BoundApp
        {
            public string AppName { get; }
            public string OwnerName { get; }

            [Newtonsoft.Json.JsonConstructor]
            public BoundApp(string name, string ownerName)
            {
                AppName = name;
                OwnerName = ownerName;
            }
        }
    }
}
