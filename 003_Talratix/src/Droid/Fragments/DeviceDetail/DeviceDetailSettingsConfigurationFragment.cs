/*
 * Edits a device's configuration variables and sends them back to the device. After the model
 * loads, CreateView fills a DeviceConfigVarsView with the variables not marked Advanced and
 * registers each of its input holders with the view model. BeginLoadingAsync then restarts the
 * view model's observation. The Update button checks EnableUpdate and runs ReconfigureAsync behind
 * a progress dialog, reporting the outcome in a snackbar.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal class DeviceDetailSettingsConfigurationFragment : BaseHomeChildFragment
    {
        public const string TAG = "DeviceDetailSettingsConfigurationFragment";
        private const string DeviceNameKey = "deviceName";
        private const string OwnerNameKey = "ownerName";

        private string _deviceName;
        private string _ownerName;

        private DeviceDetailConfigViewModel _viewModel;

        private Button _updateButton;

        public static DeviceDetailSettingsConfigurationFragment NewInstance(string deviceName, string ownerName)
        {
            var fragment = new DeviceDetailSettingsConfigurationFragment();
            var args = new Bundle();
            args.PutString(DeviceNameKey, deviceName);
            args.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _deviceName = Arguments.GetString(DeviceNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);
            // The first argument is stored as the device name.
            // DeviceDetailManagerFragment.ShowConfiguration passes its device id in this position.
            _viewModel = new DeviceDetailConfigViewModel(_deviceName, _ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.DeviceDetailSettingsConfigurationLayout);
            // The same loaded-check pattern as the other fragments: a recreated view is filled at
            // once, and a first view is filled once BeginLoadingAsync finishes.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdsMenuConfiguration);
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                if (View != null)
                {
                    CreateView(View);
                    // Any earlier observation is awaited to a stop before a new one starts, so
                    // that two observers never run together. The new one is not awaited and runs
                    // until cancelled or stopped.
                    await _viewModel.StopObservingAsync(CancellationToken);
                    _viewModel.StartObservingAsync(CancellationToken).FireAndForget();
                }
            }
        }

        private void CreateView(View v)
        {
            var configVarsView = v.FindViewById<DeviceConfigVarsView>(Resource.Id.deviceSettingsConfigurationVars);
            // Only elements of type VariableViewModel whose definition is not Advanced are shown.
            // Every other element type is dropped by the type test.
            configVarsView.Initialize(_viewModel.ConfigService.Elements.Where(e => e is VariableViewModel && !(e as VariableViewModel).Def.Advanced).Select(e => e as VariableViewModel).AsEnumerable(), this);
            // The view model keeps the holders the view created, so that it can reach the values
            // entered in them.
            configVarsView.Holders.ForEach(h => _viewModel.AddHolder(h));
            _updateButton = v.FindViewById<Button>(Resource.Id.deviceSettingsConfigurationUpdateBtn);
            _updateButton.Click += UpdateClicked;
        }

        private async void UpdateClicked(object sender, EventArgs e)
        {
            // When EnableUpdate is false, a snackbar asks for the missing configuration and
            // nothing is sent.
            if (!_viewModel.EnableUpdate)
            {
                BuildSnackbar(I18N.String(I18N.DccPleaseFillInConfig)).Show();
                return;
            }

            var progressDialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
            // The reconfigure call uses the progress dialog's cancellation token, so cancelling
            // the dialog cancels the request.
            var updateSuccess = await progressDialog.Show(_viewModel.ReconfigureAsync(progressDialog.CancellationToken));
            if (updateSuccess)
            {
                BuildSnackbar(I18N.String(I18N.DccUpdateCompleteMsg), Snackbar.LengthShort).Show();
            }
            else
            {
                BuildSnackbar(_viewModel.ErrorSummary).Show();
            }
        }
    }
}
