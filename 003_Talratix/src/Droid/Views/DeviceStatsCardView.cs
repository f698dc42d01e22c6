/*
 * Shows a stats card with four device-related counts and an optional list of per-device rows. Both
 * constructors inflate the same layout. The second one fills it at once through SetData, while the
 * XML constructor waits for a later SetData call. The rows come from a recycler adapter over an
 * ObservableCollection.
 */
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
    class DeviceStatsCardView : RelativeLayout
    {
        /// <summary>
        /// This is the XML constructor. It only inflates, so the counts and list are filled only by
        /// a later SetData call.
        /// </summary>
        public DeviceStatsCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var inflater = LayoutInflater.FromContext(context);
            inflater.Inflate(Resource.Layout.layout_device_stats_card_view, this, true);
        }

        /// <summary>
        /// The arguments reach SetData by position. makerWantedCount becomes wantedFulfilledCount,
        /// and devicesLinkedCount is shown in the "pending" field.
        /// </summary>
        public DeviceStatsCardView(Context context, long publishedCount, long makerWantedCount, long devicesLinkedCount,
            long appsPublishedCount, ObservableCollection<StudioDeviceStatsViewModel> deviceStats) : base(context)
        {
            var inflater = LayoutInflater.FromContext(context);
            inflater.Inflate(Resource.Layout.layout_device_stats_card_view, this, true);
            SetData(publishedCount, makerWantedCount, devicesLinkedCount, appsPublishedCount, deviceStats);
        }

        /// <summary>
        /// Shows the counts; the per-device rows are listed only when stats are given.
        /// </summary>
        public void SetData(long publishedDeviceCount, long wantedFulfilledCount, long pendingDeviceAppsCount, long appsPublishedForDeviceCount, ObservableCollection<StudioDeviceStatsViewModel> stats = null)
        {
            // The four counts are written as plain decimal text. For example, 1200 shows as
            // "1200", with no grouping or abbreviation.
            FindViewById<TextView>(Resource.Id.published_txt).Text = publishedDeviceCount.ToString();
            FindViewById<TextView>(Resource.Id.maker_wanted_txt).Text = wantedFulfilledCount.ToString();
            FindViewById<TextView>(Resource.Id.pending).Text = pendingDeviceAppsCount.ToString();
            FindViewById<TextView>(Resource.Id.apps_published_txt).Text = appsPublishedForDeviceCount.ToString();

            var list = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.stats_details_list);
            // With no stats, the list is hidden and no adapter is set. The four counts above are
            // still updated.
            if (stats == null)
            {
                list.Visibility = ViewStates.Gone;
                return;
            }

            list.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context));
            // Uses stats_card_detail_item for its rows, a different row layout from the app card.
            // The rows are inflated unattached so the RecyclerView can attach them.
            list.SetAdapter(new ObservableRecyclerAdapter<StudioDeviceStatsViewModel, CachingViewHolder>(stats, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.stats_card_detail_item, parent, false))));
        }

        /// <summary>
        /// Each row shows the device's name and icon plus two numbers: Adds in the first stat field
        /// and Apps in the second.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, StudioDeviceStatsViewModel vm, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.illustration_clearer_text).Text = vm.Name;
            var image = holder.FindCachedViewById<ImageView>(Resource.Id.illustration_clearer);
            BindingHelpers.ApplyIconUrl(Context, image, vm.Icon, null, 0);

            holder.FindCachedViewById<TextView>(Resource.Id.stats_1_text).Text = vm.Adds.ToString();
            holder.FindCachedViewById<TextView>(Resource.Id.stats_2_text).Text = vm.Apps.ToString();
        }
    }
}
