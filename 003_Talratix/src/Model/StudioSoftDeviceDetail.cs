/*
 * Parses the full studio view of a soft device from JSON and derives flags from it. The
 * constructor first reads the scalar fields. It then builds VersionHistory from the history array,
 * noting whether any entry is in production. Next it builds PublicInfo and Attrs, falling back to
 * empty instances when their keys are absent. Attrs must exist before the config step, which uses
 * its config service name to look up that service's pVars inside SoftPanel.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	// Properties specific to a SoftDevice Item.
    internal class StudioSoftDeviceDetail
	{
        const string NameKey = "name";
        const string ProtocolIdKey = "protocolId";
        const string LastModifiedAtKey = "lastModifiedAt";
        const string LastReleaseStatusUpdatedAtKey = "lastReleaseStatusUpdatedAt";
        const string ReleaseStatusKey = "releaseStatus";
        const string IsPublishedKey = "isPublished";
        const string HasChangesKey = "hasChanges";
        const string CanResetToProdKey = "canResetToProd";
        const string VersionHistoryKey = "versionHistory";
        const string SoftPanelKey = "softPanel";
        const string AdapterKey = "adapter";
        const string PublicInfoKey = "publicInfo";
        const string CanRegenerateKey = "canRegenerate";
        const string AttrsKey = "attrs";
        const string PVarsKey = "pVars";
        const string ApiVersionKey = "apiVersion";

        public string Name { get; }

        public string ProtocolId { get; }

        public long LastModifiedAt { get; }

        public long LastReleaseStatusUpdatedAt { get; }

        public string ReleaseStatus { get; }

        public bool IsPublished { get; }

        /// <summary>
        /// True when any VersionHistory entry has release status "production"; it is set only
        /// during construction.
        /// </summary>
        public bool HasPublicVersion { get; }

        /// <summary>
        /// Renaming is allowed only while the device is neither published nor has a production
        /// version in its history.
        /// </summary>
        public bool CanChangeName
        {
            get { return !IsPublished && !HasPublicVersion; }
        }

        public bool HasChanges { get; }

        public bool CanResetToProd { get; }

        /// <summary>
        /// Never null: an absent versionHistory key yields an empty list, which makes HasVersions
        /// false.
        /// </summary>
        public IReadOnlyList<StudioDeviceHistoryItem> VersionHistory { get; }

        public JObject SoftPanel { get; }

        public JObject Adapter { get; }

        public StudioSoftDevicePublicInfo PublicInfo { get; }

        public bool CanRegenerate { get; }

        public SoftDeviceAttrs Attrs { get; private set; }

        /// <summary>
        /// HasConfig, ConfigServiceName and ConfigPVars are set only when the config lookup in the
        /// constructor succeeds; otherwise they stay false and null.
        /// </summary>
        public bool HasConfig { get; private set; }

        public string ConfigServiceName { get; private set; }

        public JObject ConfigPVars { get; private set; }

        public int ApiVersion { get; }

        public bool HasVersions
        {
            get { return VersionHistory.Count > 0; }
        }

        public StudioSoftDeviceDetail(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            ProtocolId = json.StringOrEmpty(ProtocolIdKey);
            LastModifiedAt = json.LongOrZero(LastModifiedAtKey);
            LastReleaseStatusUpdatedAt = json.LongOrZero(LastReleaseStatusUpdatedAtKey);
            ReleaseStatus = json.StringOrEmpty(ReleaseStatusKey);
            IsPublished = json.BoolOrDefault(IsPublishedKey, false);
            HasChanges = json.BoolOrDefault(HasChangesKey, false);
            CanResetToProd = json.BoolOrDefault(CanResetToProdKey, false);
            var tmp = new List<StudioDeviceHistoryItem>();
            if (json[VersionHistoryKey] != null)
            {
                // Each history element is cast to JObject, so every element must be a JSON object.
                foreach (JObject history in (JArray)json[VersionHistoryKey])
                {
                    var item = new StudioDeviceHistoryItem(history);
                    if (item.ReleaseStatus == "production")
                    {
                        HasPublicVersion = true;
                    }
                    tmp.Add(item);
                }
            }
            VersionHistory = tmp;
            SoftPanel = (JObject)json[SoftPanelKey];
            Adapter = (JObject)json[AdapterKey];
            // A missing publicInfo falls back to the empty instance, which has an empty Version
            // and IconScale 1.0, rather than passing null to the throwing constructor.
            if (json[PublicInfoKey] != null)
            {
                PublicInfo = new StudioSoftDevicePublicInfo((JObject)json[PublicInfoKey]);
            }
            else
            {
                PublicInfo = new StudioSoftDevicePublicInfo();
            }
            CanRegenerate = json.BoolOrDefault(CanRegenerateKey, false);
            if (json[AttrsKey] != null)
            {
                Attrs = new SoftDeviceAttrs(ProtocolId, (JObject)json[AttrsKey]);
            }
            else
            {
                Attrs = new SoftDeviceAttrs(ProtocolId);
            }
            // The checks run left to right and stop at the first failure. This tests SoftPanel for
            // null before it is indexed and confirms each level before the next one. HasConfig
            // then depends on Util.ServiceIsEmptyOrHidden returning false for the pVars.
            if (Attrs.IsConfigService && SoftPanel != null && SoftPanel[Attrs.ConfigService] != null && SoftPanel[Attrs.ConfigService][PVarsKey] != null)
            {
                ConfigServiceName = Attrs.ConfigService;
                ConfigPVars = (JObject)SoftPanel[ConfigServiceName][PVarsKey];
				HasConfig = !Util.ServiceIsEmptyOrHidden(ConfigPVars);
            }
            this.ApiVersion = json.IntOrZero(ApiVersionKey);
        }
    }
}
