using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Adapters;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeConnectivityFragment
    {
        /// <summary>
        /// Builds the list once the view model has loaded; the view type of each row picks its
        /// layout.
        /// </summary>
        private void CreateView(View view)
        {
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.bridge_list);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetAdapter(new ViewTypeRecyclerAdapter<BridgeVM>(_viewModel.Bridges, BindBridgeViewHolder, CreateBridgeHolder, GetBridgeViewType));

            var batteryButton = view.FindViewById<Button>(Resource.Id.battery_settings_button);
            batteryButton.Click -= BatterySettingsClicked;
            batteryButton.Click += BatterySettingsClicked;
        }
    }
}
