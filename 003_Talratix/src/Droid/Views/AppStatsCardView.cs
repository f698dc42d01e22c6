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
    /// Summary card with per-app rows showing adds.
    /// </summary>
    class AppStatsCardView : RelativeLayout
    {
        public AppStatsCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var inflater = LayoutInflater.FromContext(context);
            inflater.Inflate(Resource.Layout.layout_app_stats_card_view, this, true);
        }

        public AppStatsCardView(Context context, long publishedCount, long addedCount,
            ObservableCollection<StudioAppStatsViewModel> appStats) : base(context)
        {
            var inflater = LayoutInflater.FromContext(context);
            inflater.Inflate(Resource.Layout.layout_app_stats_card_view, this, true);
            SetData(publishedCount, addedCount, appStats);
        }

        /// <summary>
        /// One app row: name, icon and add count.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, StudioAppStatsViewModel vm, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.illustration_clearer_text).Text = vm.Name;
            var image = holder.FindCachedViewById<ImageView>(Resource.Id.illustration_clearer);
            BindingHelpers.ApplyIconUrl(Context, image, vm.Icon, null, 0);

            // This card has no second stat column.
            holder.FindCachedViewById<TextView>(Resource.Id.stats_1_text).Text = vm.Adds.ToString();
        }
    }
}
