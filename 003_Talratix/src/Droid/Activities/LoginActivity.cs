using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Login;
using Talratix.Droid.Interfaces;

using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Talratix.Droid.Activities
{
    /// <summary>
    /// Hosts the login and account creation screens, starting at Login. It has no bottom
    /// navigation; the login fragments continue to MainActivity when done.
    /// </summary>
    [Activity]
    internal class LoginActivity : AppCompatActivity, IFragmentController, IActionBarController, IBottomNavController, ICoordinatorBasedActivity
    {
        private CoordinatorLayout _baseLayout;
        private Toolbar _toolbar;
        private FrameLayout _statusContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.login_activity);

            _baseLayout = FindViewById<CoordinatorLayout>(Resource.Id.main_coordinator_layout);
            _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            _statusContainer = FindViewById<FrameLayout>(Resource.Id.status_container);
            SetSupportActionBar(_toolbar);

            if (savedInstanceState == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Replace(Resource.Id.fragment_container, new LoginFragment(), LoginFragment.TAG)
                    .Commit();
            }
        }

        /// <summary>
        /// Shown once the new account's profile is complete.
        /// </summary>
        public void LaunchAccountCompleteFragment(string fullName)
        {
            LaunchFragment(NewAccountConfirmationFragment.NewInstance(fullName), NewAccountConfirmationFragment.TAG);
        }

        #region IFragmentController

        public void LaunchFragment(BaseFullScreenFragment fragment, string tag = null)
        {
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragment_container, fragment, tag)
                .AddToBackStack(tag)
                .Commit();
        }

        public void LaunchFragment(BaseSectionRootFragment fragment, bool addToBackstack = false)
        {
            LaunchFragment(fragment, addToBackstack ? fragment.BackstackTag : null);
        }

        public void PopBackStack()
        {
            SupportFragmentManager.PopBackStack();
        }

        public void PopBackStackHierarchical(BaseSectionRootFragment ancestorFragment, PopBackStackFlags flags = PopBackStackFlags.None)
        {
            PopBackStackHierarchical(ancestorFragment.BackstackTag, flags);
        }

        public void PopBackStackHierarchical(string tag, PopBackStackFlags flags = PopBackStackFlags.None)
        {
            SupportFragmentManager.PopBackStack(tag, (int) flags);
        }

        #endregion

        #region IActionBarController

        public void SetTitle(string title)
        {
            SupportActionBar.Title = title;
        }

        public void SetHomeAsUpEnabled(bool enabled)
        {
            SupportActionBar.SetDisplayHomeAsUpEnabled(enabled);
        }

        public void SetHomeAsUpIcon(int iconId)
        {
            SupportActionBar.SetHomeAsUpIndicator(iconId);
        }

        public void SetStatusViewEnabled(bool enabled)
        {
            _statusContainer.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetStatusView(View view)
        {
            _statusContainer.RemoveAllViews();

            if (view != null)
            {
                _statusContainer.AddView(view);
            }
        }

        public void SetScrollFlags(int scrollFlags)
        {
            if (_toolbar.LayoutParameters is AppBarLayout.LayoutParams layoutParams)
            {
                layoutParams.ScrollFlags = scrollFlags;
            }
        }

        public void SetActionBarVisible(bool actionBarVisible)
        {
            if (actionBarVisible)
            {
                SupportActionBar.Show();
            }
            else
            {
                SupportActionBar.Hide();
            }
        }

        #endregion

        public void SetBottomNavigationBarVisibility(bool visibility)
        {
            // The login screens have no bottom navigation.
        }

        public CoordinatorLayout GetBaseLayout()
        {
            return _baseLayout;
        }
    }
}
