/*
 * Builds a two-tab device-discovery screen in which a TabLayout and a ViewPager show a scan page
 * and an instructions page. The state arrives as a string in the fragment arguments. OnCreate
 * turns it back into a DdiState, and the adapter passes it to each page's NewInstance.
 * OnCreateView adds the tabs and, at the same time, fills a map from position to tab kind. That
 * map sets both the adapter's page count and which child fragment each position gets. Two
 * listeners keep the selected tab and the visible page in step in both directions.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using static Android.Support.Design.Widget.TabLayout;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    class DeviceDiscoveryFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = "DeviceDiscoveryFragment";
        /// <summary>
        /// Bundle key that NewInstance writes the serialized state under and OnCreate reads it back
        /// from, so both sides must use this same key.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        private DdiState _state;

        /// <summary>
        /// Stores the state as its string form in Arguments because Android recreates fragments
        /// through the default constructor and keeps their arguments. This depends on DdiState's
        /// string constructor accepting what ToString produces.
        /// </summary>
        public static DeviceDiscoveryFragment NewInstance(DdiState state)
        {
            var frag = new DeviceDiscoveryFragment();
            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());
            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Arguments is only filled by NewInstance, so the fragment must be created through
            // that factory.
            var stateString = Arguments.GetString(DdiStateKey);
            _state = new DdiState(stateString);
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {       
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            var view = inflater.Inflate(Resource.Layout.TabWithPager, container, false);

            var tabs = view.FindViewById<TabLayout>(Resource.Id.tabs);
            
            // The post-increments give Scan position 0 and Instructions position 1, which match
            // the order in which the tabs are added to the TabLayout.
            var tabPositions = new Dictionary<int, DeviceDiscoveryViewPagerAdapter.TabName>();
            var tabPosition = 0;

            var discoverTab = tabs.NewTab();
            discoverTab.SetText(I18N.String(I18N.DdiFoundDevicesTitle));
            tabs.AddTab(discoverTab, tabPosition);
            tabPositions.Add(tabPosition++, DeviceDiscoveryViewPagerAdapter.TabName.Scan);

            var instructionsTab = tabs.NewTab();
            instructionsTab.SetText(I18N.String(I18N.DdiInstructionsPanelTitle));
            tabs.AddTab(instructionsTab, tabPosition);
            tabPositions.Add(tabPosition++, DeviceDiscoveryViewPagerAdapter.TabName.Instructions);

            var pager = view.FindViewById<ViewPager>(Resource.Id.pager);
            // ChildFragmentManager is used because the pages are nested inside this fragment
            // rather than the activity.
            var adapter = new DeviceDiscoveryViewPagerAdapter(ChildFragmentManager, _state);
            // Count reads TabIndexToName directly, so the map has to be assigned before the pager
            // asks the adapter for its count.
            adapter.TabIndexToName = tabPositions;
            pager.Adapter = adapter;

            // A swipe updates the selected tab through the first listener, and a tab tap moves the
            // pager through the second.
            pager.AddOnPageChangeListener(new TabLayoutOnPageChangeListener(tabs));
            tabs.AddOnTabSelectedListener(new ViewPagerOnTabSelectedListener(pager));

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Set on every resume so the title comes back after returning from another screen.
            ActionBarTitle = I18N.String(I18N.DdiDialogTitle);
        }

        /// <summary>
        /// FragmentStatePagerAdapter can destroy off-screen pages and save their state, so GetItem
        /// may be called again for a position it has already served.
        /// </summary>
        private class DeviceDiscoveryViewPagerAdapter : FragmentStatePagerAdapter
        {
            public enum TabName
            {
                Scan,
                Instructions
            }

            internal Dictionary<int, TabName> TabIndexToName;
            private DdiState _state;
            
            /// <summary>
            /// With the map built in OnCreateView this is 2.
            /// </summary>
            public override int Count => TabIndexToName.Count;

            public DeviceDiscoveryViewPagerAdapter(FragmentManager fm, DdiState state) : base(fm)
            {
                _state = state;
            }

            public override Fragment GetItem(int position)
            {
                // A position missing from the map falls back to Scan. The default branch is
                // reached only if the map holds a TabName value other than the two listed.
                switch (TabIndexToName.GetValueOrDefault(position, TabName.Scan))
                {
                    case TabName.Scan:
                        return DeviceDiscoveryScanFragment.NewInstance(_state);
                    case TabName.Instructions:
                        return DeviceDiscoveryInstructionsFragment.NewInstance(_state);
                    default:
                    {
                        throw new Java.Lang.IllegalStateException(
                            "Don't use an invalid tab index in DeviceDiscoveryViewPagerAdapter");
                    }
                }
            }
        }
    }
}
