/*
 * Shows a stats card with a published-app count, a pending count, and an optional list of per-app
 * rows. Both constructors inflate the same layout into the view. The second one fills it straight
 * away through SetData, while the XML constructor leaves filling to a later SetData call. The rows
 * come from a recycler adapter over an ObservableCollection, and BindViewHolder fills each row.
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
    class AppStatsCardView : RelativeLayout
    {
        /// <summary>
        /// This is the constructor used when the view is declared in XML. It only inflates, so the
        /// texts stay as the layout defines them until SetData is called.
        /// </summary>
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
        /// Shows the counts; the per-app rows are listed only when stats are given.
        /// </summary>
        public void SetData(long publishedAppCount, long pendingApplicationsCount, ObservableCollection<StudioAppStatsViewModel> stats = null)
        {
            FindViewById<TextView>(Resource.Id.published_txt).Text = publishedAppCount.ToString();
            FindViewById<TextView>(Resource.Id.pending).Text = pendingApplicationsCount.ToString();

            var list = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.stats_details_list);
            // With no stats, the list is hidden and no adapter or layout manager is attached.
            if (stats == null)
            {
                list.Visibility = ViewStates.Gone;
                return;
            }

            // The adapter is built over the given ObservableCollection and uses BindViewHolder per
            // row. The factory inflates the row without attaching it, because the RecyclerView
            // attaches rows itself.
            list.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(Context));
            list.SetAdapter(new ObservableRecyclerAdapter<StudioAppStatsViewModel, CachingViewHolder>(stats, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.app_stats_card_detail_item, parent, false))));
        }

        /// <summary>
        /// Each row shows the app's name, its icon loaded from the Icon URL, and its Adds count.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, StudioAppStatsViewModel vm, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.illustration_clearer_text).Text = vm.Name;
            var image = holder.FindCachedViewById<ImageView>(Resource.Id.illustration_clearer);
            BindingHelpers.ApplyIconUrl(Context, image, vm.Icon, null, 0);

            holder.FindCachedViewById<TextView>(Resource.Id.stats_1_text).Text = vm.Adds.ToString();
        }
    }
}
