using Android.App;
using Android.OS;

using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Login;
using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Activities
{
    /// <summary>
    /// Hosts the login and account creation screens, starting at Login. It has no bottom
    /// navigation; the login fragments continue to MainActivity when done.
    /// </summary>
    [Activity]
    internal class LoginActivity : ControllerActivity, IFragmentController, IBottomNavController
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.login_activity);

            BindControllerViews();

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

        public void LaunchFragment(BaseSectionRootFragment fragment, bool addToBackstack = false)
        {
            LaunchFragment(fragment, addToBackstack ? fragment.BackstackTag : null);
        }

        public void PopBackStackHierarchical(BaseSectionRootFragment ancestorFragment, PopBackStackFlags flags = PopBackStackFlags.None)
        {
            PopBackStackHierarchical(ancestorFragment.BackstackTag, flags);
        }

        #endregion

        public void SetBottomNavigationBarVisibility(bool visibility)
        {
            // The login screens have no bottom navigation.
        }
    }
}
