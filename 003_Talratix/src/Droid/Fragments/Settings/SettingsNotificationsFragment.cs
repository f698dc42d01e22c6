/*
 * Settings page with twelve switches, each bound two-way to the Email flag of one notification
 * category in NotificationSettingsViewModel. Unlike the other settings pages, it reloads on every
 * resume: it refreshes once the model is initialized and initializes it otherwise. Each switch's
 * toggle saves the whole settings object. An AsyncLock makes overlapping saves run one after
 * another, and a failure shows a snackbar and hands the result back to the switch.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;

using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

using GalaSoft.MvvmLight.Helpers;

using Nito.AsyncEx;

namespace Talratix.Droid.Fragments.Settings
{
    class SettingsNotificationsFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(SettingsNotificationsFragment);

        public NotificationSettingsViewModel _viewModel;

        /// <summary>
        /// Shared by all switches, so rapid toggles queue instead of sending saves at the same
        /// time.
        /// </summary>
        private readonly AsyncLock toggleLock = new AsyncLock();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new NotificationSettingsViewModel();
        }

        private async Task BeginLoadingAsync()
        {
            bool success;

            // A model that is already initialized only refreshes; this is what picks up changes
            // made elsewhere since the last visit.
            if (IsViewModelInitialized(_viewModel))
            {
                success = await _viewModel.RefreshAsync(CancellationToken);
            }
            else
            {
                success = await InitializeFragmentViewModelAsync(_viewModel);
            }

            // The view is built only when the load worked and the fragment still has a view after
            // the await.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = WrapView(inflater, container, Resource.Layout.fragment_settings_notification);

            // Fills the switches straight away when the view is recreated with data already
            // loaded; OnResume still reloads afterwards.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.SettingsLabelNotificationsTitle);

            BeginLoadingAsync().FireAndForget();
        }

        private void CreateView(View view)
        {
            SetupCloudSwitch(view, Resource.Id.switch_user_sharing, () => _viewModel.NotificationSettings.AppShared.Email);
            SetupCloudSwitch(view, Resource.Id.switch_app_general, () => _viewModel.NotificationSettings.AppAlerts.Email);
            SetupCloudSwitch(view, Resource.Id.switch_device_alerts, () => _viewModel.NotificationSettings.DeviceAlerts.Email);
            SetupCloudSwitch(view, Resource.Id.switch_device_access, () => _viewModel.NotificationSettings.DeviceAccess.Email);
            SetupCloudSwitch(view, Resource.Id.switch_device_ownership, () => _viewModel.NotificationSettings.DeviceOwnership.Email);
            SetupCloudSwitch(view, Resource.Id.switch_device_board_request, () => _viewModel.NotificationSettings.MakerWanted.Email);
            SetupCloudSwitch(view, Resource.Id.switch_user_publishing, () => _viewModel.NotificationSettings.Publishing.Email);
            SetupCloudSwitch(view, Resource.Id.switch_new_review, () => _viewModel.NotificationSettings.NewReview.Email);
            SetupCloudSwitch(view, Resource.Id.switch_question_answered, () => _viewModel.NotificationSettings.QuestionAnswered.Email);
            SetupCloudSwitch(view, Resource.Id.switch_new_apps, () => _viewModel.NotificationSettings.NewApps.Email);
            SetupCloudSwitch(view, Resource.Id.switch_new_devices, () => _viewModel.NotificationSettings.NewDevices.Email);
            SetupCloudSwitch(view, Resource.Id.switch_new_device_board_request, () => _viewModel.NotificationSettings.NewMakerWanted.Email);
        }

        /// <summary>
        /// The binding takes the view model property as source and the switch's Checked as target
        /// in TwoWay mode, so loaded values show on the switch and flips write back to the model.
        /// The binding goes into Bindings so it lives as long as the fragment's other bindings.
        /// </summary>
        private void SetupCloudSwitch(View view, int resourceId, Expression<Func<bool>> sourcePropertyExpression)
        {
            var fancySwitch = view.FindViewById<CloudSwitch>(resourceId);
            var switchBinding = new Binding<bool, bool>(
                _viewModel, sourcePropertyExpression,
                fancySwitch, () => fancySwitch.Checked,
                GalaSoft.MvvmLight.Helpers.BindingMode.TwoWay);

            Bindings.Add(switchBinding);
            // Every switch uses the same save, so one toggle sends all twelve flags as they
            // currently stand in the model.
            fancySwitch.ToggleAction = SaveProfileAsync;
        }

        private async Task<AsyncResult> SaveProfileAsync()
        {
            // Held across the whole save, so a second toggle waits until the first save and its
            // snackbar are done.
            using (await toggleLock.LockAsync())
            {
                bool isSuccess = await _viewModel.SaveSettingsAsync(CancellationToken);

                if (!isSuccess)
                {
                    BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
                    // The failure result carries the error summary back to the switch; success
                    // returns an empty message.
                    return new AsyncResult(isSuccess, _viewModel.ErrorSummary);
                }

                return new AsyncResult(isSuccess, "");
            }
        }
    }
}
