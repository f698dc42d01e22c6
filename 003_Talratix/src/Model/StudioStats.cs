/*
 * Parses a studio statistics payload from JSON. StudioStats reads the totals as longs and turns
 * the appStats and deviceStats arrays into read-only lists of StudioAppStats and
 * StudioDeviceStats. Each of those reads its own entry's name, image URIs, counts and last update
 * time. Missing arrays give empty lists, so both lists are never null.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioStats
    {
        const string AppCreatedCountKey = "appCreatedCount";
        const string AppPublishedCountKey = "appPublishedCount";
        const string AppAddCountKey = "appAddCount";
        const string DeviceCreatedCountKey = "deviceCreatedCount";
        const string DevicePublishedCountKey = "devicePublishedCount";
        const string DeviceWantedFulfilledCountKey = "deviceWantedFulfilledCount";
        const string AppsPublishedForDevicesKey = "appsPublishedForDevices";
        const string DeviceAddCountKey = "deviceAddCount";
        const string AppStatsKey = "appStats";
        const string DeviceStatsKey = "deviceStats";

        public long AppCreatedCount { get; }
        public long AppPublishedCount { get; }
        public long AppAddCount { get; }
        public long DeviceCreatedCount { get; }
        public long DevicePublishedCount { get; }
        public long DeviceWantedFulfilledCount { get; }
        /// <summary>
        /// Read from the appsPublishedForDevices key, which, unlike the property name, has no Count
        /// suffix.
        /// </summary>
        public long AppsPublishedForDevicesCount { get; }
        public long DeviceAddCount { get; }
        public IReadOnlyList<Model.StudioAppStats> AppStats { get; }
        public IReadOnlyList<Model.StudioDeviceStats> DeviceStats { get; }

        public StudioStats(JObject json)
        {
            AppCreatedCount = json.LongOrZero(AppCreatedCountKey);
            AppPublishedCount = json.LongOrZero(AppPublishedCountKey);
            AppAddCount = json.LongOrZero(AppAddCountKey);
            DeviceCreatedCount = json.LongOrZero(DeviceCreatedCountKey);
            DevicePublishedCount = json.LongOrZero(DevicePublishedCountKey);
            DeviceWantedFulfilledCount = json.LongOrZero(DeviceWantedFulfilledCountKey);
            DeviceAddCount = json.LongOrZero(DeviceAddCountKey);
            AppsPublishedForDevicesCount = json.LongOrZero(AppsPublishedForDevicesKey);
            {
                // Each list is built in its own braced block so that both blocks can reuse the
                // name tmp.
                var tmp = new List<Model.StudioAppStats>();
                if (json[AppStatsKey] != null)
                {
                    // Every array element is cast to JObject, so a non-object element makes the
                    // constructor throw InvalidCastException.
                    foreach (var stat in (JArray)json[AppStatsKey])
                    {
                        tmp.Add(new Model.StudioAppStats((JObject)stat));
                    }
                }
                // The list is exposed as IReadOnlyList, so callers get Count and indexing but no
                // Add through this property.
                AppStats = tmp;
            }
            {
                var tmp = new List<Model.StudioDeviceStats>();
                if (json[DeviceStatsKey] != null)
                {
                    // The same casting rule as the app list applies to each deviceStats element.
                    foreach (var stat in (JArray)json[DeviceStatsKey])
                    {
                        tmp.Add(new Model.StudioDeviceStats((JObject)stat));
                    }
                }
                DeviceStats = tmp;
            }
        }
    }

    /// <summary>
    /// One per-app row from appStats, holding its name, icon and cover URIs, AddCount and
    /// LastUpdated, read through StringOrEmpty and LongOrZero.
    /// </summary>
    internal class StudioAppStats
    {
        const string NameKey = "name";
        const string IconURIKey = "iconURI";
        const string CoverImageURIKey = "coverImageURI";
        const string AddCountKey = "addCount";
        const string LastUpdatedKey = "lastUpdated";

        public string Name { get; }
        public string IconURI { get; }
        public string CoverImageURI { get; }
        public long AddCount { get; }
        public long LastUpdated { get; }

        public StudioAppStats(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            IconURI = json.StringOrEmpty(IconURIKey);
            CoverImageURI = json.StringOrEmpty(CoverImageURIKey);
            AddCount = json.LongOrZero(AddCountKey);
            LastUpdated = json.LongOrZero(LastUpdatedKey);
        }
    }

    /// <summary>
    /// One per-device row from deviceStats; it carries the same fields as StudioAppStats plus
    /// AppCount, read from appCount.
    /// </summary>
    internal class StudioDeviceStats
    {
        const string NameKey = "name";
        const string IconURIKey = "iconURI";
        const string CoverImageURIKey = "coverImageURI";
        const string AddCountKey = "addCount";
        const string AppCountKey = "appCount";
        const string LastUpdatedKey = "lastUpdated";

        public string Name { get; }
        public string IconURI { get; }
        public string CoverImageURI { get; }
        public long AddCount { get; }
        public long AppCount { get; }
        public long LastUpdated { get; }

        public StudioDeviceStats(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            IconURI = json.StringOrEmpty(IconURIKey);
            CoverImageURI = json.StringOrEmpty(CoverImageURIKey);
            AddCount = json.LongOrZero(AddCountKey);
            AppCount = json.LongOrZero(AppCountKey);
            LastUpdated = json.LongOrZero(LastUpdatedKey);
        }
    }
}
