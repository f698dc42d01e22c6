/*
 * Shows a device's email notification settings as two switches. Each switch is bound two-way to a
 * flag on DeviceDetailNotificationViewModel. The view model is built in OnCreate and loaded the
 * first time OnResume runs. The switches are wired up either in OnCreateView, if loading has
 * already finished, or in BeginLoadingAsync once it finishes. Flipping either switch saves the
 * whole settings object through SaveProfileAsync.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal class DeviceDetailSettingsNotificationFragment : BaseHomeChildFragment
    {

        public const string TAG = "DeviceDetailSettingsNotification";

        /// <summary>
        /// Makes saves run one at a time, so two quick toggles cannot send overlapping saves.
        /// </summary>
        readonly AsyncLock _toggleLock = new AsyncLock();

        DeviceDetailNotificationViewModel _viewModel;

        const string DeviceNameKey = "deviceName";
        const string OwnerNameKey = "ownerName";

        public static DeviceDetailSettingsNotificationFragment NewInstance(string name, string ownerName)
        {
            var args = new Bundle();
            args.PutString(DeviceNameKey, name);
            args.PutString(OwnerNameKey, ownerName);
            return new DeviceDetailSettingsNotificationFragment
            {
                Arguments = args
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The fragment's CancellationToken goes to the view model, so its work is tied to the
            // fragment's cancellation.
            _viewModel = new DeviceDetailNotificationViewModel(Arguments.GetString(DeviceNameKey),
                Arguments.GetString(OwnerNameKey), CancellationToken);
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdsNotificationTitle);
            // Loading starts only on the first resume. After that, the view was already built by
            // OnCreateView.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.device_detail_settings_notifications_fragment);
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }
            return view;
        }

        async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel);
            // The View check matters because the view may have been destroyed while loading. In
            // that case no switches are bound, and the next OnCreateView binds them instead.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        void CreateView(View view)
        {
            SetupCloudSwitch(view, Resource.Id.ds_notifications_alerts_switch, () => _viewModel.EmailAlerts);
            SetupCloudSwitch(view, Resource.Id.ds_notifications_requests_switch, () => _viewModel.EmailAccessRequests);
        }

        void SetupCloudSwitch(View view, int resourceId, Expression<Func<bool>> sourcePropertyExpression)
        {
            var cloudSwitch = view.FindViewById<CloudSwitch>(resourceId);
            // The two-way binding both shows the flag on the switch and writes the user's change
            // back into the view model before the save reads it.
            var binding = new Binding<bool, bool>(_viewModel, sourcePropertyExpression, cloudSwitch, () => cloudSwitch.Checked, BindingMode.TwoWay);
            // The binding is added to the base class's Bindings collection, which keeps a
            // reference to it.
            Bindings.Add(binding);
            // Every switch shares one save routine, because both flags belong to the same settings
            // object.
            cloudSwitch.ToggleAction = SaveProfileAsync;
        }

        /// <summary>
        /// Waits for any earlier save to finish, then saves the current settings. On failure it
        /// shows the view model's error summary in a snackbar. In every case it hands the result
        /// back to the switch.
        /// </summary>
        async Task<AsyncResult> SaveProfileAsync()
        {
            using (await _toggleLock.LockAsync())
            {
                var result = await _viewModel.SaveSettingsAsync(CancellationToken);
                if (!result.Success)
                    BuildSnackbar(_viewModel.ErrorSummary).Show();

                return result;
            }
        }
    }
}
