/*
 * Shows the user's bridges and their protocols as a home tab, and turns on Bluetooth protocols
 * when asked. Loading follows the usual pattern: build the list at once if the view model is
 * initialized, otherwise load on resume and build afterwards. Bridge rows pick a layout by
 * position, so the first and last rows get header and footer styles. ConfigureBluetoothProtocol
 * branches on the permission scenario: it configures directly and then asks to turn on Bluetooth,
 * shows a manual-change dialog, shows a rationale before requesting, or requests straight away.
 * Each request is recorded in _permissionRequests by request code, and OnRequestPermissionsResult
 * handles only recorded codes and configures local Bluetooth protocols once everything is granted.
 */
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Talratix.Droid.Activities;
using Talratix.Droid.Adapters;
using Talratix.Droid.Views;
using Java.Lang;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeConnectivityFragment : BaseFragment, ITabFragment
    {
        public const string TAG = "HomeConnectivityFragment";

        /// <summary>
        /// Request code for the system enable-Bluetooth activity started in
        /// BluetoothSettingsClicked.
        /// </summary>
        private const int RequestBtEnable = 1000;
        /// <summary>
        /// Every Bluetooth permission request uses this one code; because Dictionary.Add throws on
        /// a duplicate key, only one such request can be recorded at a time.
        /// </summary>
        private const int BluetoothPermissionRequest = 0;

        /// <summary>
        /// View type ids from GetBridgeViewType, matched in CreateBridgeHolder; the header, footer
        /// and combined layouts style the edges of the list.
        /// </summary>
        private const int BridgeViewType = 1;
        private const int BridgeHeaderViewType = 2;
        private const int BridgeFooterViewType = 3;
        private const int BridgeHeaderFooterViewType = 4;

        /// <summary>
        /// Maps a request code to the protocol id and request; an entry is added just before
        /// permissions are requested and removed when their result arrives.
        /// </summary>
        private readonly Dictionary<int, Tuple<string, PermissionRequest>> _permissionRequests = new Dictionary<int, Tuple<string, PermissionRequest>>();

        private ConnectivityViewModel _viewModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new ConnectivityViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.fragment_home_connectivity_insets);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
           
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        #region UI initialization

        private async Task BeginLoadingAsync()
        {
            // The list is built only if initialization succeeded and the view still exists after
            // the await.
            if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        private void BatterySettingsClicked(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            string packageName = Context.PackageName;
            PowerManager pm = PowerManager.FromContext(Context);
            // An exempt app is sent to the general battery optimization settings list; otherwise
            // the system prompt to exempt this app is opened, which needs the app named in a
            // package: URI.
            if (pm.IsIgnoringBatteryOptimizations(packageName))
            {
                intent.SetAction(Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
            }
            else
            {
                intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                intent.SetData(Android.Net.Uri.Parse("package:" + packageName));
            }

            StartActivity(intent);
        }

        #endregion

        #region Bridge List

        private void BindBridgeViewHolder(CachingViewHolder holder, BridgeVM vm, int position)
        {
            holder.FindCachedViewById<HomeConnectivityBridgeCardView>(Resource.Id.card_view)
                .Initialize(HostCoordinatorLayout, vm, this);

            // The button exists only in some row layouts, hence the null check; removing the
            // handler before adding it keeps a recycled holder from getting it twice.
            Button enableBatteryButton = holder.FindCachedViewById<Button>(Resource.Id.EnableBatteryButton);

            if (enableBatteryButton != null)
            {
                enableBatteryButton.Click -= BatterySettingsClicked;
                enableBatteryButton.Click += BatterySettingsClicked;
            }
        }

        protected CachingViewHolder CreateBridgeHolder(ViewGroup parent, int viewType)
        {
            LayoutInflater inflater = LayoutInflater.FromContext(Context);

            View v;

            switch (viewType)
            {
                case BridgeViewType:
                    v = inflater.Inflate(Resource.Layout.connectivity_item_row, parent, false);
                    break;
                case BridgeHeaderViewType:
                    v = inflater.Inflate(Resource.Layout.connectivity_item_header_row, parent, false);
                    break;
                case BridgeFooterViewType:
                    v = inflater.Inflate(Resource.Layout.connectivity_item_footer_row, parent, false);
                    break;
                case BridgeHeaderFooterViewType:
                    v = inflater.Inflate(Resource.Layout.connectivity_item_headerfooter_row, parent, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(v);
        }

        protected int GetBridgeViewType(int position, BridgeVM bridge)
        {
            // A single bridge uses the combined layout. With three bridges, positions 0, 1 and 2
            // get header, plain and footer; with two, header and footer.
            if (_viewModel.Bridges.Count == 1)
            {
                return BridgeHeaderFooterViewType;
            }

            if (position == 0)
            {
                return BridgeHeaderViewType;
            }

            if (position == _viewModel.Bridges.Count - 1)
            {
                return BridgeFooterViewType;
            }

            return BridgeViewType;
        }

        #endregion

        #region Bluetooth Protocol Configuration

        public async Task ConfigureBluetoothProtocol(BridgeProtocolVM protocol)
        {
            // An enabled protocol needs nothing, so no permission check or dialog runs.
            if (protocol.Enabled) return;

            var permissionRequest = new PermissionRequest(BluetoothPermissionRequest, PermissionsManager.BluetoothProtocolPermissions);
            PermissionsManager.PermissionRequestScenario scenario = PermissionsManager.GetPermissionRequestScenario(this, permissionRequest);
            switch (scenario)
            {
                case PermissionsManager.PermissionRequestScenario.PermissionAlreadyGranted:
                    // If we have the permissions already, configure the protocol and then ask to enable Bluetooth.
                    if (await ConfigureProtocol(protocol))
                    {
                        // Configuration can succeed while the protocol still reports not enabled;
                        // in that case the user is asked to turn Bluetooth on.
                        if (!protocol.Enabled)
                        {
                            BluetoothSettingsClicked();
                        }
                    }
                    break;

                case PermissionsManager.PermissionRequestScenario.ManualPermissionChangeRequired:
                    // If scenario is to be guided to enable permissions, notify them
                    PermissionsManager.ShowManualPermissionAlertDialog(Context,  I18N.String(I18N.BridgeRequiresManualPermissionsChange));
                    break;
                
                case PermissionsManager.PermissionRequestScenario.ShowExplanationAndRequestPermission:
                    // If we should show rational for the permissions, show them then ask for it upon completion
                    PermissionsManager.ShowRationaleAlertDialog(Context, I18N.String(I18N.BridgeBluetoothProtocolPermissionsRationale),
                        () =>
                        {
                            // The request is recorded inside the callback, so it is tracked only
                            // once the user moves past the rationale and permissions are really
                            // requested.
                            _permissionRequests.Add(permissionRequest.Value, Tuple.Create(protocol.Id, permissionRequest));
                            PermissionsManager.RequestPermissions(this, permissionRequest);
                        });
                    break;
                
                case PermissionsManager.PermissionRequestScenario.RequestPermission:
                    // If we just need to ask for them, then ask for them
                    _permissionRequests.Add(permissionRequest.Value, Tuple.Create(protocol.Id, permissionRequest));
                    PermissionsManager.RequestPermissions(this, permissionRequest);
                    break;
            }
        }

        private async Task<bool> ConfigureProtocol(BridgeProtocolVM protocol)
        {
            // Returns true at once for an enabled protocol, so callers treat it as already
            // configured.
            if (protocol.Enabled)
            {
                return true;
            }

            // A fullscreen progress dialog stays up while configuring; its own cancellation token
            // is the one passed to ConfigureAsync.
            FullscreenProgressDialog<bool> dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);

            // On failure the protocol's error summary is shown in a snackbar and false stops the
            // caller from asking for Bluetooth.
            if (!await dialog.Show(protocol.ConfigureAsync(dialog.CancellationToken)))
            {
                BuildSnackbar(protocol.ErrorSummary).Show();
                return false;
            }

            return true;
        }

        /// <summary>
        /// async void because it overrides a void callback; an exception after the await cannot
        /// reach the caller.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Bail if the request code is not one of ours.
            if (!_permissionRequests.ContainsKey(requestCode)) return;

            // The entry is removed before the results are checked, so a later result with the same
            // code is ignored unless a new request was recorded.
            _permissionRequests.Remove(requestCode);

            // For grants [Granted, Denied] this is true and only the snackbar shows; an empty
            // array gives false and configuration goes ahead.
            bool anyPermissionNotGranted = grantResults.Any(r => r != Android.Content.PM.Permission.Granted);
            if (anyPermissionNotGranted)
            {
                BuildSnackbar(I18N.String(I18N.BridgeBluetoothProtocolPermissionFailed)).Show();
                return;
            }

            // After a full grant, configuration goes through LoginViewModel rather than
            // ConfigureProtocol, so no progress dialog or error snackbar is shown here.
            await LoginViewModel.ConfigureLocalBluetoothProtocolsAsync();
        }

        #endregion

        #region Network Protocol Configuration

        private void BluetoothSettingsClicked()
        {
            Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
            // Opens the system prompt to turn on Bluetooth, tagged with RequestBtEnable as its
            // request code.
            StartActivityForResult(enableBtIntent, RequestBtEnable);
        }

        #endregion

        #region ITabFragment

        public void NotifyIsVisible()
        {
        }

        #endregion
    }
}
