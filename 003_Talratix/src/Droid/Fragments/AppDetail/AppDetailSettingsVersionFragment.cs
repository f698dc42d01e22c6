/*
 * Shows an app's version details and lets the owner move the app to a newer version. OnCreate
 * builds the version view model from the arguments, and OnResume starts loading it once. The UI is
 * created in OnCreateView or after loading. When the app process is running, an update first asks
 * for confirmation through a message dialog. The confirmation returns to OnPositiveResult, which
 * stops the app and then updates it behind a progress dialog.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;


namespace Talratix.Droid.Fragments.AppDetail
{
    partial class AppDetailSettingsVersionFragment : BaseHomeChildFragment, IMessageDialogResultReceiver
    {
        public const string TAG = "AppDetailSettingsVersionFragment";

        const string AppNameKey = "appName";
        const string OwnerNameKey = "ownerName";
        /// <summary>
        /// Used both as the confirmation dialog's tag and as its fragment-manager tag.
        /// OnPositiveResult matches incoming tags against it by prefix.
        /// </summary>
        const string UpdateAppProcessKey = "updateProcess";

        string _appName;
        string _ownerName;

        AppDetailVersionViewModel _viewModel;

        Button _historyBtn;

        public static AppDetailSettingsVersionFragment NewInstance(string appName, string ownerName)
        {
            var fragment = new AppDetailSettingsVersionFragment();
            var bundle = new Bundle();

            bundle.PutString(AppNameKey, appName);
            bundle.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _appName = Arguments.GetString(AppNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);

            _viewModel = new AppDetailVersionViewModel(_appName, _ownerName, CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // wrap the view so we get a overlay on top of it
            var view = WrapView(inflater, container, Resource.Layout.FragmentAppSettingsVersion);
            // The view is filled at once only when the model is already loaded, for example when
            // the view is recreated. Otherwise BeginLoadingAsync fills it.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.AdsMenuVersionLabel);

            // Loading starts only while the model is uninitialized, so returning to this screen
            // does not reload it.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // this initializes the UI once the view model has been retrieved
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }



        // configures each list item
        void BindViewHolder(CachingViewHolder holder, AppVersionViewModel vm, int position)
        {
            // Each history row shows three values from its AppVersionViewModel: version, release
            // date and change log.
            holder.FindCachedViewById<TextView>(Resource.Id.versionLabel).Text = vm.Version;
            holder.FindCachedViewById<TextView>(Resource.Id.versionDateLabel).Text = vm.ReleaseDate;
            holder.FindCachedViewById<TextView>(Resource.Id.versionMessageLabel).Text = vm.ChangeLog;
        }

        //launches either the app detail or development detail fragments
        void ViewDefClicked(object sender, EventArgs e)
        {
            // Development versions have no store page, so a feature-unavailable dialog is shown
            // for them instead.
            if (_viewModel.CurrentVersion.IsDevelopment)
            {
                FeatureUnavailableDialogFragment.NewInstance(FeatureUnavailableDialogFragment.Feature.Studio).Show(FragmentManager, null);
            }
            else
            {
                // The store page is opened by the name taken from the app's own current version.
                var fragment = StoreAppDetailFragment.NewInstance(_viewModel.App.CurrentVersion.Name);
                FragmentController.LaunchFragment(fragment);
            }
        }

        // toggles the version history
        void HistoryClicked(object sender, EventArgs e)
        {
            // Only the model flag is flipped. Showing or hiding the history follows from that
            // flag.
            _viewModel.ShowVersionHistory = !_viewModel.ShowVersionHistory;
        }

        // updates this app
        async void UpdateClicked(object sender, EventArgs e)
        {
            // A running app is not updated directly. The confirmation dialog is given this
            // fragment as its result receiver, so confirming leads to OnPositiveResult.
            if (_viewModel.IsProcessRunning)
            {
                MessageDialogFragment.NewInstance(
                        this, 
                        I18N.String(I18N.AdsCantUpdateAppRunningTitle),
                        I18N.String(I18N.AdsCantUpdateAppRunningMessage),
                        I18N.String(I18N.AdsCantUpdateAppRunningAction),
                        I18N.String(I18N.AdsCantUpdateAppRunningCancel),
                        null,
                        UpdateAppProcessKey
                    ).Show(FragmentManager, UpdateAppProcessKey);
            }
            else
            {
                var dialog = new FullscreenProgressDialog<AsyncResult>(Context, CancellationToken);

                // The update runs under a full-screen progress dialog and receives the dialog's
                // cancellation token. A null result is ignored, and only a finished, unsuccessful
                // update shows the error summary.
                var result = await dialog.Show(_viewModel.UpdateProcessVersionAsync(dialog.CancellationToken));
                if (result != null)
                {
                    if (!result.Success)
                    {
                        BuildSnackbar(_viewModel.ErrorSummary).Show();
                    }
                }
            }
        }

        // stops the app and updates it
        async Task<bool> StopAndUpdateAsync(System.Threading.CancellationToken ctoken)
        {
            // If stopping fails, the update is skipped and false is returned, so the caller shows
            // the view model's error summary.
            if (!await _viewModel.StopAppAsync(ctoken))
            {
                return false;
            }
            else
            {
                var result = await _viewModel.UpdateProcessVersionAsync(ctoken);
                // Only the success flag of the update result is passed on.
                return result.Success;
            }
        }

        // callback for the user confirming that they want to close the app and update it
        public async void OnPositiveResult(string tag)
        {
            // Only the update confirmation is handled here. Tags that start with anything else are
            // ignored.
            if (tag.StartsWith(UpdateAppProcessKey))
            {
                var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);

                if (!await dialog.Show(StopAndUpdateAsync(dialog.CancellationToken)))
                {
                    BuildSnackbar(_viewModel.ErrorSummary).Show();
                }
            }
        }

        /// <summary>
        /// Declining the confirmation does nothing, so the running app stays on its current
        /// version.
        /// </summary>
        public void OnNegativeResult(string tag)
        {
        }

        public void OnNeutralResult(string tag)
        {
        }
    }
}
