/*
 * Shows the device bindings of one app, identified by app name and owner, and lets the user pick
 * or discover a device for each binding. NewInstance puts both names into the fragment arguments,
 * and OnCreate reads them back and builds the view model. The bindings view is filled in one of
 * two ways: at once in OnCreateView, when the view model is already initialized, or after OnResume
 * has started loading and loading succeeds. As a dialog result receiver it gets a JSON tag. A
 * positive result assigns the chosen device to the binding instance named in the tag and saves it;
 * a negative result starts device discovery for the device definition the tag names.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using Talratix.ViewModel.AppInterface.ControlPanel;
using Newtonsoft.Json.Linq;

namespace Talratix.Droid.Fragments.AppDetail
{
    internal class AppDetailDevicesFragment : BaseFragment, IRadioButtonDialogResultReceiver
    {
        public const string TAG = "AppDetailDevicesFragment";
        private const string AppNameKey = "appName";
        private const string OwnerNameKey = "ownerName";

        /// <summary>
        /// Keys read from the JSON tag that radio-button dialogs hand back: the device definition
        /// and its release status drive discovery, and the instance name selects the binding.
        /// </summary>
        private const string DeviceDefKey = "deviceDef";
        private const string DeviceDefReleaseStatusKey = "releaseStatus";
        private const string DeviceDefInstanceKey = "instance";

        private AppDetailDeviceBindingsViewModel _viewModel;
        private string _appName;
        private string _ownerName;

        /// <summary>
        /// Arguments go into a Bundle rather than fields so OnCreate can read them again when
        /// Android recreates the fragment.
        /// </summary>
        public static AppDetailDevicesFragment NewInstance(string appName, string ownerName)
        {
            var fragment = new AppDetailDevicesFragment();
            var args = new Bundle();
            args.PutString(AppNameKey, appName);
            args.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = args;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _appName = Arguments.GetString(AppNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);

            _viewModel = new AppDetailDeviceBindingsViewModel(_appName, _ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.app_detail_pane_devices);
            // When the view model was already loaded, for example when only the view is rebuilt,
            // bindings are shown at once; otherwise the view stays empty until BeginLoadingAsync
            // fills it.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Loading starts only while the view model is uninitialized and is not awaited, so
            // OnResume returns immediately.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        public void StartDiscovery(string name, string releaseStatus, DdiScanSource source)
        {
            UiUtil.StartDeviceDiscovery(Context, FragmentController, name, releaseStatus, source);
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel, null))
            {
                // The view may have been destroyed while loading ran, so CreateView is only called
                // when a view still exists.
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        private void CreateView(View v)
        {
            if (_viewModel.HasBindings)
            {
                v.FindViewById<HomeBindingsView>(Resource.Id.home_devices)
                    .SetBindings(this, _viewModel.Bindings);
            }
        }

        public async void OnPositiveResult(RadioButtonItem result, string tag)
        {
            // The tag must be a JSON object with an instance key; result.Id is then matched
            // against the device names of that binding.
            var obj = JObject.Parse(tag);
            var instanceName = obj[DeviceDefInstanceKey].ToString();

            var instance = _viewModel.Bindings.SingleOrDefault(b => b.InstanceName == instanceName);
            var item = instance.GetLinkItemList().SingleOrDefault(d => d.Name == result.Id);

            // An id that matches no device leaves the current selection unchanged.
            if (item == null) return;

            instance.SelectedDevice = item;
            var progress = new FullscreenProgressDialog<AsyncResult>(Context, CancellationToken);
            // The save task runs under a fullscreen progress dialog whose cancellation token is
            // passed on; the callback shows a snackbar with the localized link-device-locked
            // message whenever HandleBindingsSaved invokes it.
            var saveResult = await progress.Show(instance.HandleBindingsSaved(
                    () =>
                    {
                        BuildSnackbar(I18N.String(I18N.LinkDeviceLockedErrorContent)).Show();
                    },
                    progress.CancellationToken),
                500
            );

            // A null result shows nothing; only a result that reports failure shows its error
            // summary.
            if (saveResult != null && !saveResult.Success)
            {
                BuildSnackbar(saveResult.ErrorSummary).Show();
            }
        }

        public void OnNegativeResult(string tag)
        {
            var obj = JObject.Parse(tag);
            var deviceDef = obj[DeviceDefKey].ToString();
            var releaseStatus = obj[DeviceDefReleaseStatusKey].ToString();
            // A release status of exactly "development" scans Remote only; any other status,
            // including an empty string, scans All.
            StartDiscovery(deviceDef, releaseStatus,
                releaseStatus == "development" ? DdiScanSource.Remote : DdiScanSource.All);
        }

        public void OnNeutralResult(string tag)
        {

        }
    }
}
