using System.Collections.ObjectModel;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Serilog;

namespace Talratix.Droid.Views
{
    /// <summary>
    /// Summary card with per-device rows showing adds and apps.
    /// </summary>
    class DeviceStatsCardView : RelativeLayout
    {
        public DeviceStatsCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var inflater = LayoutInflater.FromContext(context);
            inflater.Inflate(Resource.Layout.layout_device_stats_card_view, this, true);
        }

        public DeviceStatsCardView(Context context, long publishedCount, long makerWantedCount, long devicesLinkedCount,
            long appsPublishedCount, ObservableCollection<StudioDeviceStatsViewModel> deviceStats) : base(context)
        {
            var inflater = LayoutInflater.FromContext(context);
            inflater.Inflate(Resource.Layout.layout_device_stats_card_view, this, true);
            SetData(publishedCount, makerWantedCount, devicesLinkedCount, appsPublishedCount, deviceStats);
        }

        /// <summary>
        /// One device row: name, icon, add count and app count.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, StudioDeviceStatsViewModel vm, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.illustration_clearer_text).Text = vm.Name;
            var image = holder.FindCachedViewById<ImageView>(Resource.Id.illustration_clearer);
            // Icon without a transformation.
            BindingHelpers.ApplyIconUrl(Context, image, vm.Icon, null, 0);

            holder.FindCachedViewById<TextView>(Resource.Id.stats_1_text).Text = vm.Adds.ToString();
            holder.FindCachedViewById<TextView>(Resource.Id.stats_2_text).Text = vm.Apps.ToString();
        }
    }
}
