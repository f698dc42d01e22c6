/*
 * Parses a pre-publish check for a studio app. It reads two lists of binding names, those needing
 * an upgrade and those needing a publish, plus flags for use of a vetting soft device and a
 * pending video upload. NeedsUpgrade combines the two lists into one answer.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioAppPrePublish
    {
        private const string BindingsNeedingUpgradeKey = "bindingsNeedingUpgrade";
        private const string BindingsNeedingPublishKey = "bindingsNeedingPublish";
        private const string UsesVettingSoftDeviceKey = "usesVettingSoftDevice";
        private const string VideoUploadPendingKey = "videoUploadPending";

        public List<string> BindingsNeedingUpgrade { get; }

        public List<string> BindingsNeedingPublish { get; }

        public bool UsesVettingSoftDevice { get; }

        public bool VideoUploadPending { get; }

        /// <summary>
        /// True if either list has any entry; for example, one binding needing publish and none
        /// needing upgrade gives true. The constructor assigns both lists on every path that does
        /// not throw.
        /// </summary>
        public bool NeedsUpgrade => BindingsNeedingPublish.Count > 0 || BindingsNeedingUpgrade.Count > 0;

        public StudioAppPrePublish(JObject json)
        {
            // A present key must hold an array, since the cast throws otherwise, and an absent key
            // gives an empty list. The bindingsNeedingPublish key below follows the same rule.
            if (json[BindingsNeedingUpgradeKey] != null)
            {
                var arr = (JArray)json[BindingsNeedingUpgradeKey];
                BindingsNeedingUpgrade = arr.ToObject<List<string>>();
            }
            else
            {
                BindingsNeedingUpgrade = new List<string>();
            }
            if (json[BindingsNeedingPublishKey] != null)
            {
                var arr = (JArray)json[BindingsNeedingPublishKey];
                BindingsNeedingPublish = arr.ToObject<List<string>>();
            }
            else
            {
                BindingsNeedingPublish = new List<string>();
            }

            UsesVettingSoftDevice = json.BoolOrDefault(UsesVettingSoftDeviceKey, false);
            VideoUploadPending = json.BoolOrDefault(VideoUploadPendingKey, false);
        }
    }
}
