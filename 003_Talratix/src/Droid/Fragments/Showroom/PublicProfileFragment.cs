/*
 * Displays another user's public profile: avatar, name, bio, badges, app and device statistics,
 * and two-column lists of their apps and devices. The username and a referral type are passed
 * through the argument bundle. The referral type only chooses the action bar title. Loading
 * follows the same pattern as the other showroom fragments: the view is built at once when the
 * view model is already initialized, or after the loading that OnResume starts. A share button
 * sends the user's share link as plain text through the system chooser.
 */
using Android.OS;

using Android.Views;
using Android.Widget;

using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using GalaSoft.MvvmLight.Helpers;
using Talratix.ViewModel;

using System.Threading.Tasks;
using Talratix.Droid.Utils;

using Android.Content;
namespace Talratix.Droid.Fragments.Showroom
{
    internal class PublicProfileFragment : BaseShowroomChildFragment
    {
        public enum UserProfileReferralType
        {
            User,
            Creator,
            Maker
        }

        public const string TAG = "PublicProfileFragment";

        public const string UsernameKey = "Username";
        public const string UserProfileReferralTypeKey = "UserProfileReferralType";

        private string _username;
        private UserProfileReferralType _referralType;

        private PublicProfileViewModel _viewModel;

        public static PublicProfileFragment NewInstance(string username, UserProfileReferralType referralType = UserProfileReferralType.User)
        {
            var fragment = new PublicProfileFragment();
            var bundle = new Bundle();
            bundle.PutString(UsernameKey, username);
            // The enum is stored as an int because a bundle cannot hold the enum type, and
            // OnCreate casts it back.
            bundle.PutInt(UserProfileReferralTypeKey, (int)referralType);
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _username = Arguments.GetString(UsernameKey);
            // GetInt returns 0 when the key is missing, which casts to User, the first enum
            // member.
            _referralType = (UserProfileReferralType)Arguments.GetInt(UserProfileReferralTypeKey);
            _viewModel = new PublicProfileViewModel(_username);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.view_public_profile);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Cleared on every resume, before any reload is attempted.
            _viewModel.ClearError();
            SetActionBarTitle();

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private void SetActionBarTitle()
        {
            // Any value outside the three members, such as a stray int from the bundle, falls to
            // the user title.
            switch (_referralType)
            {
                case UserProfileReferralType.User:
                    ActionBarTitle = I18N.String(I18N.ShwUserProfilePageTitle);
                    break;
                case UserProfileReferralType.Creator:
                    ActionBarTitle = I18N.String(I18N.ShwCreatorProfilePageTitle);
                    break;
                case UserProfileReferralType.Maker:
                    ActionBarTitle = I18N.String(I18N.ShwMakerProfilePageTitle);
                    break;
                default:
                    ActionBarTitle = I18N.String(I18N.ShwUserProfilePageTitle);
                    break;
            }
        }

        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel);
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        protected void CreateView(View v)
        {
            View bodyLayout = v.FindViewById(Resource.Id.bodyLayout);
            View errorText = v.FindViewById(Resource.Id.errorText);
            // When UserAvailable is false, only the error text is shown and none of the user
            // fields are read. Every access to _viewModel.User sits inside this branch.
            if (_viewModel.UserAvailable)
            {
                bodyLayout.Show();
                errorText.Hide();

                ImageView icon = v.FindViewById<ImageView>(Resource.Id.iconView);
                BindingHelpers.ApplyIconUrl(Context, icon, _viewModel.User.IconUrl, null, 0);
                
                v.FindViewById<TextView>(Resource.Id.displayNameText).Text = _viewModel.User.DisplayName;
                TextView bioText = v.FindViewById<TextView>(Resource.Id.userStatusText);
                bioText.Text = _viewModel.User.Bio;
                View badgesContainer = v.FindViewById(Resource.Id.badgesContainer);
                // The whole badge row is hidden when the user has no badges. Each badge below is
                // then shown or hidden by its own flag.
                badgesContainer.SetVisibilityToBool(_viewModel.User.HasBadges);
                ImageView creatorBadge = v.FindViewById<ImageView>(Resource.Id.creatorBadge);
                creatorBadge.SetVisibilityToBool(_viewModel.User.IsCreator);
                // The badge icon is requested even when the badge is hidden, since loading does
                // not depend on the visibility flag.
                BindingHelpers.ApplyIconUrl(creatorBadge, Context, _viewModel.User.CreatorBadgeIconUrl, null, 0);

                ImageView makerBadge = v.FindViewById<ImageView>(Resource.Id.makerBadge);
                makerBadge.SetVisibilityToBool(_viewModel.User.IsMaker);
                BindingHelpers.ApplyIconUrl(makerBadge, Context, _viewModel.User.MakerBadgeIconUrl, null, 0);

                ImageView earlyAccessBadge = v.FindViewById<ImageView>(Resource.Id.earlyAccessBadge);
                earlyAccessBadge.SetVisibilityToBool(_viewModel.User.IsEarlyAccess);
                BindingHelpers.ApplyIconUrl(earlyAccessBadge, Context, _viewModel.User.EarlyAccessBadgeIconUrl, null, 0);
                earlyAccessBadge.SetTooltipText(I18N.String(I18N.CommonEABadgeTooltipText));

                ImageView innovatorBadge = v.FindViewById<ImageView>(Resource.Id.innovatorBadge);
                innovatorBadge.SetVisibilityToBool(_viewModel.User.IsInnovator);
                BindingHelpers.ApplyIconUrl(innovatorBadge, Context, _viewModel.User.InnovatorBadgeIconUrl, null, 0);

                ImageView pioneerBadge = v.FindViewById<ImageView>(Resource.Id.pioneerBadge);
                pioneerBadge.SetVisibilityToBool(_viewModel.User.IsPioneerClub);
                BindingHelpers.ApplyIconUrl(pioneerBadge, Context, _viewModel.User.PioneerClubBadgeIconUrl, null, 0);
                pioneerBadge.SetTooltipText(I18N.String(I18N.CommonPCBadgeTooltipText));

                AppStatsCardView appStatsCardView = v.FindViewById<AppStatsCardView>(Resource.Id.appStatsCardView);
                appStatsCardView.SetData(_viewModel.PublishedAppCount, _viewModel.AppAddCount);

                DeviceStatsCardView deviceStatsCardView = v.FindViewById<DeviceStatsCardView>(Resource.Id.deviceStatsCardView);
                // Four figures are passed in a fixed order: published devices, fulfilled
                // maker-wanted requests, device adds and apps published for devices.
                deviceStatsCardView.SetData(_viewModel.PublishedDeviceCount, _viewModel.MakerWantedFulfilledCount, _viewModel.DeviceAddCount, _viewModel.AppsPublishedForDevicesCount);

                v.FindViewById<StoreItemListView>(Resource.Id.appRowView).SetStoreItemListAdapter(_viewModel.Apps, this, false, columnCount: 2);
                v.FindViewById<StoreItemListView>(Resource.Id.deviceRowView).SetStoreItemListAdapter(_viewModel.Devices, this, false, columnCount: 2);

                View shareButton = v.FindViewById<ImageButton>(Resource.Id.shareButton2);
                // Removing the handler before adding it keeps a rebuilt view from sharing twice
                // per tap.
                shareButton.Click -= ShareClicked;
                shareButton.Click += ShareClicked;
            }
            else
            {
                errorText.Show();
                bodyLayout.Hide();
            }
        }

        /// <summary>
        /// Reads _viewModel.User, so it is only reachable once CreateView has wired it for an
        /// available user.
        /// </summary>
        public void ShareClicked(object sender, System.EventArgs e)
        {
            Intent sendIntent = new Intent();
            sendIntent.SetAction(Intent.ActionSend);
            sendIntent.PutExtra(Intent.ExtraText, _viewModel.User.ShareLink);
            sendIntent.SetType("text/plain");
            StartActivity(Intent.CreateChooser(sendIntent, I18N.String(I18N.ShwShareUsing)));
        }
    }
}
