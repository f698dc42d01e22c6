using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using Talratix.Droid.Common;
using Talratix.Droid.Fragments.AppDetail;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.DeviceDetail;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Fragments.Settings;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Fragments.Studio;
using Talratix.Droid.Interfaces;
using Talratix.Message;

namespace Talratix.Droid.Activities
{
    /// <summary>
    /// The launcher activity: hosts the section roots behind the bottom navigation, the action bar
    /// and the full-screen fragments launched from them. Starting and stopping it starts and stops
    /// the UI bridge.
    /// </summary>
    [Activity(MainLauncher = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = DeepLink.CUSTOM_SCHEME)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "http", "https" }, DataHost = CloudDefaults.AppLinksHost1, AutoVerify = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "http", "https" }, DataHost = CloudDefaults.AppLinksHost2, AutoVerify = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataSchemes = new[] { "http", "https" }, DataHost = CloudDefaults.AppLinksHost3, AutoVerify = true)]
    internal class MainActivity : ControllerActivity, IFragmentController, IBottomNavController
    {
        private BottomNavigationView _bottomNavigation;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.main_activity_layout);

            BindControllerViews();
            _bottomNavigation = FindViewById<BottomNavigationView>(Resource.Id.bottom_navigation);

            _bottomNavigation.InflateMenu(Resource.Menu.bottom_navigation_main);
            _bottomNavigation.NavigationItemSelected += (sender, args) => LaunchFragment(SectionRoot(args.Item.ItemId));

            // A recreated activity gets its fragments back from the fragment manager.
            if (savedInstanceState == null)
            {
                LaunchFragment(SectionRoot(Resource.Id.navHome));
                if (Intent?.Data != null)
                {
                    OpenDeepLink(Intent.Data);
                }
            }
        }

        /// <summary>
        /// An app link (the intent's data) opens the screen of its scenario above Home; a link
        /// that needs an account goes through login first, which hands the link back here.
        /// </summary>
        private void OpenDeepLink(Android.Net.Uri data)
        {
            DeepLink link;
            try
            {
                link = new DeepLink(data.ToString());
            }
            catch (UriFormatException)
            {
                return;
            }

            if (link.RequiresLogin && !AppContext.UserLoggedIn)
            {
                StartActivity(new Intent(this, typeof(LoginActivity)).SetData(data));
                return;
            }

            var args = link.Arguments;
            switch (link.Scenario)
            {
                case DeepLink.DeepLinkScenario.Invite:
                    LaunchFragment(new InviteFragment(), InviteFragment.TAG);
                    break;
                case DeepLink.DeepLinkScenario.HomeApp:
                    LaunchFragment(AppDetailFragment.NewInstance(args[DeepLink.NameKey], args[DeepLink.UsernameKey]), nameof(AppDetailFragment));
                    break;
                case DeepLink.DeepLinkScenario.HomeDevice:
                    LaunchFragment(DeviceDetailManagerFragment.NewInstance(args[DeepLink.NameKey], args[DeepLink.UsernameKey]), nameof(DeviceDetailManagerFragment));
                    break;
                case DeepLink.DeepLinkScenario.ActionAccept:
                    LaunchFragment(ActionItemListFragment.NewInstance(args[DeepLink.ItemIdKey]), ActionItemListFragment.TAG);
                    break;
                case DeepLink.DeepLinkScenario.Showroom:
                    LaunchFragment(SectionRoot(Resource.Id.navigationShowRoom));
                    break;
                case DeepLink.DeepLinkScenario.ShowroomApp:
                    LaunchFragment(StoreAppDetailFragment.NewInstance(args[DeepLink.NameKey]), nameof(StoreAppDetailFragment));
                    break;
                case DeepLink.DeepLinkScenario.ShowroomDevice:
                    LaunchFragment(StoreDeviceDetailFragment.NewInstance(args[DeepLink.NameKey], "production"), nameof(StoreDeviceDetailFragment));
                    break;
                case DeepLink.DeepLinkScenario.ShowroomMakerWanted:
                    LaunchFragment(StoreWantedDeviceDetailFragment.NewInstance(args[DeepLink.NameKey]), nameof(StoreWantedDeviceDetailFragment));
                    break;
                case DeepLink.DeepLinkScenario.SettingsNotifications:
                    LaunchFragment(new SettingsNotificationsFragment(), nameof(SettingsNotificationsFragment));
                    break;
                case DeepLink.DeepLinkScenario.QuestionAndAnswer:
                case DeepLink.DeepLinkScenario.QuestionThread:
                    FeatureUnavailableDialogFragment.NewInstance(FeatureUnavailableDialogFragment.Feature.QA).Show(SupportFragmentManager, null);
                    break;
                case DeepLink.DeepLinkScenario.PublicProfile:
                    LaunchFragment(PublicProfileFragment.NewInstance(args[DeepLink.UsernameKey]), nameof(PublicProfileFragment));
                    break;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            Droid.Application.InitManager?.OnStart();
        }

        protected override void OnStop()
        {
            Droid.Application.InitManager?.OnStop();
            base.OnStop();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // New-user tips show their bar on this screen while it is in front.
            NumService.Register(this, this);
            SessionProxyConnectionStateMessage.Subscribe(SessionProxyStateChanged);
            AppContext.GlobalMessageBus.Subscribe<DashboardMessage>(DashboardChanged);
        }

        protected override void OnPause()
        {
            SessionProxyConnectionStateMessage.Unsubscribe(SessionProxyStateChanged);
            AppContext.GlobalMessageBus.Unsubscribe<DashboardMessage>(DashboardChanged);
            NumService.Deregister();
            base.OnPause();
        }

        /// <summary>
        /// A lost session proxy connection is shown in a dialog, which closes itself once the
        /// connection is back.
        /// </summary>
        private void SessionProxyStateChanged(SessionProxyConnectionStateMessage message)
        {
            if (message.ConnectionStatus != SessionProxyConnectionStateMessage.Status.Disconnected)
            {
                return;
            }

            RunOnUiThread(() =>
            {
                if (SupportFragmentManager.FindFragmentByTag(SessionProxyDisconnectDialogFragment.TAG) == null)
                {
                    new SessionProxyDisconnectDialogFragment().Show(SupportFragmentManager, SessionProxyDisconnectDialogFragment.TAG);
                }
            });
        }

        /// <summary>
        /// A device added through discovery brings a fresh Home forward on the tab the message
        /// names (its pages follow Home's tabs, one up).
        /// </summary>
        private void DashboardChanged(DashboardMessage message)
        {
            if (message.Target != DashboardMessage.TargetPage.None)
            {
                RunOnUiThread(() => LaunchFragment(HomeFragment.NewInstance((HomeFragment.HomeTab)(message.Target - 1))));
            }
        }

        private static BaseSectionRootFragment SectionRoot(int navBarId)
        {
            switch (navBarId)
            {
                case Resource.Id.navigationShowRoom:
                    return ShowroomFragment.NewInstance(ShowroomFragment.ListTargetApps, null);
                case Resource.Id.nav_studio:
                    return StudioFragment.NewInstance(StudioFragment.StudioTab.DApps);
                case Resource.Id.nav_settings:
                    return new SettingsFragment();
                default:
                    return HomeFragment.NewInstance(HomeFragment.HomeTab.DApps);
            }
        }

        #region IFragmentController

        public void LaunchFragment(BaseSectionRootFragment fragment, bool addToBackstack = false)
        {
            // A section switch starts from an empty back stack.
            if (!addToBackstack)
            {
                SupportFragmentManager.PopBackStack(null, (int) PopBackStackFlags.Inclusive);
            }

            var transaction = SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragment_container, fragment, fragment.BackstackTag);

            if (addToBackstack)
            {
                transaction.AddToBackStack(fragment.BackstackTag);
            }

            transaction.Commit();

            if (fragment.NavBarId != 0)
            {
                _bottomNavigation.Menu.FindItem(fragment.NavBarId)?.SetChecked(true);
            }
        }

        public void PopBackStackHierarchical(BaseSectionRootFragment ancestorFragment, PopBackStackFlags flags = PopBackStackFlags.None)
        {
            // A root shown without a back stack entry is what remains once the stack is empty.
            // Pops as Android does, after the caller's handler: the calling page can still show its
            // snackbar and close its dialog.
            if (Enumerable.Range(0, SupportFragmentManager.BackStackEntryCount).Any(i => SupportFragmentManager.GetBackStackEntryAt(i).Name == ancestorFragment.BackstackTag))
            {
                SupportFragmentManager.PopBackStack(ancestorFragment.BackstackTag, (int) flags);
            }
            else
            {
                LaunchFragment(ancestorFragment);
            }
        }

        #endregion

        public void SetBottomNavigationBarVisibility(bool visibility)
        {
            _bottomNavigation.Visibility = visibility ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
