using System;
using System.Collections.Generic;
using System.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// A time zone the user can pick for the account, over the system's zone database.
    /// </summary>
    internal class TimeZoneData
    {
        /// <summary>
        /// Ids of every zone the system knows.
        /// </summary>
        public static IEnumerable<string> SupportedTimeZones => TimeZoneInfo.GetSystemTimeZones().Select(z => z.Id);

        public TimeZoneInfo TimeZoneInfo { get; }
        public string DisplayName => TimeZoneInfo.DisplayName;
        public TimeSpan BaseUtcOffset => TimeZoneInfo.BaseUtcOffset;

        /// <summary>
        /// The zone as the account screen shows it: its display name.
        /// </summary>
        public override string ToString() => DisplayName;

        private TimeZoneData(TimeZoneInfo info)
        {
            TimeZoneInfo = info;
        }

        /// <summary>
        /// Throws TimeZoneNotFoundException for an unknown id.
        /// </summary>
        public static TimeZoneData GetFromZoneId(string zoneId)
        {
            if (zoneId == null)
                throw new TimeZoneNotFoundException();
            return new TimeZoneData(TimeZoneInfo.FindSystemTimeZoneById(zoneId));
        }
    }
}
