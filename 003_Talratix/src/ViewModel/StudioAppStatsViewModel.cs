/*
 * Flattens one app's studio stats into display properties. LastUpdated converts the stored cloud
 * timestamp to a short date string on every read.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class StudioAppStatsViewModel : BaseViewModel
    {
        public string Icon { get; }
        public string Name { get; }
        public long Adds { get; }
        public long UpdateTimestamp { get; }

        public string LastUpdated
        {
            get
            {
                var time = Util.ConvertFromCloudTime(UpdateTimestamp);
                return time.ToShortDateString();
            }
        }

        public StudioAppStatsViewModel(StudioAppStats stats)
        {
            Icon = stats.CoverImageURI;
            Name = stats.Name;
            Adds = stats.AddCount;
            UpdateTimestamp = stats.LastUpdated;
        }
    }
}
