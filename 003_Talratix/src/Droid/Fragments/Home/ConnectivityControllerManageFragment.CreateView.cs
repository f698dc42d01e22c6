using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class ConnectivityControllerManageFragment
    {
        /// <summary>
        /// Shows the controller, its pairing toggle and the devices it manages.
        /// </summary>
        private void CreateView(View view)
        {
            // Name and type are written once. Only the status, the spinner and the toggle's
            // enabled state follow the view model afterwards.
            view.FindViewById<TextView>(Resource.Id.controller_name_text).Text = _viewModel.ControllerName;
            view.FindViewById<TextView>(Resource.Id.controller_type_text).Text = _viewModel.ControllerType;
            var statusText = view.FindViewById<TextView>(Resource.Id.status_text);

            _pairingPbar = view.FindViewById<ProgressBar>(Resource.Id.pairing_pbar);
            _pairingButton = view.FindViewById<Button>(Resource.Id.pairing_btn);

            Bindings.Add(this.SetBinding(() => _viewModel.ControllerStatus, () => statusText.Text));
            // The progress bar is shown while SpinnerActive is true and hidden otherwise.
            Bindings.Add(this.SetBinding(() => _viewModel.SpinnerActive, () => _pairingPbar.Visibility)
                .ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));
            // The button's enabled state tracks IsPairingToggleEnabled.
            Bindings.Add(this.SetBinding(() => _viewModel.IsPairingToggleEnabled, () => _pairingButton.Enabled));

            // Removing first means a repeated call leaves exactly one PairingToggled attached.
            _pairingButton.Click -= PairingToggled;
            _pairingButton.Click += PairingToggled;

            var deviceList = view.FindViewById<RecyclerView>(Resource.Id.device_list);
            deviceList.SetLayoutManager(new LinearLayoutManager(Context));
            _adapter = new ObservableRecyclerAdapter<ControllerManagedDevice, CachingViewHolder>(_viewModel.Devices, BindViewHolder)
                .SetViewHolderFactory(CreateDeviceHolder);
            deviceList.SetAdapter(_adapter);
        }

        /// <summary>
        /// viewType is ignored, so every managed device uses the same row layout.
        /// </summary>
        private CachingViewHolder CreateDeviceHolder(ViewGroup parent, int viewType)
        {
            return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.settings_controller_manage_device_item, parent, false));
        }
    }
}
