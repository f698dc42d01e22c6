/*
 * Shows one device's detail page as a tabbed pager: a controls tab, an activity tab and, only for
 * the device owner, a sharing tab, plus a health icon and a settings button in the action bar.
 * OnCreate builds a DeviceDetailViewModel from the names in the arguments. OnCreateView builds the
 * tabs at once if that view model is already initialized; otherwise OnResume starts
 * BeginLoadingAsync, which builds them after a successful load. OnResume and OnPause pair the
 * PropertyChanged subscription that keeps the title in step with the device. The nested
 * ViewPagerAdapter creates the child fragment for each page position.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using static Talratix.Droid.Extensions;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.DeviceDetail.Operations;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using HockeyApp.Android;
using System;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using static Talratix.Droid.Fragments.Common.ActivityFragment;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Views;
using Talratix.Model;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    /// <summary>
    /// Fragment for a unit detail page
    /// </summary>
    class DeviceDetailFragment : BaseHomeChildFragment
    {
        #region Attributes

        public const string TAG = "DeviceDetailFragment";

        private const string DeviceNameKey = "deviceName";
        private const string OwnerNameKey = "ownerName";

        /// <summary>
        /// Tab positions double as the adapter's page positions. Sharing is last, so owners get 3
        /// pages and others get 2 by dropping the final one.
        /// </summary>
        private const int CONTROLS_TAB_INDEX = 0;
        private const int ACTIVITY_TAB_INDEX = 1;
        private const int SHARE_TAB_INDEX = 2;
        private const int TOTAL_TAB_COUNT = 3;

        private HomeDeviceIconView _statusView;
        private DeviceDetailViewModel _viewModel;

        /// <summary>
        /// Built on first read and cached in _operationList, capturing _viewModel and the parent
        /// fragment at that moment. It should be read only after OnCreate has set _viewModel. The
        /// `as` cast yields null if the parent does not implement IDeviceDetailManager.
        /// </summary>
        protected override ImmutableList<IOperation> Operations =>
            _operationList ??
            (_operationList = ImmutableList.Create(new IOperation[]
            {
                new DeviceSettingsOperation(_viewModel, ParentFragment as IDeviceDetailManager)
            }));

        #endregion

        #region NewInstance

        public static DeviceDetailFragment NewInstance(string deviceName, string ownerName)
        {
            var args = new Bundle();
            args.PutString(DeviceNameKey, deviceName);
            args.PutString(OwnerNameKey, ownerName);

            var fragment = new DeviceDetailFragment { Arguments = args };
            return fragment;
        }

        #endregion

        #region BaseFragment

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Lets this fragment contribute its operations, such as the settings button, to the
            // options menu.
            HasOptionsMenu = true;

            // create viewmodels

            var deviceName = Arguments.GetString(DeviceNameKey);
            var ownerName = Arguments.GetString(OwnerNameKey);

            _viewModel = new DeviceDetailViewModel(deviceName, ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // call the base WrapView function to keep the tab_layout live 
            // while the pager gets displayed inside the body container
            var view = WrapView(inflater, container, Resource.Layout.layout_device_detail);

            // On first creation the view model is not loaded, so BeginLoadingAsync builds the tabs
            // later. When the view is recreated after the view model has loaded, the tabs are
            // built here.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Detaches the status icon together with the view. OnResume or CreateView attaches the
            // kept icon again.
            ActionBarStatusView = null; 
        }

        public override void OnResume()
        {
            base.OnResume();

            // Subscribed here and removed in OnPause, so the handler runs only while the fragment
            // is resumed and is never attached twice.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            if (IsViewModelInitialized(_viewModel))
            {
                ActionBarTitle = _viewModel.Name; // deferred because name does not load until vm loads
                ActionBarStatusView = _statusView;  // deferred because status does not load until vm loads

                // Refreshes the data without rebuilding the tabs. The task is not awaited, so
                // OnResume returns at once.
                Reload().FireAndForget();
            }
            else
            {
                BeginLoadingAsync().FireAndForget();
            }
        }


        /// <summary>
        /// Re-runs the view model's InitAsync under the fragment's CancellationToken. OnResume uses
        /// it to refresh an already loaded page.
        /// </summary>
        public async Task Reload()
        {
            await _viewModel.InitAsync(CancellationToken);         
        }

        public override void OnPause()
        {
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            base.OnPause();
        }
        #endregion

        #region Asynchronous Methods

        /// <summary>
        /// Initializes the view model through the base class and builds the page only on success.
        /// NumService.Handle receives SoftPanel1 only after a successful first load.
        /// </summary>
        private async Task BeginLoadingAsync()
        {
            var loadSuccess = await InitializeFragmentViewModelAsync(_viewModel);
            if (loadSuccess)
            {
                // Uses the fragment's current View, which is null if the view is gone when the
                // load ends; CreateView returns early then.
                CreateView(View);
                NumService.Handle(NewUserMessage.Key.SoftPanel1);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds the tabs, pager, listeners and action bar icon from the loaded view model. Device
        /// and its Owner must be set, since the adapter reads their names.
        /// </summary>
        private void CreateView(View view)
        {
            if (view == null)
            {
                return;
            }

            // Tab Layout

            var tabLayout = view.FindViewById<TabLayout>(Resource.Id.tab_layout);

            // Create the 2 tabs that appear for all devices

            var controlTab = tabLayout.NewTab();
            // Each tab is inserted at the fixed index of its matching adapter page.
            controlTab.SetText(I18N.String(I18N.DdTabHeaderDashboard));

            var activityTab = tabLayout.NewTab();
            activityTab.SetText(I18N.String(I18N.DdActivityTitle));

            // add tabs to tab layout
            tabLayout.AddTab(controlTab, CONTROLS_TAB_INDEX);
            tabLayout.AddTab(activityTab, ACTIVITY_TAB_INDEX);


            // Add sharing tab if this user is the owner 

            if (_viewModel.IsOwner)
            {
                var shareTab = tabLayout.NewTab();
                shareTab.SetText(I18N.String(I18N.DdsMenuSharing));
                // Share tab is only added for owners; the adapter only reports the share page
                // for owners as well, so pages and tabs stay in step.
                tabLayout.AddTab(shareTab, SHARE_TAB_INDEX);
            }

           

            // View Pager

            var viewPager = view.FindViewById<ViewPager>(Resource.Id.pager);

            // IncludeShare uses the same IsOwner test as the share tab, so the adapter reports 3
            // pages to owners and 2 to others.
            var adapter = new ViewPagerAdapter(ChildFragmentManager, _viewModel.Device.Name, _viewModel.Device.Owner.Username) { IncludeShare = _viewModel.IsOwner };
            // Keeps every page alive offscreen (2 or 3 pages), so switching tabs does not recreate the
            // child fragments.
            viewPager.OffscreenPageLimit = adapter.Count;
            viewPager.Adapter = adapter;


            // These two listeners link pager and tabs both ways: swiping selects the tab, and
            // tapping a tab moves the pager.
            viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabLayout));
            // Removing before adding keeps the handler attached once if CreateView runs again on
            // the same pager.
            viewPager.PageSelected -= ViewPager_PageSelected;
            viewPager.PageSelected += ViewPager_PageSelected;
            tabLayout.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(viewPager));

            // A new icon is made per build and kept in _statusView, so OnResume can reattach it
            // after OnDestroyView cleared it.
            _statusView = new HomeDeviceIconView(Context, null);
            _statusView.IconUrl = _viewModel.IconUrl;
            ActionBarStatusView = _statusView;

            // Redraws the icon when Health changes, reading InUseByMany and the availability times
            // as they are at that moment.
            Bindings.Add(this.SetBinding(() => _viewModel.Health).WhenSourceChanges(() => {
                _statusView.SetHealth(_viewModel.Health,  _viewModel.InUseByMany, _viewModel.AvailableStartTime, _viewModel.AvailableEndTime);
            }));
        }
        #endregion

        #region viewModel
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null or empty property name means any property may have changed, so the title is
            // refreshed then as well as on a Device change.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(_viewModel.Device))
            {
                ActionBarTitle = _viewModel.Name;
            }

       }
        #endregion

        /// <summary>
        /// Static because it reads only the constant index. Position 2 exists only when the share
        /// page does, that is for owners.
        /// </summary>
        private static void ViewPager_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            if (e.Position == SHARE_TAB_INDEX)
            {
                NumService.Handle(NewUserMessage.Key.Sharing5);
            }
        }

        /// <summary>
        /// Creates pages on demand through GetItem, using the device and owner names captured at
        /// construction.
        /// </summary>
        private class ViewPagerAdapter : FragmentStatePagerAdapter
        {
            private readonly string _deviceName;
            private readonly string _ownerName;

            public bool IncludeShare { get; set; } = true;

            /// <summary>
            /// Example: with IncludeShare false, the count is 3 - 1 = 2, so the pager never asks
            /// for position 2.
            /// </summary>
            public override int Count => IncludeShare ? TOTAL_TAB_COUNT : TOTAL_TAB_COUNT - 1;

            public ViewPagerAdapter(Android.Support.V4.App.FragmentManager fm, string name, string ownerName) : base(fm)
            {
                _deviceName = name;
                _ownerName = ownerName;
                
            }


            public override Android.Support.V4.App.Fragment GetItem(int position)
            {

                switch (position)
                {
                    case CONTROLS_TAB_INDEX:
                        return DeviceControlFragment.NewInstance(_deviceName, _ownerName);

                    case ACTIVITY_TAB_INDEX:
                        // The activity page takes the owner name before the device name, the
                        // reverse of the other pages, plus an empty fourth argument.
                        return Common.ActivityFragment.NewInstance(ActivityType.DeviceStream, _ownerName, _deviceName, "");

                    case SHARE_TAB_INDEX:
                        return DeviceDetailSettingsShareFragment.NewInstance(_deviceName, _ownerName);

                    // With Count at most 3, the pager does not request positions outside 0 to 2.
                    default:
                        return null;
                }
            }
        }
    }
}
