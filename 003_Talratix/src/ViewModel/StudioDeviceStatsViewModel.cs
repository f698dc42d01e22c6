/*
 * Flattens one device's studio stats into display properties, including how many apps the device
 * has. LastUpdated converts the cloud timestamp to a short date string each time it is read.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class StudioDeviceStatsViewModel : BaseViewModel
    {
        public string Icon { get; }
        public string Name { get; }
        public long Adds { get; }
        public long Apps { get; }
        public long UpdateTimestamp { get; }

        public string LastUpdated
        {
            get
            {
                var time = Util.ConvertFromCloudTime(UpdateTimestamp);
                return time.ToShortDateString();
            }
        }

        public StudioDeviceStatsViewModel(StudioDeviceStats stats)
        {
            Icon = stats.CoverImageURI;
            Name = stats.Name;
            Adds = stats.AddCount;
            Apps = stats.AppCount;
            UpdateTimestamp = stats.LastUpdated;
        }
    }
}
