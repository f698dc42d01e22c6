/*
 * Compact profile card showing a user's avatar, display name and badges. The view-model overload
 * of SetUserProfile copies the author fields into UserProfileArgs and picks a referral type from
 * the item type. It then calls the args overload, which fills the views, stores the username and
 * referral type, and wires the click handler. A click raises Clicked with the username when anyone
 * has subscribed; otherwise it opens the public profile fragment through the hosting
 * IFragmentController.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Showroom;
using Talratix.ViewModel;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load.Resource.Drawable;
using Com.Bumptech.Glide.Request;
using Talratix.Droid.Fragments.Showroom.Operations;
using static Talratix.Droid.Fragments.Showroom.PublicProfileFragment;

namespace Talratix.Droid.Views
{
    /// <summary>
    /// Plain data holder for one profile. The string properties start as empty strings rather than
    /// null, and every flag defaults to false.
    /// </summary>
    internal sealed class UserProfileArgs
    {
        public string DisplayName { get; set; } = "";
        public string Username { get; set; } = "";
        public string IconUrl { get; set; } = "";
        public bool IsCreator { get; set; }
        public bool IsMaker { get; set; }
        public bool IsEarlyAccess { get; set; }
        public bool IsInnovator { get; set; }
        public bool IsPioneerClub { get; set; }
        /// <summary>
        /// The view-model overload never sets this flag, so only callers of the args overload can
        /// get the 120 dp avatar.
        /// </summary>
        public bool LargeProfileImage { get; set; }
    }

    internal sealed class UserProfileCardView : RelativeLayout
    {
        /// <summary>
        /// Subscribing to this event replaces the default navigation to the public profile page.
        /// </summary>
        public event UserClickHandler Clicked;

        public delegate void UserClickHandler(string username);

        private readonly ImageView _iconImg;
        private readonly TextView _nameText;
        private readonly ImageView _badgeCreatorImg;
        private readonly ImageView _badgeMakerImg;
        private readonly ImageView _badgeEAImg;
        private readonly ImageView _badgeInnovatorImg;
        private readonly ImageView _badgePioneerImg;
        private readonly View _nameDivider;
        private string _username;
        private UserProfileReferralType _referralType;

        public UserProfileCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Inflating with attachToRoot true returns the root, so v is this card. The foreground
            // set below therefore covers the whole card.
            var v = ((LayoutInflater)context.GetSystemService("layout_inflater")).Inflate(Resource.Layout.UserProfileCard, this, true);

            _iconImg = FindViewById<ImageView>(Resource.Id.userprofileIcon);
            _nameText = FindViewById<TextView>(Resource.Id.userProfileName);
            _badgeCreatorImg = FindViewById<ImageView>(Resource.Id.badgeCreatorImg);
            _badgeMakerImg = FindViewById<ImageView>(Resource.Id.badgeMakerImg);
            _badgeEAImg = FindViewById<ImageView>(Resource.Id.badgeEAImg);
            _badgeInnovatorImg = FindViewById<ImageView>(Resource.Id.badgeInnovatorImg);
            _badgePioneerImg = FindViewById<ImageView>(Resource.Id.badgePioneerImg);
            _nameDivider = FindViewById<View>(Resource.Id.userProfileNameDivider);
            // The early-access tooltip is set once here, because its text does not depend on the
            // profile.
            _badgeEAImg.SetTooltipText(I18N.String(I18N.CommonEABadgeTooltipText));

            // Resolves the theme's selectableItemBackground attribute so the card shows the
            // standard pressed feedback as its foreground.
            var tv = new TypedValue();
            base.Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, tv,
                true);
            v.Foreground = base.Context.GetDrawable(tv.ResourceId);
        }

        public void SetUserProfile(ShowroomItemDetailViewModel vm)
        {
            var userProfileArgs = new UserProfileArgs
            {
                DisplayName = vm.Author.DisplayName,
                Username = vm.Author.Username,
                IconUrl = vm.Author.IconUrl,
                IsCreator = vm.Author.IsCreator,
                IsMaker = vm.Author.IsMaker,
                IsEarlyAccess = vm.Author.IsEarlyAccess,
                IsInnovator = vm.Author.IsInnovator,
                IsPioneerClub = vm.Author.IsPioneerClub
            };
            // App items use the Creator referral, Device items use Maker, and every other item
            // type uses User.
            switch (vm.ItemType)
            {
                case Model.ShowroomItemType.App:
                    SetUserProfile(userProfileArgs, UserProfileReferralType.Creator);
                    break;
                case Model.ShowroomItemType.Device:
                    SetUserProfile(userProfileArgs, UserProfileReferralType.Maker);
                    break;
                default:
                    SetUserProfile(userProfileArgs, UserProfileReferralType.User);
                    break;
            }
        }

        public void SetUserProfile(UserProfileArgs userProfileArgs, UserProfileReferralType referralType = UserProfileReferralType.User)
        {
            // Makes the card visible before filling it, so a card hidden earlier appears again
            // once a profile is set.
            this.Show();
            _referralType = referralType;
            _nameText.Text = userProfileArgs.DisplayName;
            if (userProfileArgs.LargeProfileImage)
            {
                // Sets the avatar to 120 dp square, converted to pixels for the current display
                // density.
                var p = _iconImg.LayoutParameters;
                p.Width = (int)Utils.UiUtil.DpToPixels(Context, 120);
                p.Height = (int)Utils.UiUtil.DpToPixels(Context, 120);
                _iconImg.LayoutParameters = p;
            }

            BindingHelpers.ApplyIconUrl(Context, _iconImg, userProfileArgs.IconUrl);
            // Each badge is shown only when its flag is true; otherwise it is set to Gone and
            // takes no space in the layout.
            _badgeCreatorImg.Visibility = userProfileArgs.IsCreator ? ViewStates.Visible : ViewStates.Gone;
            _badgeMakerImg.Visibility = userProfileArgs.IsMaker ? ViewStates.Visible : ViewStates.Gone;
            _badgeEAImg.Visibility = userProfileArgs.IsEarlyAccess ? ViewStates.Visible : ViewStates.Gone;
            _badgeInnovatorImg.Visibility = userProfileArgs.IsInnovator ? ViewStates.Visible : ViewStates.Gone;
            _badgePioneerImg.Visibility = userProfileArgs.IsPioneerClub ? ViewStates.Visible : ViewStates.Gone;
            // The divider appears when any of the creator, maker, early-access or innovator flags
            // is set. The pioneer club flag does not affect it.
            _nameDivider.Visibility = (userProfileArgs.IsCreator || userProfileArgs.IsMaker ||
                                       userProfileArgs.IsEarlyAccess || userProfileArgs.IsInnovator)
                ? ViewStates.Visible
                : ViewStates.Gone;
            _username = userProfileArgs.Username;
            // Removing the handler before adding it keeps a single subscription when
            // SetUserProfile is called repeatedly on the same card.
            Click -= UserClicked;
            Click += UserClicked;
        }

        private void UserClicked(object sender, EventArgs e)
        {
            // Clicked, when present, receives the username stored by the most recent
            // SetUserProfile call.
            if (Clicked != null)
            {
                Clicked(_username);
            }
            else
            {
                // The fragment uses the username and referral type from the most recent
                // SetUserProfile call. Nothing happens when Context is not an IFragmentController.
                var publicProfile = PublicProfileFragment.NewInstance(_username, _referralType);
                (Context as Interfaces.IFragmentController)?.LaunchFragment(publicProfile);
            }
        }
    }
}
