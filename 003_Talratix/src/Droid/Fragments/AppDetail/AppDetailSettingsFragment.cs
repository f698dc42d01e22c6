using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.AppDetail
{
    /// <summary>
    /// Settings hub for an installed app, leading to sharing info, notifications, version, rename
    /// and delete.
    /// </summary>
    class AppDetailSettingsFragment : BaseHomeChildFragment
    {
        public const string TAG = "AppDetailSettingsFragment";

        const string AppNameKey = "appName";
        const string OwnerNameKey = "ownerName";


        string _appName;
        string _ownerName;

        AppDetailSettingsViewModel _viewModel;
        AppNameViewModel _appNameViewModel;

        /// <summary>
        /// Set when the version screen is opened, so that coming back refreshes the version shown
        /// here.
        /// </summary>
        bool _invalidateVm;

        // returns a new instance of the fragment
        public static AppDetailSettingsFragment NewInstance(string appName, string ownerName)
        {
            var fragment = new AppDetailSettingsFragment();
            var bundle = new Bundle();

            bundle.PutString(AppNameKey, appName);
            bundle.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = bundle;               
            
            return fragment;
        }

        // called when the fragment is created, sets up the view models
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _appName = Arguments.GetString(AppNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);
            _viewModel = new AppDetailSettingsViewModel(_appName, _ownerName, CancellationToken);
            _appNameViewModel = new AppNameViewModel(_appName, _ownerName);
        }

        // called to create the view
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // wrap the view so we get a overlay on top of it
            var view = WrapView(inflater, container, Resource.Layout.FragmentAppSettings);
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.AdpSettingsButtonToolTip);

            // reattach our event handlers
            _viewModel.OnAccessRemoved -= OnAccessRemoved;
            // Removing the handler first keeps it attached exactly once, however many times
            // OnResume runs.
            _viewModel.OnAccessRemoved += OnAccessRemoved;

            // Both view models must be loaded; if either one is not, both are loaded again
            // together.
            if ((!IsViewModelInitialized(_viewModel)) || (!IsViewModelInitialized(_appNameViewModel)))
            {
                // load the view models for this fragment
                BeginLoadingAsync().FireAndForget();
            }
            else if (_invalidateVm)
            {
                // if one of our views changed, refresh the view model
                _viewModel.RefreshAsync(CancellationToken).FireAndForget();
            }

        }

        public override void OnPause()
        {
            base.OnPause();

            // detach our event handlers
            _viewModel.OnAccessRemoved -= OnAccessRemoved;
        }

        async Task BeginLoadingAsync()
        {
            // CreateView runs only when both view models load, and only if the view still exists.
            if (await InitializeFragmentViewModelAsync(new List<ConnectedViewModel> {_viewModel, _appNameViewModel}))
            {
                // create child views once our viewmodel is loaded
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        // Groups the initialization of child views
        void CreateView(View v)
        {

            // let user share disabled for non-owners
            var shareButton = v.FindViewById<RelativeLayout>(Resource.Id.shareView);
            // Non-owners see who shared the app but cannot tap it; owners do not see the share row
            // at all.
            if (!_viewModel.IsOwner)
            {
                v.FindViewById<TextView>(Resource.Id.sharedFromLabel).Text = _viewModel.OwnerName;
                shareButton.SetClickableForeground(false);
            }
            else
            {
                shareButton.Hide();
            }

            // prepare notifications
            var notificationView = v.FindViewById<RelativeLayout>(Resource.Id.appNotificationView);
            // CreateView can run more than once, so each handler is removed before it is added to
            // avoid double clicks.
            notificationView.Click -= NotificationClicked;
            notificationView.Click += NotificationClicked;

            // prepare version
            var versionView = v.FindViewById<RelativeLayout>(Resource.Id.versionView);
            // Only owners of a released version can change it; development versions hide the row.
            if (_viewModel.IsOwner && (!_viewModel.IsDevelopmentVersion))
            {
                var versionText = v.FindViewById<TextView>(Resource.Id.versionLabel);
                Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.Version, versionText, () => versionText.Text));
                versionView.Click -= VersionClicked;
                versionView.Click += VersionClicked;
            }
            else
            {
                // hide the change version view if disabled
                versionView.Hide();
            }

            // prepare name
            var nameBtn = v.FindViewById<Button>(Resource.Id.nameBtn);
            // The handler is always removed first, so a view that changes from owner to non-owner
            // keeps no old handler.
            nameBtn.Click -= NameClicked;
            if (_viewModel.IsOwner)
            {
                nameBtn.Click += NameClicked;
                nameBtn.Show();
            }
            else
            {
                nameBtn.Hide();
            }

            // prepare delete
            var deleteBtn = v.FindViewById<Button>(Resource.Id.deleteBtn);
            deleteBtn.Click -= DeleteClicked;
            deleteBtn.Click += DeleteClicked;
        }

        // show a snackbar saying permissions to app were removed, and close out the fragment
        void OnAccessRemoved(object sender, AccessRemovedEventArgs e)
        {
            BuildSnackbar(e.Title).Show();
            // Access is gone, so this goes back to the section root rather than to a parent screen
            // that would also fail.
            FragmentController.PopBackStackHierarchical(SectionRootFragmentInstance);
        }

        // when the edit name button is clicked
        void NameClicked(object sender, EventArgs e)
        {
            var fragment = NameEditDialogFragment.NewInstance(NameEditDialogFragment.ItemType.App, _viewModel.AppName, _viewModel.OwnerUsername);
            fragment.NameChanged -= NameChanged;
            fragment.NameChanged += NameChanged;
            fragment.Show(FragmentManager, "Rename");
        }

        // when the app name changed
        void NameChanged(string newName)
        {
            // pop the page since we can't really update everything anyway
            FragmentController.PopBackStackHierarchical(SectionRootFragmentInstance);
            BuildSnackbar(I18N.String(I18N.AdpAppRenameSuccess), Snackbar.LengthShort).Show();
        }

        // launches the version fragment 
        void VersionClicked(object sender, EventArgs e)
        {
            _invalidateVm = true;
            var fragment = AppDetailSettingsVersionFragment.NewInstance(_appName, _ownerName);
            FragmentController.LaunchFragment(fragment);
        }

        // launches the notification fragment
        void NotificationClicked(object sender, EventArgs e)
        {
            var fragment = AppDetailSettingsNotificationFragment.NewInstance(_viewModel.AppName, _viewModel.OwnerUsername);
            FragmentController.LaunchFragment(fragment, AppDetailSettingsNotificationFragment.TAG);
        }

        // when the remove app button is clicked
        void DeleteClicked(object sender, EventArgs e)
        {
            // RemoveAppHelper decides on the confirm and retry steps; this fragment only reacts to
            // Removed.
            var retryStrategy = new RemoveAppHelper(Context, _viewModel, CancellationToken);
            // Removing first keeps a single subscription on this helper instance.
            retryStrategy.Removed -= AppRemoved;
            retryStrategy.Removed += AppRemoved;
            retryStrategy.TryRemove();
        }

        // once an app has been removed
        void AppRemoved(bool result, string errorSummary)
        {
            if (!result)
            {
                BuildSnackbar(errorSummary).Show();
            }
            else
            {
                // pop to top of settings, because the app is gone
                FragmentController.PopBackStackHierarchical(SectionRootFragmentInstance);

                BuildSnackbar(I18N.String(I18N.AdpAppRemoveSuccess), Snackbar.LengthShort).Show();
            }
        }

    }
}
