/*
 * Lists the devices a bridge manages for one protocol and lets the user toggle pairing or remove a
 * device. NewInstance packs bridge name, owner name and protocol id into the arguments, and
 * OnCreate builds the view model from them. The content is built at once if the view model is
 * already initialized; otherwise OnResume starts loading and BeginLoadingAsync builds it on
 * success. A status-change callback on the view model turns messages into snackbars while the
 * fragment is resumed and is cleared in OnPause. Removal goes from a per-row click listener
 * through a confirmation dialog to an adapter refresh.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class ConnectivityControllerManageFragment : BaseFragment
    {
        public const string TAG = nameof(ConnectivityControllerManageFragment);

        /// <summary>
        /// Bundle key for the bridge name, used by both NewInstance and OnCreate.
        /// </summary>
        private const string BridgeName = "bridgeName";
        private const string BridgeOwnerNameKey = "bridgeOwnerName";
        private const string ProtocolIdKey = "protocolId";

        private ManageControllerDevicesViewModel _viewModel;
        private string _bridgeName;
        private string _bridgeOwnerName;
        private string _protocolId;
        private ObservableRecyclerAdapter<ControllerManagedDevice, CachingViewHolder> _adapter;
        private ProgressBar _pairingPbar;
        private Button _pairingButton;
        /// <summary>
        /// One guard per fragment instance, so every pairing toggle from this screen goes through
        /// the same Util.WithoutReentrancyAsync guard.
        /// </summary>
        private readonly ReentrancyGuard _toggleGuard = new ReentrancyGuard();

        public static ConnectivityControllerManageFragment NewInstance(string bridgeName, string bridgeOwnerName, string protocolId)
        {
            var args = new Bundle();
            args.PutString(ProtocolIdKey, protocolId);
            args.PutString(BridgeName, bridgeName);
            args.PutString(BridgeOwnerNameKey, bridgeOwnerName);
            return new ConnectivityControllerManageFragment
            {
                Arguments = args
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _bridgeName = Arguments.GetString(BridgeName);
            _protocolId = Arguments.GetString(ProtocolIdKey);
            _bridgeOwnerName = Arguments.GetString(BridgeOwnerNameKey);
            // A fresh view model is made on each OnCreate; until it is initialized, OnCreateView
            // and OnResume take their loading paths.
            _viewModel = new ManageControllerDevicesViewModel(_bridgeName, _bridgeOwnerName, _protocolId);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.fragment_connectivity_controller_manage);
            // Builds the content only when the view model already finished loading; otherwise the
            // wrapped view stays as is until BeginLoadingAsync builds it.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnPause()
        {
            base.OnPause();
            // Dropping the callback while paused keeps status messages from trying to show
            // snackbars; OnResume or BeginLoadingAsync installs it again.
            _viewModel.OnDeviceStatusChangedCallback = null;
        }

        public override void OnResume()
        {
            base.OnResume();
            if (!IsViewModelInitialized(_viewModel))
            {
                // The load is not awaited, so OnResume returns at once and the callback is set
                // only when initialization succeeds.
                BeginLoadingAsync().FireAndForget();
            }
            else
            {
                _viewModel.OnDeviceStatusChangedCallback = (msg) =>
                {
                    this.BuildSnackbar(msg, Snackbar.LengthLong).Show();
                };
            }
        }

        private async Task BeginLoadingAsync()
        {
            // On a failed initialization no callback is installed and no content is built.
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                _viewModel.OnDeviceStatusChangedCallback = (msg) =>
                {
                    this.BuildSnackbar(msg, Snackbar.LengthLong).Show();
                };
                // View is null if the fragment's view was destroyed while loading ran.
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        /// <summary>
        /// Async void because it is an event handler; a false result from TogglePairingAsync shows
        /// the view model's ErrorSummary in a snackbar.
        /// </summary>
        private async void PairingToggled(object sender, EventArgs e)
        {
            await Util.WithoutReentrancyAsync(_toggleGuard, async () =>
            {
                if (!await _viewModel.TogglePairingAsync(CancellationToken))
                {
                    this.BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
                }
            });
        }

        /// <summary>
        /// A new listener is made on each bind and captures this row's device, so a recycled holder
        /// always removes the device it currently shows; the cloud-off icon is visible only when
        /// CurrentUserHasPermit is true.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, ControllerManagedDevice device, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.deviceName).Text = device.Name;
            holder.FindCachedViewById<TextView>(Resource.Id.deviceStatus).Text = device.AddedByCurrentUserString;
            holder.FindCachedViewById<ImageView>(Resource.Id.cloudOff).Visibility = device.CurrentUserHasPermit ? ViewStates.Visible : ViewStates.Gone;
            holder.FindCachedViewById<ImageView>(Resource.Id.removeHue).SetOnClickListener(new RemoveDeviceClickListener(this, device));
        }

        private void RemoveDevice(ControllerManagedDevice device)
        {
            Android.Support.V7.App.AlertDialog.Builder dialog = new Android.Support.V7.App.AlertDialog.Builder(Context);
            // Removal runs only from the positive button; on failure the error is shown and the
            // list is not redrawn, on success every row is rebound through NotifyDataSetChanged.
            dialog.SetPositiveButton(I18N.String(I18N.McdHueRemoveDevicePrimaryButton), async (obj, e) =>
            {
                var (success, response) = await _viewModel.ForceRemoveDeviceAsync(device, CancellationToken);
                if (!success)
                {
                    this.BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
                    return;
                }
                _adapter.NotifyDataSetChanged();
            })
                  .SetNegativeButton(I18N.String(I18N.McdHueRemoveDeviceSecondaryButton), (s, e) => { })
                  .SetTitle(I18N.Format(I18N.McdRemoveConfirmDialogTitle, _viewModel.ProtocolName))
                  .SetMessage(I18N.String(I18N.McdHueRemoveConfirmDialogContent));
            dialog.Show();
        }

        /// <summary>
        /// Derives from Java.Lang.Object so a C# class can implement the Java click-listener
        /// interface; being nested, it can call the fragment's private RemoveDevice.
        /// </summary>
        private class RemoveDeviceClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly ConnectivityControllerManageFragment _manageFragment;
            private readonly ControllerManagedDevice _device;

            public RemoveDeviceClickListener(ConnectivityControllerManageFragment manageFragment, ControllerManagedDevice device)
            {
                _manageFragment = manageFragment;
                _device = device;
            }

            public void OnClick(View v)
            {
                _manageFragment.RemoveDevice(_device);
            }
        }
    }
}
