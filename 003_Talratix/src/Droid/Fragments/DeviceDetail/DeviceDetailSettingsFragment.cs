/*
 * Shows the settings page for one device: owner name, notifications, version, configuration,
 * rename, remove and reset. OnCreate builds three view models from the argument names. OnResume
 * loads the settings and name view models through BeginLoadingAsync until both are initialized,
 * and CreateView then wires sections and buttons, showing owner-only items just to the owner.
 * Notification, version and configuration taps hand navigation to the parent fragment as
 * IDeviceDetailManager. Rename and remove pop back to the section root on success, while reset
 * asks for confirmation through a MessageDialogFragment whose positive answer returns to
 * OnPositiveResult.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    class DeviceDetailSettingsFragment : BaseHomeChildFragment, IMessageDialogResultReceiver
    {
        #region Attributes

        public const string TAG = "DeviceDetailSettingsFragment";

        private const string DeviceNameKey = "deviceName";
        private const string OwnerNameKey = "ownerName";
        /// <summary>
        /// Serves both as the reset dialog's tag and as the prefix OnPositiveResult matches to
        /// recognize that dialog's answer.
        /// </summary>
        private const string ResetDeviceKey = "resetDevice";


        private DeviceDetailSettingsViewModel _viewModel;
        private DeviceNameViewModel _deviceNameViewModel;
        private RemoveDeviceViewModel _removeDeviceViewModel;
        /// <summary>
        /// Set when the user opens the version page, so the next resume that finds the view models
        /// loaded refreshes the settings view model once.
        /// </summary>
        private bool _invalidateVmState;
        #endregion

        #region NewInstance

        public static DeviceDetailSettingsFragment NewInstance(string deviceName, string ownerName)
        {
            var args = new Bundle();
            args.PutString(DeviceNameKey, deviceName);
            args.PutString(OwnerNameKey, ownerName);

            var fragment = new DeviceDetailSettingsFragment { Arguments = args };
            return fragment;
        }

        #endregion

        #region BaseFragment

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //create viewmodels
            var deviceName = Arguments.GetString(DeviceNameKey);
            var ownerName = Arguments.GetString(OwnerNameKey);

            CreateViewModels(deviceName, ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.layout_device_detail_settings);
            // Builds at once only when data is already loaded; otherwise the first build follows
            // BeginLoadingAsync.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();


            ActionBarTitle = I18N.Format(I18N.DdsPageTitle, _viewModel.Name);
            
            // A refresh needs both view models loaded. If either is not, both are loaded again,
            // and _invalidateVmState stays set until a later resume finds them loaded.
            if (IsViewModelInitialized(_viewModel) && IsViewModelInitialized(_deviceNameViewModel))
            {
                if (_invalidateVmState)
                {
                    // The refresh runs in the background and the flag is cleared at once, so
                    // another resume before it finishes does not start a second refresh.
                    _viewModel.RefreshAsync(CancellationToken).FireAndForget();
                    _invalidateVmState = false;
                }
            }
            else
            {
                BeginLoadingAsync().FireAndForget();
            }
        }
        #endregion

        #region Asynchronous Methods

        /// <summary>
        /// All three view models are keyed by the same device and owner names taken from the
        /// arguments.
        /// </summary>
        private void CreateViewModels(string deviceName, string ownerName)
        {
            _viewModel = new DeviceDetailSettingsViewModel(deviceName, ownerName);
            _deviceNameViewModel = new DeviceNameViewModel(deviceName, ownerName);
            _removeDeviceViewModel = new RemoveDeviceViewModel(deviceName, ownerName, true);
        }

        private async Task BeginLoadingAsync()
        {
            // Only these two are loaded here. The list gets one success value, and the view is
            // built only when it is true.
            var viewModelList = new List<ConnectedViewModel> { _viewModel, _deviceNameViewModel};
            var loadSuccess = await InitializeFragmentViewModelAsync(viewModelList);
            if (loadSuccess)
            {
                CreateView(View);
            }
        }

        #endregion

        #region View Creation

        private void CreateView(View view)
        {
            // When data is refreshed, clear all bindings from this fragment
            // before re-creating the view and re-binding the viewmodel.

            BindingHelpers.DetatchAndClear(Bindings);

            #region Child settings fragments

            // The owner row is not clickable. It shows the owner's name to non-owners and is
            // hidden for the owner.
            var ownerLayout = view.FindViewById<RelativeLayout>(Resource.Id.owner_layout);
            ownerLayout.SetClickableForeground(false);


            // Unit owner info

            if (!_viewModel.IsOwner)
            {
                var ownerName = view.FindViewById<TextView>(Resource.Id.device_owner_name);
                ownerName.Text = _viewModel.DeviceOwnerName;
            }
            else
            {
                ownerLayout.Hide();
            }



            // Notification settings

            var notifications = view.FindViewById<RelativeLayout>(Resource.Id.notification_parent_section); ;
            // Each handler is removed before it is added because CreateView can run again on the
            // same views, and a double subscription would fire the action twice.
            notifications.Click -= NotificationClicked;
            notifications.Click += NotificationClicked;

            // Version

            var versionSection = view.FindViewById<RelativeLayout>(Resource.Id.version_section);
            if (_viewModel.IsOwner)
            {
                // version info

                var versionText = view.FindViewById<TextView>(Resource.Id.device_version_text);
                // The text follows _viewModel.Version through a binding kept in Bindings, which
                // the next CreateView detaches.
                Bindings.Add(this.SetBinding(() => _viewModel.Version, () => versionText.Text));

                versionSection.Click -= VersionClicked;
                versionSection.Click += VersionClicked;
            }
            else
            {
                versionSection.Hide();
            }

            // Configuration

            var configSection = view.FindViewById<RelativeLayout>(Resource.Id.configuration_parent_section);
            if (_viewModel.HasConfig)
            {
                // Shown explicitly so that a section hidden by an earlier build reappears once
                // configuration is available.
                configSection.Show();
                configSection.Click -= ConfigurationClicked;
                configSection.Click += ConfigurationClicked;
            }
            else
            {
                configSection.Hide();
            }

            #endregion

            #region Delete device
            var deleteButton = view.FindViewById<Button>(Resource.Id.remove_button);
            deleteButton.Click -= DeleteClicked;
            deleteButton.Click += DeleteClicked;
            #endregion

            #region Edit unit name
            var editNameButton = view.FindViewById<Button>(Resource.Id.edit_button);
            // Removed unconditionally but added back only for owners, so a rebuild for a non-owner
            // leaves the button without a handler.
            editNameButton.Click -= NameClicked;


            if (_viewModel.IsOwner)
            {
                editNameButton.Click += NameClicked;
                editNameButton.Show();
            }
            else
            {
                editNameButton.Hide();
            }


            #endregion

            #region Reset Button
            var resetButton = view.FindViewById<Button>(Resource.Id.reset_button);
            resetButton.Click -= ResetClicked;
            resetButton.Click += ResetClicked;
            #endregion
        }

        #endregion

        #region Event Handlers

        #region Child Settings Fragments

        #region Name
        private void NameClicked(object sender, EventArgs e)
        {
            // The dialog receives the current device name and owner username, and its NameChanged
            // event reports a completed rename.
            var fragment = NameEditDialogFragment.NewInstance(NameEditDialogFragment.ItemType.Device, _viewModel.DeviceName, _viewModel.OwnerUsername);
            fragment.NameChanged -= NameChanged;
            fragment.NameChanged += NameChanged;
            fragment.Show(FragmentManager, "Rename");
        }

        private void NameChanged(string newName)
        {
            // After a rename the page pops back to the section root before the snackbar confirms
            // it.
            FragmentController.PopBackStackHierarchical(SectionRootFragmentInstance);
            this.BuildSnackbar(I18N.String(I18N.DdDeviceRenameSuccess)).Show();
        }
        #endregion

        private void NotificationClicked(object sender, EventArgs e)
        {
            (ParentFragment as IDeviceDetailManager).ShowSettingsNotificationFragment();
        }

        private void VersionClicked(object sender, EventArgs e)
        {
            // Marks the state stale so that returning from the version page refreshes the settings
            // view model in OnResume.
            _invalidateVmState = true;
            (ParentFragment as IDeviceDetailManager).ShowSettingsVersionFragment();
        }

        private void ConfigurationClicked(object sender, EventArgs e)
        {
            (ParentFragment as IDeviceDetailManager).ShowConfiguration();
        }
        #endregion

        #region Delete device
        private void DeleteClicked(object sender, EventArgs e)
        {
            // Show confirmation alert dialog

            var helper = new RemoveDeviceHelper(Context, _viewModel, CancellationToken);
            helper.Removed -= DeviceRemoved;
            helper.Removed += DeviceRemoved;

            // Prompt the user for name confirmation; if confirmed,
            // the remove will continue.
            helper.TryRemove();
        }

        /// <summary>
        /// Receives the outcome from RemoveDeviceHelper. On success it leaves the removed device's
        /// pages by popping to the section root; on failure it stays and shows the error summary in
        /// a long snackbar.
        /// </summary>
        void DeviceRemoved(bool result, string errorSummary)
        {
            if (result)
            {
                FragmentController.PopBackStackHierarchical(SectionRootFragmentInstance);
                this.BuildSnackbar(I18N.String(I18N.DdDeviceRemoveSuccess)).Show();
            }
            else
            {
                this.BuildSnackbar(errorSummary, Snackbar.LengthLong).Show();
            }
        }

        #endregion

        #region Reset
        private void ResetClicked(object sender, EventArgs e)
        {
            
            // Passing this fragment as the receiver routes the user's choice back through the
            // IMessageDialogResultReceiver methods below, with ResetDeviceKey as the tag.
            var fragment = MessageDialogFragment.NewInstance(this,
                 I18N.Format(I18N.DdsResetDeviceDialogTitle, _viewModel.Name),
                 I18N.Format(I18N.DdsResetDeviceDialogSummary),
                 I18N.String(I18N.DdsResetDialogPrimaryButton),
                 I18N.String(I18N.DdsResetDialogSecondaryButton),
                 null,
                 ResetDeviceKey);
            fragment.Show(FragmentManager, ResetDeviceKey);
       }

        /// <summary>
        /// The reset runs under a fullscreen progress dialog built on the fragment's token. The
        /// dialog's own token goes to ResetAdapterAsync, and 500 is passed to Show with the task. A
        /// false result shows the view model's ErrorSummary.
        /// </summary>
        public async void OnPositiveResult(string tag)
        {
            // Prefix match: any tag beginning with ResetDeviceKey starts the reset.
            if (tag.StartsWith(ResetDeviceKey))
            {
                var progressDialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
                var alarmSuccess = await progressDialog.Show(_viewModel.ResetAdapterAsync(progressDialog.CancellationToken), 500);
                if (!alarmSuccess)
                {
                    this.BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
                }
            }
        }

        /// <summary>
        /// Declining or choosing the neutral answer needs no action.
        /// </summary>
        public void OnNegativeResult(string tag)
        { }

        public void OnNeutralResult(string tag)
        { }

        #endregion

        #endregion
    }
}
