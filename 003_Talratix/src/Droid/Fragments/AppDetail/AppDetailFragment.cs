/*
 * Shows one app's detail screen: a tab strip and view pager whose pages depend on what the loaded
 * view model offers, plus start/stop and settings menu operations. OnCreate reads the app and
 * owner names from the arguments bundle and builds the view model. The view is built at once in
 * OnCreateView if the model is already initialized; otherwise OnResume starts an async load that
 * builds it when done. CreateView records which tab name sits at each index in a dictionary shared
 * with the pager adapter, so tab positions and pager pages stay in step. The access-removed
 * handler is attached only while the fragment is resumed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.AppDetail.ControlPanel;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.AppDetail.Operations;
using Talratix.Droid.Utils;
using Talratix.Model;
using Talratix.ViewModel;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using static Talratix.Extensions;
using Circular.ProgressBar;
using static Talratix.Droid.Common.CloudSwitch;

namespace Talratix.Droid.Fragments.AppDetail
{
	internal class AppDetailFragment : BaseHomeChildFragment
	{
		public const string TAG = "AppDetailFragment";
		/// <summary>
		/// Bundle keys written by NewInstance and read back in OnCreate, so the two must stay
		/// identical.
		/// </summary>
		private const string AppNameKey = "appName";
		private const string OwnerNameKey = "ownerName";

		private AppDetailViewModel _viewModel;
		private string _appName;
		private string _ownerName;
	    /// <summary>
	    /// Starts true and is read by ActionBarVisible. It changes only through
	    /// SetActionBarAndTabsVisibility, which the control panel child fragment calls from its
	    /// header button.
	    /// </summary>
	    private bool _barAndTabsShowing = true;
        /// <summary>
        /// Assigned in CreateView. SetActionBarAndTabsVisibility relies on it, so that method must
        /// not be called before CreateView has run.
        /// </summary>
        private TabLayout _tabs;
        private TabLayout.Tab _devicesTab;

        protected override ImmutableList<IOperation> Operations
        {
            // Built once on first read and cached in _operationList. Because it captures
            // _viewModel, the first read must come after OnCreate has created the view model. The
            // start/stop operation also receives this fragment's CancellationToken.
            get { return _operationList ?? (_operationList = ImmutableList.Create<IOperation>
                (
                    new AppStartStopOperation(_viewModel, FragmentController, CancellationToken),
                    new AppSettingsOperation(_viewModel, FragmentController)
                )
                );
            }
        }

        /// <summary>
        /// Passes both names through Arguments, which Android keeps when it re-creates the
        /// fragment, rather than through fields.
        /// </summary>
        public static AppDetailFragment NewInstance(string appName, string ownerName)
		{
			return new AppDetailFragment
			{
				Arguments = new Bundle
				{
					{ AppNameKey, appName },
					{ OwnerNameKey, ownerName }
				}
			};
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			_appName = Arguments.GetString(AppNameKey);
			_ownerName = Arguments.GetString(OwnerNameKey);
			// The view model exists from OnCreate on, but it is not yet loaded; OnCreateView and
			// OnResume check whether it has been initialized.
			_viewModel = new AppDetailViewModel(_appName, _ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var v = WrapView(inflater, container, Resource.Layout.fragment_app_detail);

			// When the model is already initialized, for example when the view is re-created after
			// returning from the back stack, the view is built right away. Otherwise OnResume
			// starts the load.
			if (IsViewModelInitialized(_viewModel))
			{
				CreateView(v);
            }

			return v;   
		}


		public override void OnResume()
		{
			base.OnResume();

			// Unsubscribing before subscribing leaves exactly one handler across repeated resumes.
			// OnPause removes it again, so access removal is handled only while the fragment is
			// resumed.
			_viewModel.OnAccessRemoved -= OnAccessRemoved;
			_viewModel.OnAccessRemoved += OnAccessRemoved;

			// The load is started without awaiting and OnResume returns. BeginLoadingAsync then
			// builds the view, which sets the title, and repeats the API check itself.
			if (!IsViewModelInitialized(_viewModel))
			{
				BeginLoadingAsync().FireAndForget();
				return;
			}

		    ActionBarTitle = _viewModel.Name;

			// For an unsupported API version, the error's action starts an app update download and
			// then leaves this screen.
			if (!_viewModel.IsSupportedApiVersion)
			{
				SetError(I18N.Format(I18N.AdpApiMismatchContentMobile, _viewModel.Name),
					(sender, args) =>
					{
						UiUtil.DownloadAppUpdate(Context);
						FragmentController.PopBackStack();
					});
			}
        }

		public override void OnPause()
		{
			base.OnPause();
			_viewModel.OnAccessRemoved -= OnAccessRemoved;
		}

        protected override bool ActionBarVisible
        {
            get { return _barAndTabsShowing; }
        }

        public bool GetActionBarAndTabsVisibility()
        {
            return _barAndTabsShowing;
        }

        /// <summary>
        /// Stores the flag first so ActionBarVisible reports the new state, then applies it to both
        /// the action bar and the tab strip.
        /// </summary>
        public void SetActionBarAndTabsVisibility(bool visible)
        {
            _barAndTabsShowing = visible;
            SetActionBarVisibility(visible);
            _tabs.SetVisibilityToBool(visible);
        }


        private async Task BeginLoadingAsync()
		{
			// The view is built only when initialization succeeded and the view still exists after
			// the await. The API check below runs whenever the model is initialized, even if no
			// view was built.
			if ((await InitializeFragmentViewModelAsync(_viewModel)) && View != null)
			{
				CreateView(View);
            }

			if (_viewModel.Initialized && !_viewModel.IsSupportedApiVersion)
			{
				SetError(I18N.Format(I18N.AdpApiMismatchContentMobile, _viewModel.Name),
					(sender, args) =>
					{
						UiUtil.DownloadAppUpdate(Context);
						FragmentController.PopBackStack();
					});
			}
		}

		private void CreateView(View v)
		{
			// Clears the bindings from any earlier build so rebuilding does not stack them.
			Bindings.DetatchAndClear();
            ActionBarTitle = _viewModel.Name;
            var tabs = v.FindViewById<TabLayout>(Resource.Id.tabs);
		    _tabs = tabs;
		    // Tabs are cleared so a repeated build starts from an empty strip.
		    tabs.RemoveAllTabs();

            // tabIndex counts up in the order of the checks below, so the tab order is fixed even
            // though tabs may be absent. Example: with only HasBindings and IsOwner true, the map
            // becomes {0: Devices, 1: Activity, 2: Sharing}.
            var tabIndexToName = new Dictionary<int, AppDetailViewPagerAdapter.TabName>();
            int tabIndex = 0;

            if (_viewModel.HasMapperControlPanel)
            {
                TabLayout.Tab controlPanelMapperTab = tabs.NewTab();
                controlPanelMapperTab.SetText(I18N.String(I18N.AdpDashboardTabTitle));
                tabs.AddTab(controlPanelMapperTab, tabIndex);
                tabIndexToName.Add(tabIndex++, AppDetailViewPagerAdapter.TabName.ControlPanel);
            }

            if (_viewModel.HasControlPanelOld)
            {
                TabLayout.Tab controlPanelOldTab = tabs.NewTab();
                controlPanelOldTab.SetText(I18N.String(I18N.AdpPanelTabTitle));
                tabs.AddTab(controlPanelOldTab, tabIndex);
                tabIndexToName.Add(tabIndex++, AppDetailViewPagerAdapter.TabName.AppPanel);
            }

            if (_viewModel.HasBindings)
            {
                _devicesTab = tabs.NewTab();
                _devicesTab.SetText(I18N.String(I18N.AdpDevicesTabTitle));
                tabs.AddTab(_devicesTab, tabIndex);
                tabIndexToName.Add(tabIndex++, AppDetailViewPagerAdapter.TabName.Devices);
            }

            if (_viewModel.HasIOMappingsTab)
            {
                TabLayout.Tab ioMapperTab = tabs.NewTab();
                ioMapperTab.SetText(I18N.String(I18N.AdpMapperTabTitle));
                tabs.AddTab(ioMapperTab, tabIndex);
                tabIndexToName.Add(tabIndex++, AppDetailViewPagerAdapter.TabName.IOMapping);
            }

            if (_viewModel.HasCustomVals)
            {
                TabLayout.Tab valuesTab = tabs.NewTab();
                valuesTab.SetText(I18N.String(I18N.AdpValuesTabTitle));
                tabs.AddTab(valuesTab, tabIndex);
                tabIndexToName.Add(tabIndex++, AppDetailViewPagerAdapter.TabName.Values);
            }

            // The Activity tab is added unconditionally, so the map and the adapter's Count are
            // never empty.
            TabLayout.Tab activityTab = tabs.NewTab();
            activityTab.SetText(I18N.String(I18N.AdpActivityTitle));
            tabs.AddTab(activityTab, tabIndex);
            tabIndexToName.Add(tabIndex++, AppDetailViewPagerAdapter.TabName.Activity);

            if (_viewModel.IsOwner)
            {
                TabLayout.Tab sharingTab = tabs.NewTab();
                sharingTab.SetText(I18N.String(I18N.AdsMenuSharingLabel));
                tabs.AddTab(sharingTab, tabIndex);
                tabIndexToName.Add(tabIndex++, AppDetailViewPagerAdapter.TabName.Sharing);
            }

			var viewPager = v.FindViewById<ViewPager>(Resource.Id.appDetailPager);
            // The adapter receives the same map, so its Count and GetItem follow exactly the tabs
            // added above.
            var adapter = new AppDetailViewPagerAdapter(ChildFragmentManager, _viewModel.AppName, _viewModel.OwnerUsername) { TabIndexToName = tabIndexToName };
			viewPager.Adapter = adapter;
			// These two listeners link the tabs and pager both ways: swiping moves the tab
			// selection, and tapping a tab moves the pager.
			viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabs));
			tabs.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(viewPager));
            // Removed before adding so a repeated CreateView on the same view keeps a single
            // handler.
            viewPager.PageSelected -= ViewPager_PageSelected;
            viewPager.PageSelected += ViewPager_PageSelected;
		}


        /// <summary>
        /// Static, so it reads the tab map through the sender's adapter rather than instance state.
        /// A position missing from the map counts as Activity, which never matches Sharing.
        /// </summary>
        private static void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // Notify NumService when navigated to Sharing tab
            if (((AppDetailViewPagerAdapter)((ViewPager)sender).Adapter)
                    .TabIndexToName.GetValueOrDefault(e.Position, AppDetailViewPagerAdapter.TabName.Activity)
                == AppDetailViewPagerAdapter.TabName.Sharing)
            {
                NumService.Handle(NewUserMessage.Key.Sharing5);
            }
        }


        /// <summary>
        /// Shows the event's title in a snackbar, then pops the back stack down to the section
        /// root, leaving this screen.
        /// </summary>
        private void OnAccessRemoved(object sender, AccessRemovedEventArgs e)
		{
			BuildSnackbar(e.Title).Show();
			FragmentController.PopBackStackHierarchical(SectionRootFragmentInstance, 0);
		}

        /// <summary>
        /// TabIndexToName must be set before Count or GetItem is used; CreateView does this in the
        /// object initializer.
        /// </summary>
        private class AppDetailViewPagerAdapter : FragmentStatePagerAdapter
        {
            internal Dictionary<int, TabName> TabIndexToName;
            private readonly string _appName;
            private readonly string _ownerName;

            public AppDetailViewPagerAdapter(FragmentManager fm, string appName, string ownerName) : base(fm)
            {
                _appName = appName;
                _ownerName = ownerName;
            }

            public override int Count => TabIndexToName.Count;

            /// <summary>
            /// A position missing from the map falls back to the Activity page. Every page fragment
            /// is created from the same app and owner names.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                var tabName = TabIndexToName.GetValueOrDefault(position, TabName.Activity);

                switch (tabName)
                {
                    case TabName.ControlPanel:
                        return AppDetailControlPanelFragment.NewInstance(_appName, _ownerName);
                    case TabName.AppPanel:
                        return AppDetailPanelFragment.NewInstance(_appName, _ownerName);
                    case TabName.EventStream:
                        return null;
                    case TabName.Devices:
                        return AppDetailDevicesFragment.NewInstance(_appName, _ownerName);
                    case TabName.Values:
                        return AppSoftPanelControlFragment.NewInstance(_appName, _ownerName);
                    case TabName.Activity:
                        return Fragments.Common.ActivityFragment.NewInstance(Fragments.Common.ActivityFragment.ActivityType.AppStream,
                            _ownerName, "", _appName);
                    case TabName.Sharing:
                        return AppDetailSettingsShareFragment.NewInstance(_appName, _ownerName);
                    case TabName.IOMapping:
                        return AppDetailIOMappingFragment.NewInstance(_appName, _ownerName);
                    default:
                        // Every TabName member has a case, so this is reached only for a value
                        // outside the enum.
                        throw new Java.Lang.IllegalStateException("Don't use an invalid tab index in AppDetailViewPagerAdapter");
                }
            }

            public enum TabName
            {
                ControlPanel,
                AppPanel,
                EventStream,
                Devices,
                Values,
                Activity,
                Sharing,
                IOMapping
            }
        }
    }
}
