/*
 * Shows the user's bookmarks in two swipeable tabs, apps first and devices second, each holding
 * its own list fragment. OnCreate makes one BookmarksViewModel, and the fragment and the nested
 * pager adapter share it. The tabs are built in one of two places. OnCreateView builds them when
 * the model is already initialized. Otherwise OnResume starts an async load, and BeginLoadingAsync
 * builds them afterwards if the view still exists. OnPause stops observation on every pause.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    /// <summary>
    /// Fragment to show all the bookmarked apps and devices
    /// </summary>
    internal class BookmarksFragment : BaseShowroomChildFragment
    {

        /// <summary>
        /// Created once in OnCreate and handed to the pager adapter, so both tab pages read their
        /// list names from this same instance.
        /// </summary>
        private BookmarksViewModel _viewModel;
        public const string TAG = "BookmarksFragment";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Tells Android this fragment contributes items to the options menu, so the menu
            // callbacks are invoked for it.
            HasOptionsMenu = true;
            _viewModel = new BookmarksViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_bookmarks);

            // When the model is not ready yet, the layout is returned empty and the tabs are added
            // later by BeginLoadingAsync.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            ActionBarTitle = I18N.String(I18N.ShwBookmarksTitle);
            base.OnResume();

            // Loading starts only while the model is uninitialized, so returning to an already
            // loaded page does not fetch it again.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            // Observation stops on every pause; BaseFragment.OnResume starts it again once the
            // view model is loaded.
            _viewModel.StopObservingAsync(CancellationToken).FireAndForget();
        }

        private async Task BeginLoadingAsync()
        {
            // CreateView runs only if initialization succeeded and the View still exists.
            await InitializeFragmentViewModelAsync(_viewModel).ConfigureAwait(true);
            // The view can be destroyed while the await is pending, so both the view and a
            // successful initialization are checked before any view is touched.
            if (View != null && IsViewModelInitialized(_viewModel))
            {
                CreateView(View);
            }
            // This runs after every load attempt, whether initialization succeeded or failed.
            NumService.Handle(NewUserMessage.Key.Bookmarks1);
        }

        private void CreateView(View view)
        {
            // Running index for the next tab: Apps gets 0 and Devices gets 1, so the finished map
            // is {0: Apps, 1: Devices}.
            int tabCount = 0;

            var tabLayout = view.FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.Tabs);
            // CreateView can run again on the same view, so the tab strip is cleared before tabs
            // are re-added; without this the tabs would appear twice.
            tabLayout.RemoveAllTabs();
            var tabIndexToName = new Dictionary<int, BookmarksViewPagerAdapter.TabName>();

            var appsTab = tabLayout.NewTab();
            appsTab.SetText(I18N.String(I18N.ShwBookmarksAppsHeader));
            tabLayout.AddTab(appsTab, tabCount);
            tabIndexToName.Add(tabCount++, BookmarksViewPagerAdapter.TabName.Apps);

            var devicesTab = tabLayout.NewTab();
            devicesTab.SetText(I18N.String(I18N.ShwBookmarksDevicesHeader));
            tabLayout.AddTab(devicesTab, tabCount);
            tabIndexToName.Add(tabCount++, BookmarksViewPagerAdapter.TabName.Devices);

            var viewPager = view.FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.ViewPager);
            // TabIndexToName is set in the initializer before the adapter is attached, because
            // Count reads it as soon as the pager asks.
            var adapter = new BookmarksViewPagerAdapter(_viewModel, ChildFragmentManager) {TabIndexToName = tabIndexToName};
            viewPager.Adapter = adapter;
            // The two listeners connect the strip and the pager in both directions: swiping a page
            // selects its tab, and tapping a tab moves the pager to that page.
            viewPager.AddOnPageChangeListener(new Android.Support.Design.Widget.TabLayout.TabLayoutOnPageChangeListener(tabLayout));
            tabLayout.AddOnTabSelectedListener(new Android.Support.Design.Widget.TabLayout.ViewPagerOnTabSelectedListener(viewPager));
        }

        /// <summary>
        /// Builds a list fragment on demand for each tab position. As a FragmentStatePagerAdapter,
        /// it lets fragments that go off-screen be destroyed, keeping only their saved state.
        /// </summary>
        private class BookmarksViewPagerAdapter : Android.Support.V4.App.FragmentStatePagerAdapter
        {
            private readonly BookmarksViewModel _viewModel;

            public Dictionary<int, TabName> TabIndexToName { private get; set; }
            /// <summary>
            /// The page count equals the number of mapped tabs, which is 2 here; the property must
            /// be set before this is read.
            /// </summary>
            public override int Count => TabIndexToName.Count;

            public BookmarksViewPagerAdapter(BookmarksViewModel viewModel, Android.Support.V4.App.FragmentManager fm) : base(fm)
            {
                _viewModel = viewModel;
            }

            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                // A position missing from the map falls back to Apps. The list name is null when
                // the model's list is null, because of the ?. operator.
                switch (TabIndexToName.GetValueOrDefault(position, TabName.Apps))
                {
                    case TabName.Apps:
                        return ShowroomListFragment.NewInstance(_viewModel.AppList?.ListName, null, null, null, I18N.String(I18N.ShwBookmarksAppsEmptyStateTitle), true, I18N.String(I18N.ShwBookmarksAppsDesc));
                    case TabName.Devices:
                        return ShowroomListFragment.NewInstance(_viewModel.DeviceList?.ListName, null, null, null, I18N.String(I18N.ShwBookmarksDevicesEmptyStateTitle), true, I18N.String(I18N.ShwBookmarksDevicesDesc));
                    default:
                        throw new Java.Lang.IllegalStateException(
                            "Don't use an invalid tab index in DashboardViewPagerAdapter");
                }
            }

            public enum TabName
            {
                Apps,
                Devices
            }
        }
    }
}
