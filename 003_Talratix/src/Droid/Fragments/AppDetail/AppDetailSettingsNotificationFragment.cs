/*
 * Shows an app's notification settings as a switch bound to the email alert setting. OnCreate
 * builds the view model from the app and owner names in the arguments. OnResume starts loading it
 * if needed, and the UI is built either in OnCreateView, when the model is already loaded, or in
 * BeginLoadingAsync, once loading finishes. Toggling the switch runs SaveProfileAsync, and saves
 * are serialized by a shared lock.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Nito.AsyncEx;

namespace Talratix.Droid.Fragments.AppDetail
{
    class AppDetailSettingsNotificationFragment : BaseHomeChildFragment
    {
        public const string TAG = "AppDetailSettingsNotification";

        AppDetailNotificationViewModel _viewModel;

        /// <summary>
        /// Shared by every toggle, so a second tap waits until the earlier SaveSettingsAsync call
        /// has finished instead of saving at the same time.
        /// </summary>
        readonly AsyncLock _toggleLock = new AsyncLock();

        const string AppNameKey = "appName";
        const string OwnerNameKey = "ownerName";

        public static AppDetailSettingsNotificationFragment NewInstance(string name, string ownerName)
        {
            var bundle = new Bundle();
            bundle.PutString(AppNameKey, name);
            bundle.PutString(OwnerNameKey, ownerName);
            return new AppDetailSettingsNotificationFragment()
            {
                Arguments = bundle
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _viewModel = new AppDetailNotificationViewModel(Arguments.GetString(AppNameKey), Arguments.GetString(OwnerNameKey), CancellationToken);

        }

        public override void OnResume()
        {
            base.OnResume();
            
            ActionBarTitle = I18N.String(I18N.AdsNotificationTitle);

            // Loading only happens the first time. On a later resume the loaded model is kept and
            // the view was already built in OnCreateView.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.FragmentAppNotification);
            // When the view is recreated after the model has loaded, the switch is bound right
            // away. Otherwise BeginLoadingAsync binds it later.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }
            return view;
        }

        async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                var view = View;
                // The fragment's view may be gone by the time loading finishes, and then binding
                // is skipped.
                if (view != null)
                {
                    CreateView(view);
                }
            }
        }

        void CreateView(View view)
        {
            SetupCloudSwitch(view, Resource.Id.appEmailAlert, () => _viewModel.EmailAlerts);

        }

        void SetupCloudSwitch(View view, int resourceId, System.Linq.Expressions.Expression<Func<bool>> sourcePropertyExpression)
        {
            var cloudSwitch = view.FindViewById<CloudSwitch>(resourceId);
            // The two-way binding keeps the model's EmailAlerts value and the switch's Checked
            // state in step in both directions.
            var settingsBinding = new Binding<bool, bool>(_viewModel, sourcePropertyExpression,
                                                              cloudSwitch, () => cloudSwitch.Checked, BindingMode.TwoWay);
            Bindings.Add(settingsBinding);

            // the ToggleAction provides a way to override a switches toggle behavior, in this case it's to 
            // prevent toggling immediately.  this gives the app a chance validate connectivity and other 
            // service requests before allowing the toggle to take place, insuring that the switch is not incorrectly
            // set
            cloudSwitch.ToggleAction = SaveProfileAsync;            
        }

        async Task<AsyncResult> SaveProfileAsync()
        {
            // The lock is held across the save, so the status returned to the switch matches this
            // save alone.
            using (await _toggleLock.LockAsync())
            {
                var status = await _viewModel.SaveSettingsAsync(CancellationToken);
                if (!status.Success)
                {
                    BuildSnackbar(_viewModel.ErrorSummary).Show();
                }

                // The status goes back to the switch's ToggleAction, so a failed save leaves the
                // switch state up to the switch, and the user sees the error summary.
                return status;
            }
        }


    }
}
