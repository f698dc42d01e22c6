/*
 * Shows one bridge controller as a two-tab page, with a manage tab and an instructions tab, swiped
 * through a ViewPager. NewInstance packs the bridge name, owner name and protocol id into the
 * arguments bundle, and OnCreate reads them back to build the view model. If the view model is
 * already initialized, OnCreateView builds the tabs at once. Otherwise OnResume starts loading in
 * the background and builds them once loading succeeds and the view still exists. The nested
 * adapter maps each tab position to a tab kind and creates the child fragment for it from the same
 * three strings.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Object = Java.Lang.Object;

namespace Talratix.Droid.Fragments.Home
{
    internal class ConnectivityControllerFragment : BaseHomeChildFragment
    {
        public const string TAG = "ConnectivityControllerFragment";

        /// <summary>
        /// Bundle keys shared by NewInstance and OnCreate; a renamed key on one side alone makes
        /// OnCreate read null.
        /// </summary>
        private const string BridgeNameKey = "bridgeName";
        private const string BridgeOwnerNameKey = "bridgeOwnerName";
        private const string ProtocolIdKey = "protocolId";

        private ManageControllerDevicesViewModel _viewModel;

        private string _bridgeName;
        private string _bridgeOwnerName;
        private string _protocolId;

        /// <summary>
        /// Values travel in Arguments rather than constructor parameters because Android keeps the
        /// arguments bundle when it recreates the fragment and calls the parameterless constructor.
        /// </summary>
        public static ConnectivityControllerFragment NewInstance(string bridgeName, string bridgeOwnerName, string protocolId)
        {
            var args = new Bundle();
            args.PutString(ProtocolIdKey, protocolId);
            args.PutString(BridgeNameKey, bridgeName);
            args.PutString(BridgeOwnerNameKey, bridgeOwnerName);
            return new ConnectivityControllerFragment
            {
                Arguments = args,
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _protocolId = Arguments.GetString(ProtocolIdKey);
            _bridgeName = Arguments.GetString(BridgeNameKey);
            _bridgeOwnerName = Arguments.GetString(BridgeOwnerNameKey);

            // The view model is rebuilt on every OnCreate from the arguments, so it always matches
            // the bridge this instance was created for.
            _viewModel = new ManageControllerDevicesViewModel(_bridgeName, _bridgeOwnerName, _protocolId);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.fragment_connect_device);

            // When the view model is already initialized the tabs can be built into the new view
            // now; otherwise OnResume starts loading and builds them later.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
           
            // The title is set on every resume, including the first one before loading has
            // finished.
            ActionBarTitle = _viewModel.PageTitle;
            
            if (!IsViewModelInitialized(_viewModel) )
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        #region UI initialization

        private async Task BeginLoadingAsync()
        {
            // The view can be destroyed while initialization is awaited, so tabs are built only if
            // the fragment still has a view.
            if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        private void CreateView(View view)
        {
            // Counts tab positions so each AddTab position and its tabNames key stay equal: Manage
            // gets 0 and Instructions gets 1.
            int index = 0;

            TabLayout tabLayout = view.FindViewById<TabLayout>(Resource.Id.TabLayout);
            var tabNames = new Dictionary<int, BridgeControllerViewPagerAdapter.TabName>();
            TabLayout.Tab tab = tabLayout.NewTab();       
            tab.SetText(_viewModel.TableTitle);
            tabLayout.AddTab(tab, position: index);
            tabNames.Add(index++, BridgeControllerViewPagerAdapter.TabName.Manage);
            
            TabLayout.Tab newTab = tabLayout.NewTab();
            // The second tab gets a header text only for this protocol id; for any other protocol
            // it is added with no text.
            if (_viewModel.ProtocolId.Equals("com.dalvadex.hue"))
            {
                newTab.SetText(I18N.String(I18N.McdHueLinkedDevicesHeader));
            }
            tabLayout.AddTab(newTab, position: index);
            tabNames.Add(index++, BridgeControllerViewPagerAdapter.TabName.Instructions);
            
            ViewPager viewPager = view.FindViewById<ViewPager>(Resource.Id.ViewPager);
            // ChildFragmentManager is used because the tab fragments are nested inside this
            // fragment.
            var adapter = new BridgeControllerViewPagerAdapter(_bridgeName, _bridgeOwnerName, _protocolId, ChildFragmentManager)
            {
                TabIndexToName = tabNames,
            };
            viewPager.Adapter = adapter;
           
            // These two listeners keep the tabs and the pager in step both ways: a swipe selects
            // the matching tab and a tap on a tab moves the pager.
            viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabLayout));
            tabLayout.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(viewPager));
        }

        #endregion

        #region Bridge View Pager

        private class BridgeControllerViewPagerAdapter : FragmentStatePagerAdapter
        {
            /// <summary>
            /// Must be assigned before the pager asks for Count, which reads it directly; here the
            /// object initializer sets it before the adapter is attached.
            /// </summary>
            internal Dictionary<int, TabName> TabIndexToName;

            private readonly string _bridgeName;
            private readonly string _bridgeOwnerName;
            private readonly string _protocolId;

            public override int Count => TabIndexToName.Count;

            public BridgeControllerViewPagerAdapter(string bridgeName, string bridgeOwnerName, string protocolId,
                FragmentManager fm) : base(fm)
            {
                _bridgeName = bridgeName;
                _bridgeOwnerName = bridgeOwnerName;
                _protocolId = protocolId;
            }

            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                // A position missing from the map falls back to the manage tab, as does the
                // default branch.
                TabName tabName = TabIndexToName.GetValueOrDefault(position, TabName.Manage);
                switch (tabName)
                {
                    case TabName.Manage:
                        return ConnectivityControllerManageFragment.NewInstance(_bridgeName, _bridgeOwnerName, _protocolId);
                    case TabName.Instructions:
                        return ConnectivityControllerInstructionsFragment.NewInstance(_protocolId);
                    default:
                        return ConnectivityControllerManageFragment.NewInstance(_bridgeName, _bridgeOwnerName, _protocolId);
                }
            }

            public enum TabName
            {
                Manage,
                Instructions
            }
        }
        #endregion
    }
}
