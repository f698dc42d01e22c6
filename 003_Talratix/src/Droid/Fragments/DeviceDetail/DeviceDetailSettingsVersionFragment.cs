/*
 * Shows a device's version settings: a version picker, a version history list, and an update
 * action. OnCreate reads the device and owner names from the arguments into a
 * DeviceDetailVersionViewModel. OnResume starts loading once, and the view is built either in
 * OnCreateView or after loading finishes. The update path asks the view model whether an update is
 * allowed. If so, it runs the update behind a full-screen progress dialog and acts on the result.
 * An early-access vote result opens a confirmation dialog, and that dialog's positive answer comes
 * back through OnPositiveResult to open the voting page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using Talratix.Droid.Fragments.Showroom;
using static Talratix.I18N;
using static Talratix.Droid.Fragments.Dialog.FeatureUnavailableDialogFragment;
using Talratix.Droid.Fragments.Dialog;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal partial class DeviceDetailSettingsVersionFragment : BaseHomeChildFragment, IMessageDialogResultReceiver
    {

        public const string TAG = nameof(DeviceDetailSettingsVersionFragment);

        const string DeviceNameKey = "deviceName";
        const string OwnerNameKey = "ownerName";
        /// <summary>
        /// Used both as the dialog's result tag and as its FragmentManager tag. OnPositiveResult
        /// matches the result tag by prefix.
        /// </summary>
        const string VoteVettingKey = "voteVetting";
        /// <summary>
        /// Tag for the dialog that explains a shared device cannot be updated. OnPositiveResult
        /// ignores it, so that dialog only informs the user.
        /// </summary>
        const string SharedKey = "shared";

        string _deviceName;
        string _ownerName;

        DeviceDetailVersionViewModel _viewModel;
        Button _historyBtn;

        Spinner _versionPicker;
        SpinnerArrayAdapter _versionPickerAdapter;

        /// <summary>
        /// Stores both names in the argument bundle so OnCreate can rebuild the view model after
        /// the fragment is recreated.
        /// </summary>
        public static DeviceDetailSettingsVersionFragment NewInstance(string deviceName, string ownerName)
        {
            var fragment = new DeviceDetailSettingsVersionFragment();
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
            _viewModel = new DeviceDetailVersionViewModel(_deviceName, _ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.device_detail_settings_version);
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = String(AdsMenuVersionLabel);
            // This mirrors OnCreateView: loading starts only while the view model is
            // uninitialized. Once it is loaded, a recreated view is built straight away.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel);
            // Skips building the view if it was destroyed during loading. A later OnCreateView
            // then builds it from the loaded model.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// Fills one history row with a version's number, release date and change log. It then
        /// builds UserProfileArgs from the author's fields so the profile card can show that user
        /// with the Maker referral type.
        /// </summary>
        void BindViewHolder(CachingViewHolder holder, VersionViewModel vm, int position)
        {
            holder.FindCachedViewById<TextView>(Resource.Id.version_history_item_heading).Text = vm.Version;
            holder.FindCachedViewById<TextView>(Resource.Id.version_history_item_sub_heading).Text = vm.ReleaseDate;
            holder.FindCachedViewById<TextView>(Resource.Id.version_history_item_details).Text = vm.ChangeLog;
            var user = new UserProfileArgs
            {
                DisplayName = vm.FullName,
                Username = vm.Username,
                IconUrl = vm.UserIcon,
                IsCreator = vm.IsCreator,
                IsMaker = vm.IsMaker,
                IsEarlyAccess = vm.IsEarlyAccess,
                IsInnovator = vm.IsInnovator
            };
            holder.FindCachedViewById<UserProfileCardView>(Resource.Id.version_history_item_user_profile).SetUserProfile(user, PublicProfileFragment.UserProfileReferralType.Maker);
        }

        void ViewDefClicked(object sender, EventArgs e)
        {
            // Development versions cannot be viewed in the store, so the feature-unavailable
            // dialog for the Studio feature opens instead.
            if (_viewModel.SelectedVersion.IsDevelopment)
            {
                FeatureUnavailableDialogFragment.NewInstance(Feature.Studio).Show(FragmentManager, null);
                return;
            }

            // Opens the store page for this device's soft device name, at the selected version's
            // release status.
            var frag = StoreDeviceDetailFragment.NewInstance(_viewModel.SoftDeviceName, _viewModel.SelectedVersion.ReleaseStatus);
            FragmentController.LaunchFragment(frag, null);
        }

        void HistoryClicked(object sender, EventArgs e)
        {
            // Only flips the view model flag. Whatever is bound to ShowVersionHistory reacts to
            // the change.
            _viewModel.ShowVersionHistory = !_viewModel.ShowVersionHistory;
        }

        async void UpdateClicked(object sender, EventArgs e)
        {
            var updateReason = _viewModel.CanUpdate();
            // Other CanUpdate results besides OK and SHARED do nothing.
            if (updateReason == DeviceDetailVersionViewModel.CanUpdateReason.OK)
            {
                var dialog = new FullscreenProgressDialog<DeviceVersionUpdateResult>(Context, CancellationToken);
                // The progress dialog's own cancellation token goes to the update, so that token
                // can stop it. The dialog's Show completes with the update's result.
                switch (await dialog.Show(_viewModel.UpdateDeviceVersionAsync(dialog.CancellationToken)))
                {
                    case DeviceVersionUpdateResult.SUCCESSFUL_UPDATE:
                        break;
                    case DeviceVersionUpdateResult.SUCCESSFUL_UPDATE_WITH_EA_VOTE:
                        // After an update that triggered an early-access vote, the user is asked
                        // whether to vote. A Yes answer reaches OnPositiveResult under
                        // VoteVettingKey.
                        MessageDialogFragment.NewInstance(this, String(VoteVersionChangeDialogTitle),
                        String(VoteVersionChangeDialogMessage), String(VoteVersionChangeDialogYes), String(VoteVersionChangeDialogNo),
                        null, VoteVettingKey).Show(FragmentManager, VoteVettingKey);
                        break;
                    case DeviceVersionUpdateResult.FAILED:
                        BuildSnackbar(_viewModel.ErrorSummary).Show();
                        break;
                    default:
                        // Any result value not handled above throws here rather than being
                        // ignored.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (updateReason == DeviceDetailVersionViewModel.CanUpdateReason.SHARED)
            {
                // Only a primary button text is given, so the dialog offers a single
                // acknowledgement.
                MessageDialogFragment.NewInstance(this,
                        String(I18N.DdsVersionPageCantUpdateSharedTitle),
                        String(I18N.DdsVersionPageCantUpdateSharedContent), String(I18N.DdsVersionPageCantUpdateSharedPrimaryText), null, null,
                        SharedKey).Show(FragmentManager, SharedKey);
            }

        }

        public void OnPositiveResult(string tag)
        {
            // A prefix match is used, so any tag beginning with the vote key opens the voting page
            // for this device.
            if (tag.StartsWith(VoteVettingKey))
            {
                FragmentController.LaunchFragment(VettingVersionVoteFragment.NewInstance(_viewModel.SoftDeviceName), nameof(VettingVersionVoteFragment));
            }
        }

        public void OnNegativeResult(string tag)
        {
            //no-op
        }

        public void OnNeutralResult(string tag)
        {
            //no-op
        }

        /// <summary>
        /// Feeds the version list to the spinner. It uses the same row layout for the closed
        /// spinner and for its drop-down, and shows an indicator on rows whose version is new.
        /// </summary>
        class SpinnerArrayAdapter : ObservableAdapter<VersionViewModel>
        {
            readonly LayoutInflater _inflater;

            public SpinnerArrayAdapter(Context context, ObservableCollection<VersionViewModel> availibleVersions)
            {
                _inflater = LayoutInflater.From(context);
                DataSource = availibleVersions;
            }

            public override View GetDropDownView(int position, View convertView, ViewGroup parent)
            {
                return CreateItemView(position, convertView, parent);
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                return CreateItemView(position, convertView, parent);
            }

            /// <summary>
            /// Matches versions by their Version string rather than by reference. For example, with
            /// versions "1.0" and "1.1", an item whose Version is "1.1" gives 1. Returns -1 when
            /// nothing matches.
            /// </summary>
            public int GetPosition(VersionViewModel item)
            {
                for (int i = 0; i < DataSource.Count; i++)
                {
                    if (DataSource[i].Version == item.Version)
                    {
                        return i;
                    }
                }
                return -1;
            }

            View CreateItemView(int position, View convertView, ViewGroup parent)
            {
                // Reuses the recycled row when one is given, and inflates the layout only when
                // there is none.
                if (convertView == null)
                {
                    convertView = _inflater.Inflate(Resource.Layout.version_header_item, parent, false);
                }

                var versionNameView = convertView.FindViewById<TextView>(Resource.Id.connected_device_version);
                var availableIndicator = convertView.FindViewById<TextView>(Resource.Id.connected_device_available);

                var model = DataSource[position];
                versionNameView.Text = model.Version;
                // The new-version indicator is shown or hidden according to IsNew.
                availableIndicator.Visibility = BindingHelpers.ConvertBoolToViewState(model.IsNew);
                return convertView;
            }

        }
    }
}
