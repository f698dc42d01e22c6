using Android.Support.V7.Widget;
using Android.Views;

using GalaSoft.MvvmLight.Helpers;

using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    internal partial class DeviceVersionHistoryFragment
    {
        /// <summary>
        /// Lists the soft device's released versions, newest first as the view model holds them.
        /// </summary>
        private void CreateView(View view)
        {
            var versionList = view.FindViewById<RecyclerView>(Resource.Id.version_list);
            versionList.SetLayoutManager(new LinearLayoutManager(Context));
            // Rows appear in the order VersionHistory holds them and use the soft-device history
            // row layout.
            versionList.SetAdapter(new ObservableRecyclerAdapter<ShowroomVersionSummaryViewModel, CachingViewHolder>(_viewModel.VersionHistory, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
                    LayoutInflater.FromContext(Context).Inflate(Resource.Layout.device_version_history_item_layout, parent, false))));
        }
    }
}
