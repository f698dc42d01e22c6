namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    using Android.Support.V7.Widget;
    using Android.Views;
    using Android.Widget;
    using GalaSoft.MvvmLight.Helpers;

    internal partial class DeviceDiscoverySoftDeviceFragment
    {
        /// <summary>
        /// Lists the soft devices to pick from; a tap selects one, and the make button starts a new
        /// one instead.
        /// </summary>
        private void CreateView(View view)
        {
            var softDeviceList = view.FindViewById<RecyclerView>(Resource.Id.soft_device_list);
            softDeviceList.SetLayoutManager(new LinearLayoutManager(Context));

            var adapter = new ObservableRecyclerAdapter<DdiSoftDevice, CachingViewHolder>(_viewModel.SoftDevices, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
                    LayoutInflater.FromContext(Context).Inflate(Resource.Layout.device_discovery_softdevice_item, parent, false)));
            // newView and the item at newPosition both come from the row just tapped. The old
            // position and view are ignored.
            adapter.ItemClick += (oldPosition, oldView, newPosition, newView) => SoftDeviceClicked(newView, adapter.GetItem(newPosition));
            softDeviceList.SetAdapter(adapter);

            var makeButton = view.FindViewById<Button>(Resource.Id.make_btn);
            // Removing first means a repeated call leaves exactly one MakeClicked attached.
            makeButton.Click -= MakeClicked;
            makeButton.Click += MakeClicked;
        }
    }
}
