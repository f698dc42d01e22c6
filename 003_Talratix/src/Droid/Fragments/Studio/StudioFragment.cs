/*
 * Hosts the studio section as two swipeable tabs, apps and devices, and shows them only to a
 * logged-in user. The starting tab comes from the arguments and is used both to select that tab
 * and to notify its page. When no user is logged in, OnResume hides the loading and content
 * sections and shows an empty state with a login button. The pager adapter creates the child
 * fragments and keeps a map of the live ones, which posted SelectedIndexRunnable instances use to
 * call NotifyIsVisible on the current page.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Talratix.Droid.Activities;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Settings;
using Talratix.Droid.Utils;
using static Talratix.Extensions;
using static Talratix.Util;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Java.Lang;
using static Android.Widget.TextView;
using static Android.Support.Design.Widget.TabLayout;
using View = Android.Views.View;

namespace Talratix.Droid.Fragments.Studio
{
	
	
	internal class StudioFragment : BaseSectionRootFragment
	{
		public const string TAG = nameof(StudioFragment);

		private const string SelectedTabKey = "selectedTab";

		public override string BackstackTag => TAG;
		public override int NavBarId => Resource.Id.nav_studio;
		protected override bool ShyHeaderEnabled => true;

		private StudioTab _selectedTab;
		private ViewPagerAdapter _vpAdapter;

		private StudioViewModel _viewModel;

		public static StudioFragment NewInstance(StudioTab selectedTab)
		{
			var fragment = new StudioFragment();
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
				// A missing key falls back to 0, which is the DApps tab.
				_selectedTab = (StudioTab) Arguments.GetInt(SelectedTabKey, 0);
			}

			_viewModel = new StudioViewModel();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = WrapView(inflater, container, Resource.Layout.fragment_studio);
			if (IsViewModelInitialized(_viewModel))
			{
				CreateView(v);
			}

			return v;
		}

		public override void OnResume()
		{
			base.OnResume();
			ActionBarTitle = I18N.String(I18N.RootStudioTitle);
			// On each resume an already loaded model is refreshed, while an unloaded one starts
			// loading.
			if (AppContext.UserLoggedIn)
			{
				if (!IsViewModelInitialized(_viewModel))
				{
					BeginLoadingAsync().FireAndForget();
				}
				else
				{
					_viewModel.RefreshAsync(CancellationToken).FireAndForget();
				}
			}
			else //Prompt for login
			{
				LoadingSection.Hide();
				ContentSection.Hide();
				EmptyStateSection.SetText(I18N.String(I18N.LoginStudioExplanationText));
				EmptyStateSection.SetActionButtons(new List<EmptyStateView.EmptyStateActionButton>
				{
					new EmptyStateView.EmptyStateActionButton(Resource.String.log_in, (sender, args) =>
					{
						StartActivity(new Intent(Context, typeof(LoginActivity)));
					})
				});
				EmptyStateSection.Show();
			}
		}

		private async Task BeginLoadingAsync()
		{
			if (await InitializeFragmentViewModelAsync(_viewModel) && View != null)
			{
				CreateView(View);
			}
		}

		private void CreateView(View view)
		{
			var tabLayout = view.FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.tabLayout);

			var viewPager = view.FindViewById<ViewPager>(Resource.Id.viewPager);

			// The adapter is created only once and reused if CreateView runs again.
			if (_vpAdapter == null)
			{
				_vpAdapter = new ViewPagerAdapter(ChildFragmentManager);
			}

			// With the limit equal to the page count (2), both tab fragments are kept once
			// created.
			viewPager.OffscreenPageLimit = _vpAdapter.Count;
			viewPager.Adapter = _vpAdapter;

			viewPager.AddOnPageChangeListener(new TabLayoutOnPageChangeListener(tabLayout));

			// Removing the handler before adding it keeps a single PageSelected handler on this
			// pager even if CreateView runs more than once.
			viewPager.PageSelected -= OnViewPagerOnPageSelected;
			viewPager.PageSelected += OnViewPagerOnPageSelected;

			tabLayout.AddOnTabSelectedListener(new ViewPagerOnTabSelectedListener(viewPager));
			AddTab(tabLayout, StudioTab.DApps);
			AddTab(tabLayout, StudioTab.Devices);

			// Posted so it runs after the current pass, when the pager may have instantiated its
			// pages; a page not yet in the adapter's map is skipped by the null check in Run.
			viewPager.Post(new SelectedIndexRunnable((int)_selectedTab, _vpAdapter));
		}

		private void OnViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs args)
		{
			NumService.HideMessage();
			((ViewPager)sender).Post(new SelectedIndexRunnable(args.Position, _vpAdapter));
		}

		private void AddTab(Android.Support.Design.Widget.TabLayout tabLayout, StudioTab tabEnum)
		{
			Tab tab = tabLayout.NewTab();
			switch (tabEnum)
			{
				case StudioTab.DApps:
					tab.SetText(I18N.String(I18N.StudioTabDAppCreations));
					break;
				case StudioTab.Devices:
					tab.SetText(I18N.String(I18N.StudioTabDeviceDefCreations));
					break;
			}

			// The tab index is the enum value, and the tab is marked selected only when it matches
			// the starting tab.
			tabLayout.AddTab(tab, (int)tabEnum, tabEnum == _selectedTab);
		}

		private class SelectedIndexRunnable : Object, IRunnable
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
				_adapter.GetFragment(_selectedIdx)?.NotifyIsVisible();
			}
		}



		/// <summary>
		/// Values serve as both tab indexes and pager positions (DApps 0, Devices 1), and Count is
		/// the number of names, so a new value needs matching cases in AddTab and GetItem.
		/// </summary>
		public enum StudioTab
		{
			DApps,
			Devices
		}

		private class ViewPagerAdapter : FragmentStatePagerAdapter
		{
			private readonly Dictionary<int, ITabFragment> _fragmentDictionary;

			public ViewPagerAdapter(FragmentManager fm) : base(fm)
			{
				_fragmentDictionary = new Dictionary<int, ITabFragment>();
			}

			public override int Count => typeof(StudioTab).GetEnumNames().Length;

			/// <summary>
			/// Positions outside the enum return null.
			/// </summary>
			public override Fragment GetItem(int position)
			{
				BaseFragment fragment = null;
				switch ((StudioTab)position)
				{
					case StudioTab.DApps:
						fragment = new StudioAppsFragment();
						break;
					case StudioTab.Devices:
						fragment = new StudioDevicesFragment();
						break;
				}

				return fragment;
			}

			/// <summary>
			/// Returns null for a page that is not currently instantiated.
			/// </summary>
			public ITabFragment GetFragment(int position)
			{
				if (_fragmentDictionary.ContainsKey(position))
				{
					return _fragmentDictionary[position];
				}

				return null;

			}

			public override void DestroyItem(ViewGroup container, int position, Object @object)
			{
				base.DestroyItem(container, position, @object);
				_fragmentDictionary.Remove(position);
			}

			/// <summary>
			/// Each instantiated page is stored under its position, and the cast holds because both
			/// tab fragments implement ITabFragment. DestroyItem removes the entry, so the map
			/// holds only live pages.
			/// </summary>
			public override Object InstantiateItem(ViewGroup container, int position)
			{
				Object result = base.InstantiateItem(container, position);
				_fragmentDictionary[position] = (ITabFragment)result;
				return result;
			}
		}
	}
}
