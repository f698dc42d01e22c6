/*
 * Lets the user choose which apps and devices to share with one circle member, found by email and
 * username. Loading initializes MyCircleViewModel, finds that member's circle item, and builds an
 * Apps tab and a Devices tab. Their pager adapter creates sub-fragments preselected with the items
 * already shared by the user. The adapter keeps each live sub-fragment in _fragmentDictionary,
 * keyed by tab position. The done menu action goes through those fragments calling
 * SendSharesAsync, stops at the first failure, and on full success pops back to the section root.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Talratix.ViewModel;
using Talratix.Model;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Home
{
    class MyCircleShareFragment : BaseHomeChildFragment
    {
        public const string TAG = "MyCircleShareFragment";

        private const string EmailKey = "email";
        private const string UsernameKey = "username";

		/// <summary>
		/// Shared with the pager adapter, which adds pages as they are created or restored and
		/// removes them when destroyed, so it holds only the pages currently alive.
		/// </summary>
		private readonly Dictionary<int, BaseMyCircleShareSubFragment> _fragmentDictionary = new Dictionary<int, BaseMyCircleShareSubFragment>();

        string _email, _username;

        MyCircleViewModel _viewModel;
        MyCircleListItemViewModel _itemViewModel;

        public static MyCircleShareFragment NewInstance(string email, string username)
        {
			var fragment = new MyCircleShareFragment();
            var args = new Bundle();
            args.PutString(EmailKey, email);
            args.PutString(UsernameKey, username);
            fragment.Arguments = args;
            return fragment;
        }

		public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Arguments is set only by NewInstance, so the fragment must be created through it.
            _email = Arguments.GetString(EmailKey);
            _username = Arguments.GetString(UsernameKey);

            _viewModel = new MyCircleViewModel(CancellationToken);

            // Needed so the done menu from OnCreateOptionsMenu appears.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.my_circle_share_layout);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.done_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_done)
            {
                Share_Clicked().FireAndForget();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.AcmDialogTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            // The lookup below runs whatever initialization returns; if no circle matches,
            // _itemViewModel is null and the sub-fragments receive null instead of name arrays.
            await InitializeFragmentViewModelAsync(_viewModel);

            // Only MyCircleListItemViewModel entries are tested; other item types in MyCircles are
            // skipped by the type pattern.
            _itemViewModel = _viewModel.MyCircles.FirstOrDefault(c => (c is MyCircleListItemViewModel castedC && castedC.Circle.Matches(_email, _username))) as MyCircleListItemViewModel;

            // Uses the fragment's current View, which is null if the view was destroyed while
            // loading ran.
            if (View != null)
            {
                CreateView(View);
            }
        }

        private void CreateView(View v)
		{
            // i gives each tab's position and its key in tabDictionary together, so position 0
            // maps to Apps and 1 to Devices for both TabLayout and adapter.
            int i = 0;
            var tabs = v.FindViewById<TabLayout>(Resource.Id.tabLayout);
            var tabDictionary = new Dictionary<int, MyCircleShareViewPagerAdapter.TabName>();

			var appsTab = tabs.NewTab();
			appsTab.SetText(I18N.String(I18N.SettingsCircleCardAppsHeader));
            tabs.AddTab(appsTab, i);
            tabDictionary.Add(i++, MyCircleShareViewPagerAdapter.TabName.Apps);

			var devicesTab = tabs.NewTab();
			devicesTab.SetText(I18N.String(I18N.SettingsCircleCardDevicesHeader));
            tabs.AddTab(devicesTab, i);
            tabDictionary.Add(i++, MyCircleShareViewPagerAdapter.TabName.Devices);

			var viewPager = v.FindViewById<ViewPager>(Resource.Id.viewPager);
			viewPager.Adapter = new MyCircleShareViewPagerAdapter(this._itemViewModel?.Circle, ChildFragmentManager, this._fragmentDictionary)
			{
                TabIndexToName = tabDictionary
			};
			// The two listeners keep tab selection and pager page in step in both directions.
			viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabs));
			tabs.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(viewPager));
        }

        /// <summary>
        /// Pages are sent one at a time in dictionary order. If no pages are alive, the loop does
        /// nothing, result stays true, and the success snackbar and pop still happen.
        /// </summary>
        private async Task Share_Clicked()
        {
            bool result = true;

            foreach (var fragment in _fragmentDictionary.Values)
            {
                var r = await fragment.SendSharesAsync(_email, _username);

                if (!r.Success)
                {
                    result = false;
                    this.BuildSnackbar(r.ErrorSummary).Show();
                    break;
                }
            }

            if (result)
			{
				this.BuildSnackbar(I18N.String(I18N.SettingsCircleShareSuccessful), Snackbar.LengthShort).Show();
                // Pops this section's back stack down to SectionRootFragmentInstance.
                FragmentController.PopBackStackHierarchical(this.SectionRootFragmentInstance);
            }
        }

		private class MyCircleShareViewPagerAdapter : FragmentStatePagerAdapter
		{
            internal Dictionary<int, TabName> TabIndexToName;

			private readonly CircleUserDetail _circle;
			private readonly Dictionary<int, BaseMyCircleShareSubFragment> _fragmentDictionary;

            /// <summary>
            /// Follows the tab map, so the pager has exactly as many pages as tabs added in
            /// CreateView (two).
            /// </summary>
            public override int Count => TabIndexToName.Count;

			public MyCircleShareViewPagerAdapter(CircleUserDetail circle, FragmentManager fm, Dictionary<int, BaseMyCircleShareSubFragment> fragmentDictionary) : base(fm)
			{
				this._circle = circle;
				this._fragmentDictionary = fragmentDictionary;
			}

			public override Android.Support.V4.App.Fragment GetItem(int position)
			{
                // A position missing from the map falls back to Apps instead of reaching the
                // throwing default.
                var tabName = TabIndexToName.GetValueOrDefault(position, TabName.Apps);
                switch (tabName)
                {
					case TabName.Apps:
						// Preselection is the names of apps marked SharedByMe; with a null circle,
						// null is passed instead of an array.
						var appFragment = MyCircleShareAppsFragment.NewInstance(this._circle?.Apps.Where(app => app.SharedByMe).Select(app => app.Name).ToArray());
						_fragmentDictionary[position] = appFragment;
						return appFragment;
					case TabName.Devices:
						var deviceFragment = MyCircleShareDevicesFragment.NewInstance(this._circle?.Devices.Where(device => device.SharedByMe).Select(device => device.Name).ToArray());
						_fragmentDictionary[position] = deviceFragment;
						return deviceFragment;
					default:
						throw new Java.Lang.IllegalStateException("Don't use an invalid tab index in MyCircleShareFragment");
				}
			}

			public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
			{
				base.DestroyItem(container, position, @object);
                // Dropping the entry means Share_Clicked skips pages the pager has released.
                this._fragmentDictionary.Remove(position);
			}

			public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
			{
				// The base class can return a fragment restored from saved state without calling
				// GetItem, so it is recorded here too, keeping the dictionary on the instance
				// actually shown.
				var fragment = base.InstantiateItem(container, position);
				_fragmentDictionary[position] = (BaseMyCircleShareSubFragment)fragment;
				return fragment;
			}

            public enum TabName
            {
                Apps,
                Devices
            }
        }
	}
}
