/*
 * Home section root that hosts a tab bar over a view pager with four tabs, plus activity and
 * notification feed operations. Logged-in users get both view models loaded or refreshed, and
 * CreateView then wires the pager, its adapter and the tabs; logged-out users get an empty state
 * with a button to LoginActivity. The pager adapter records each live tab fragment by position so
 * that a posted runnable can tell the selected tab it became visible. The starting tab comes from
 * the arguments set by NewInstance and falls back to DApps.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Talratix.Droid.Activities;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Home.Operations;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal class HomeFragment : BaseSectionRootFragment
    {
        /// <summary>
        /// Supplies the tab fragments by position and keeps a map of the ones currently
        /// instantiated.
        /// </summary>
        private class ViewPagerAdapter : FragmentStatePagerAdapter
        {
            /// <summary>
            /// Position to live fragment: filled in InstantiateItem and cleared in DestroyItem, so
            /// GetFragment returns null for a page not currently alive.
            /// </summary>
            private readonly Dictionary<int, ITabFragment> _fragmentDictionary;

            public ViewPagerAdapter(FragmentManager fm) : base(fm)
            {
                _fragmentDictionary = new Dictionary<int, ITabFragment>();
            }

            /// <summary>
            /// Page count is the number of HomeTab members, four, and positions map to the enum
            /// values 0 to 3.
            /// </summary>
            public override int Count => Enum.GetNames(typeof(HomeTab)).Length;

            /// <summary>
            /// The position is cast to HomeTab; a position outside the enum matches no case and
            /// returns null.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                BaseFragment fragment = null;
                switch ((HomeTab)position)
                {
                    case HomeTab.DApps:
                        fragment = new HomeAppsFragment();
                        break;
                    case HomeTab.Devices:
                        fragment = new HomeDevicesFragment();
                        break;
                    case HomeTab.Circle:
                        fragment = new HomeCirclesFragment();
                        break;
                    case HomeTab.Connectivity:
                        fragment = new HomeConnectivityFragment();
                        break;
                }
                return fragment;
            }

            public ITabFragment GetFragment(int position)
            {
                if (_fragmentDictionary.ContainsKey(position))
                {
                    return _fragmentDictionary[position];
                }
                return null;
            }

            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
            {
                base.DestroyItem(container, position, @object);
                _fragmentDictionary.Remove(position);
            }

            /// <summary>
            /// The base call returns the fragment already held for that position or else one from
            /// GetItem; recording it here covers both, and every tab fragment must implement
            /// ITabFragment or the cast throws.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                var fragment = base.InstantiateItem(container, position);

                _fragmentDictionary[position] = (ITabFragment)fragment;
                return fragment;
            }
        }

        /// <summary>
        /// Posted to the pager's message queue so that it runs after the pending page work, when
        /// GetFragment can find the fragment.
        /// </summary>
        private class SelectedIndexRunnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            private readonly int _selectedIdx;
            private readonly ViewPagerAdapter _adapter;

            public SelectedIndexRunnable(int selectedIndex, ViewPagerAdapter adapter)
            {
                _selectedIdx = selectedIndex;
                _adapter = adapter;
            }

            public void Run()
            {
                // If the page at that index is not instantiated yet, nothing is notified.
                _adapter.GetFragment(_selectedIdx)?.NotifyIsVisible();
            }
        }

        /// <summary>
        /// Member order sets the pager positions and tab indexes: DApps 0, Devices 1, Circle 2,
        /// Connectivity 3.
        /// </summary>
        public enum HomeTab
        {
            DApps,
            Devices,
            Circle,
            Connectivity
        }

        public const string TAG = nameof(HomeFragment);
        private const string SelectedTabKey = "selectedTab";
        private ActivityProviderViewModel _activityViewModel;
        private ActionItemListViewModel _actionViewModel;
        private HomeTab _selectedTab;
        private ViewPagerAdapter _vpAdapter;

        public override string BackstackTag => TAG;

        public override int NavBarId => Resource.Id.navHome;

        protected override bool ShyHeaderEnabled => true;

        /// <summary>
        /// Built on first read and cached in _operationList, so it keeps the view models that
        /// existed then; a read before OnCreate would capture nulls.
        /// </summary>
        protected override ImmutableList<IOperation> Operations => _operationList = _operationList ?? ImmutableList.Create<IOperation>(
            new ActivityFeedOperation(_activityViewModel, FragmentController),
            new NotificationsFeedOperation(_actionViewModel, FragmentController));

        public static HomeFragment NewInstance(HomeTab selectedTab)
        {
            var fragment = new HomeFragment();
            var args = new Bundle();
            args.PutInt(SelectedTabKey, (int)selectedTab);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            if (Arguments != null)
            {
                // A missing key gives DApps; with no Arguments at all, _selectedTab keeps its
                // default value 0, which is also DApps.
                _selectedTab = (HomeTab)Arguments.GetInt(SelectedTabKey, (int)HomeTab.DApps);
            }

            _activityViewModel = new ActivityProviderViewModel();
            _actionViewModel = new ActionItemListViewModel(null, CancellationToken);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.layout_home);
            // Content is built only when both view models are initialized; otherwise OnResume
            // loads them and BeginLoadingAsync builds the view.
            if (IsViewModelInitialized(_actionViewModel) && IsViewModelInitialized(_activityViewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.RootHomeTitle);
            if (AppContext.UserLoggedIn)
            {
                // If either view model is uninitialized, both go through initialization; otherwise
                // each is refreshed on its own, unawaited.
                if (!IsViewModelInitialized(_actionViewModel) || !IsViewModelInitialized(_activityViewModel))
                {
                    BeginLoadingAsync().FireAndForget();
                }
                else
                {
                    _actionViewModel.RefreshAsync(CancellationToken).FireAndForget();
                    _activityViewModel.RefreshAsync(CancellationToken).FireAndForget();
                }
            }
            else
            {
                // Logged-out path: loading and content are hidden, and the single empty-state
                // button opens LoginActivity.
                LoadingSection.Hide();
                ContentSection.Hide();
                EmptyStateSection.SetText(I18N.String(I18N.LoginHomeExplanationText));
                EmptyStateSection.SetActionButtons(new List<EmptyStateView.EmptyStateActionButton>
                {
                    new EmptyStateView.EmptyStateActionButton(Resource.String.LanguageChange, (sender, args) =>
                    {
                        StartActivity(new Intent(Context, typeof(LoginActivity)));
                    })
                });
                EmptyStateSection.Show();
            }
        }

        private async Task BeginLoadingAsync()
        {
            // View is null if the fragment's view was destroyed while loading ran, so CreateView
            // is skipped then.
            if (await InitializeFragmentViewModelAsync(new List<ConnectedViewModel> { _actionViewModel, _activityViewModel }) && View != null)
            {
                CreateView(View);
            }
        }

        private void CreateView(View view)
        {
            TabLayout tabLayout = view.FindViewById<TabLayout>(Resource.Id.tlNav);
            ViewPager viewPager = view.FindViewById<ViewPager>(Resource.Id.vpPager);

            // The adapter is made once per fragment and reused when the view is rebuilt, so its
            // map of live fragments persists.
            if (_vpAdapter == null)
            {
                _vpAdapter = new ViewPagerAdapter(ChildFragmentManager);
            }

            // A limit equal to the page count keeps all four pages instantiated, so swiping never
            // destroys a tab fragment.
            viewPager.OffscreenPageLimit = _vpAdapter.Count;
            viewPager.Adapter = _vpAdapter;
            viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabLayout));
            // Unsubscribing first keeps a single PageSelected handler even when CreateView runs
            // again on the same pager.
            viewPager.PageSelected -= OnViewPagerOnPageSelected;
            viewPager.PageSelected += OnViewPagerOnPageSelected;
            tabLayout.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(viewPager));
            // Tabs are added in enum order, and AddTab marks the one equal to _selectedTab as
            // selected.
            AddTab(tabLayout, HomeTab.DApps);
            AddTab(tabLayout, HomeTab.Devices);
            AddTab(tabLayout, HomeTab.Circle);
            AddTab(tabLayout, HomeTab.Connectivity);

            // Notifies the starting tab after the pager has had a chance to instantiate its pages.
            viewPager.Post(new SelectedIndexRunnable((int)_selectedTab, _vpAdapter));
        }

        /// <summary>
        /// On each page change, any NumService message is hidden and the newly selected tab is
        /// notified through a posted runnable.
        /// </summary>
        private void OnViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs args)
        {
            NumService.HideMessage();
            var viewPager = (ViewPager)sender;
            viewPager.Post(new SelectedIndexRunnable(args.Position, _vpAdapter));
        }

        private void AddTab(TabLayout tabLayout, HomeTab tabEnum)
        {
            TabLayout.Tab tab = tabLayout.NewTab();
            switch (tabEnum)
            {
                case HomeTab.DApps:
                    tab.SetText(I18N.String(I18N.DshAppsTab));
                    break;
                case HomeTab.Devices:
                    tab.SetText(I18N.String(I18N.DshDevicesTab));
                    break;
                case HomeTab.Circle:
                    tab.SetText(I18N.String(I18N.DshCircleTab));
                    break;
                case HomeTab.Connectivity:
                    tab.SetText(I18N.String(I18N.DshConnectivityTab));
                    break;
            }
            // Inserts at the enum's index and selects the tab only when it matches _selectedTab.
            tabLayout.AddTab(tab, (int)tabEnum, tabEnum == _selectedTab);
        }
    }
}
