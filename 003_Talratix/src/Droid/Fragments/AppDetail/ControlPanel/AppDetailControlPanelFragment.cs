/*
 * Shows an app's control panel as one tab and one pager page per view-model page, and lets the
 * user hide the parent detail screen's action bar and tabs with a header button. When the view
 * model is not yet initialized, OnResume loads it; after that first load the fragment subscribes
 * to the model's Refresh event, and later resumes refresh the model and rebuild the view. Every
 * rebuild goes through ViewModelOnRefresh, which saves the selected tab position so CreateView can
 * reselect it. A binding on PanelEnabled swaps between the inactive layout and the header button.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Droid.Utils;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel
{
    class AppDetailControlPanelFragment : BaseFragment
    {
        public const string TAG = "AppDetailControlPanelFragments";

        private const string AppNameKey = "appName";
        private const string OwnerNameKey = "ownerName";
        
        private ControlPanelViewModel _viewModel;

        private string _appName;
        private string _ownerName;
        private ViewPagerAdapter _adapter;
        /// <summary>
        /// Starts at 0. It is updated before each rebuild in ViewModelOnRefresh and read by
        /// CreateView's tab loop to reselect the same position.
        /// </summary>
        private int _selectedTabIndex = 0;
        private TabLayout _tabs;

        public static AppDetailControlPanelFragment NewInstance(string appName, string ownerName)
        {
            var fragment = new AppDetailControlPanelFragment
            {
                Arguments = new Bundle
                {
                    { AppNameKey, appName },
                    { OwnerNameKey, ownerName }
                }
            };

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            _appName = Arguments.GetString(AppNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);

            _viewModel = new ControlPanelViewModel(_appName, _ownerName, true);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.fragment_appdetail_controlpanel);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
                return;
            }

            // Once the model is initialized, every resume refreshes it and then rebuilds the view
            // through ViewModelOnRefresh.
            RefreshViewModel(CancellationToken).FireAndForget();
        }
        
        private void CreateView(View view)
        {
            _tabs = view.FindViewById<TabLayout>(Resource.Id.tabs);
            _tabs.RemoveAllTabs();
            ViewPager viewPager = view.FindViewById<ViewPager>(Resource.Id.appDetailPager);
            _adapter = new ViewPagerAdapter(ChildFragmentManager, _viewModel);
            // Setting the limit to the page count keeps every page alive instead of re-creating
            // pages on swipe.
            viewPager.OffscreenPageLimit = _viewModel.Pages.Count;
            viewPager.Adapter = _adapter;

            viewPager.PageSelected -= OnViewPagerOnPageSelected;
            viewPager.PageSelected += OnViewPagerOnPageSelected;
            
            // Tabs are added in page order, so tab i matches pager position i. If the saved index
            // is 2, the third tab is reselected after a rebuild. If the pages shrank below it, no
            // tab is explicitly selected.
            for (var i = 0; i < _viewModel.Pages.Count; i++)
            {
                TabLayout.Tab newTab = _tabs.NewTab();
                newTab.SetText(_viewModel.Pages[i].PageName);
                _tabs.AddTab(newTab, i);
                if (i == _selectedTabIndex)
                    newTab.Select();
            } 

            viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(_tabs));
            _tabs.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(viewPager));
            
            LinearLayout inactiveView = view.FindViewById<LinearLayout>(Resource.Id.layout_inactive_apps);
            ImageButton headerControlButton = view.FindViewById<ImageButton>(Resource.Id.headerControlButton);
            
            // The binding below calls this reference directly, so it relies on this fragment being
            // hosted inside an AppDetailFragment.
            var appDetailFragment = ParentFragment as AppDetailFragment;
            // Removed before adding so repeated CreateView calls keep a single Click handler.
            headerControlButton.Click -= OnHeaderControlButtonClick;
            headerControlButton.Click += OnHeaderControlButtonClick;

            // When the panel is disabled, the parent's bar and tabs are forced back into view if
            // they are hidden. The caret is reset to up to match.
            Bindings.Add(this.SetBinding(() => _viewModel.PanelEnabled).WhenSourceChanges(() =>
            {
                inactiveView.SetVisibilityToBool(!_viewModel.PanelEnabled);
                headerControlButton.SetVisibilityToBool(_viewModel.PanelEnabled);
                if (!_viewModel.PanelEnabled && !appDetailFragment.GetActionBarAndTabsVisibility())
                {
                    appDetailFragment.SetActionBarAndTabsVisibility(true);
                    headerControlButton.SetImageResource(Resource.Drawable.caret_up_icon);
                }
            }));
        }

        private async Task BeginLoadingAsync()
        {
            // The view is built after the load whether or not initialization succeeded, as long as
            // the view still exists.
            await InitializeFragmentViewModelAsync(_viewModel);

            // Builds the view only if it still exists after the load.
            if (View != null)
                CreateView(View);

            // Subscribing only after the first load means rebuilds triggered by Refresh always
            // find an initialized model. The -= keeps a single handler.
            _viewModel.Refresh -= ViewModelOnRefresh;
            _viewModel.Refresh += ViewModelOnRefresh;
        }

        private void ViewModelOnRefresh(object sender)
        {
            // Reads _tabs, so it relies on CreateView having run at least once before a refresh
            // arrives.
            _selectedTabIndex = _tabs.SelectedTabPosition;
            CreateView(View);
        }
        private async Task RefreshViewModel(CancellationToken cancellationToken)
        {
            // The refresh may outlive the view, which is checked before rebuilding.
            await _viewModel.RefreshAsync(CancellationToken);

            if (View == null)
                return;
            
            ViewModelOnRefresh(this);
        }

        /// <summary>
        /// Toggles the parent's bar and tabs, then sets the caret from the new state: up when they
        /// are shown, down when they are hidden.
        /// </summary>
        private void OnHeaderControlButtonClick(object sender, EventArgs args)
        {
            var appDetailFragment = ParentFragment as AppDetailFragment;
            var headerControlButton = (ImageButton) sender;
            appDetailFragment?.SetActionBarAndTabsVisibility(!appDetailFragment.GetActionBarAndTabsVisibility());
            headerControlButton.SetImageResource(appDetailFragment.GetActionBarAndTabsVisibility()
                ? Resource.Drawable.caret_up_icon
                : Resource.Drawable.caret_down_icon);
        }

        private void OnViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs args)
        {
            // Hides the soft keyboard on every page change, using the tab strip's window token.
            UiUtil.HideSoftKeyboard(Context, _tabs.WindowToken);
        }

        class ViewPagerAdapter : FragmentStatePagerAdapter
        {
            
            private readonly ControlPanelViewModel _viewModel;

            public ViewPagerAdapter(FragmentManager fm, ControlPanelViewModel viewModel) : base(fm)
            {
               
                _viewModel = viewModel;
            }

            /// <summary>
            /// Count is read live from the view model, so it reflects the pages present at the time
            /// the pager asks.
            /// </summary>
            public override int Count => _viewModel.Pages.Count;

            public override Fragment GetItem(int position)
            {
                // Each page is cast to PageVM and given the view model's AppAddress.
                return AppDetailControlPanelPageFragment.NewInstance(((PageVM) _viewModel.Pages[position]),
                    _viewModel.AppAddress);
            }

            public override IParcelable SaveState()
            {
                return null;
            }
        }
    }
}
