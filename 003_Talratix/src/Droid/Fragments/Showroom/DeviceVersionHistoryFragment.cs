/*
 * Shows a device's version history. The device's name and release status go into the fragment
 * arguments, and OnCreate reads them back to build a ShowroomDeviceDetailViewModel. On each resume
 * the model's error is cleared. Loading starts only if the model is not yet initialized, and the
 * view is built either at once in OnCreateView or after the load completes. BindViewHolder fills
 * one version row: title, date, author card, and a changelog that appears only when non-empty.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom
{
    internal partial class DeviceVersionHistoryFragment : BaseShowroomChildFragment
    {
        public const string TAG = "DeviceVersionHistoryFragment";
        public const string NameKey = "Name";
        public const string ReleaseStatusKey = "ReleaseStatus";
        /// <summary>
        /// Keyed by the device name and release status taken from the arguments, which Android
        /// keeps when it recreates the fragment.
        /// </summary>
        private ShowroomDeviceDetailViewModel _viewModel;

        public static DeviceVersionHistoryFragment NewInstance(string softDeviceName, string releaseStatus)
        {
            var fragment = new DeviceVersionHistoryFragment();
            var args = new Bundle();
            args.PutString(NameKey, softDeviceName);
            args.PutString(ReleaseStatusKey, releaseStatus);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var name = Arguments.GetString(NameKey);
            var releaseStatus = Arguments.GetString(ReleaseStatusKey);
            _viewModel = new ShowroomDeviceDetailViewModel(name, releaseStatus);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_device_version_history);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Any error left from an earlier attempt is cleared on every resume, even when no new
            // load follows.
            _viewModel.ClearError();

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            // CreateView runs only if initialization reports success and the view has not been
            // destroyed while the await was pending; ConfigureAwait(true) brings the continuation
            // back to the UI context.
            if (await InitializeFragmentViewModelAsync(_viewModel).ConfigureAwait(true) && View != null)
            {
                CreateView(View);
            }
        }

        private void BindViewHolder(CachingViewHolder holder, ShowroomVersionSummaryViewModel version, int position)
        {
            // Row views come from the holder's cache, so a recycled row reuses its lookups.
            holder.FindCachedViewById<TextView>(Resource.Id.TxtTitle).Text = version.Version;
            holder.FindCachedViewById<TextView>(Resource.Id.TxtDate).Text = version.ReleaseDate;

            var userProfileArgs = new UserProfileArgs
            {
                DisplayName = version.FullName,
                Username = version.Username,
                IconUrl = version.UserIcon,
                IsCreator = version.IsCreator,
                IsMaker = version.IsMaker,
                IsEarlyAccess = version.IsEarlyAccess,
                IsInnovator = version.IsInnovator,
                IsPioneerClub = version.IsPioneerClub
            };

            // The author card shows the version's author with a Maker referral type.
            holder.FindCachedViewById<UserProfileCardView>(Resource.Id.Author).SetUserProfile(
                userProfileArgs, PublicProfileFragment.UserProfileReferralType.Maker);

            var lblChangeLog = holder.FindCachedViewById<TextView>(Resource.Id.LblChangeLog);
            var txtChangelog = holder.FindCachedViewById<TextView>(Resource.Id.TxtChangeLog);

            // The changelog label and text are shown or hidden together, so an empty changelog
            // leaves no heading behind.
            if (!string.IsNullOrEmpty(version.ChangeLog))
            {
                txtChangelog.Text = version.ChangeLog;
                txtChangelog.Show();
                lblChangeLog.Show();
            }
            else
            {
                txtChangelog.Hide();
                lblChangeLog.Hide();
            }
        }
    }
}
