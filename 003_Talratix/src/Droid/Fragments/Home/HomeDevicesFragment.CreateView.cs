using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Adapters;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeDevicesFragment
    {
        /// <summary>
        /// Builds the list once the view model has loaded; the view type of each row picks its
        /// layout.
        /// </summary>
        private void CreateView(View view)
        {
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recyclerview);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(new ViewTypeRecyclerAdapter<BaseViewModel>(_viewModel.DeviceList, BindDeviceViewHolder, CreateDeviceHolder, GetDeviceViewType));

            // An empty list offers the showroom's soft devices instead.
            var searchButton = view.FindViewById<Button>(Resource.Id.search_softdevices_btn);
            searchButton.Visibility = BindingHelpers.ConvertBoolToViewState(_viewModel.DeviceList.Count == 0);
            searchButton.Click -= SearchSoftDevicesClicked;
            searchButton.Click += SearchSoftDevicesClicked;
        }
    }
}
