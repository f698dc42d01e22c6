/*
 * Shows one tab and one ViewPager page for each list in ShowroomViewModel.ShowroomItemsLists.
 * OnCreate creates the view model and reads the optional target type and filter name. OnResume
 * starts loading if the view model is not yet initialized. Tabs are built either in OnCreateView,
 * when data is already loaded, or after loading, when a view exists. The target type selects the
 * initial tab, and the filter name goes only to the matching list's page; both are cleared after
 * the first build. The nested adapter redraws pages on collection changes, observing from its
 * construction until OnPause and again from OnResume.
 */
using System;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Specialized;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using Extensions = Talratix.Extensions;
using I18N = Talratix.I18N;
using Talratix.Model;
using Talratix.Droid.Views;
using Talratix.Droid.Utils;

namespace Talratix.Droid.Fragments.Showroom
{
	class ShowroomFragment : BaseSectionRootFragment
	{
		#region Members

		private ShowroomViewModel _viewModel;
		private string _targetType;
		private string _filterName;
		private ViewPagerAdapter _adapter;

		public override string BackstackTag => ShowroomFragment.TAG;

		public override int NavBarId => Resource.Id.navigationShowRoom;

		protected override bool ShyHeaderEnabled => true;

		#endregion

		/// <summary>
		/// The operation list is created on first access and cached in _operationList, so the same
		/// operation instances are returned afterwards.
		/// </summary>
		protected override ImmutableList<IOperation> Operations =>
		_operationList ?? (_operationList = ImmutableList.Create<IOperation>(
				new SearchShowroomOperation(FragmentController),
				new ViewBookmarksOperation(FragmentController)
			));

		#region Static Members

		public const string TAG = nameof(ShowroomFragment);

		public const string ListTargetApps = "Apps";

		public const string ListTargetDevices = "Devices";

		public const string ListTargetMakerWanted = "MakerWanted";

		private const string TargetTypeKey = "TargetType";

		private const string FilterNameKey = "FilterName";

		/// <summary>
		/// ViewPager keeps this many pages alive on each side of the current one, so switching
		/// between nearby tabs does not recreate their fragments.
		/// </summary>
		private const int NumberOfCachedTabs = 5;

		/// <summary>
		/// Constructor-style factory method for creating a new instance of this Fragment.
		/// </summary>
		/// <param name="targetType">Target type of showroom to open (i.e. Device or App)</param>
		/// <param name="filterName">Name of a category to specifically display once</param>
		/// <returns>Instance of ShowroomFragment</returns>
		public static ShowroomFragment NewInstance(string targetType, string filterName)
		{
			var bundle = new Bundle();
			bundle.PutString(TargetTypeKey, targetType);
			bundle.PutString(FilterNameKey, filterName);

			var fragment = new ShowroomFragment()
			{
				Arguments = bundle
			};

			return fragment;
		}

		#endregion

		/// <summary>
		/// Each list kind pairs with one constant. For example, targetType "Devices" with a list
		/// whose IsDeviceList is true returns true. A null targetType matches no list.
		/// </summary>
		public static bool TargetTypeMatches(string targetType, ShowroomListViewModel list)
		{
			return (list.IsAppList && targetType == ListTargetApps) ||
				(list.IsDeviceList && targetType == ListTargetDevices) ||
				(list.IsMakerWantedList && targetType == ListTargetMakerWanted);
		}

		#region Lifecycle Methods

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			HasOptionsMenu = true;

			_viewModel = new ShowroomViewModel();
			// Without arguments, both fields stay null, so no tab is preselected and no filter is
			// passed to any page.
			_targetType = Arguments?.GetString(TargetTypeKey);
			_filterName = Arguments?.GetString(FilterNameKey);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var result = WrapView(inflater, container, Resource.Layout.ShowroomTabAndViewPagerLayout);

			// When returning with a loaded view model, the tabs are built at once. Otherwise
			// BeginLoadingAsync builds them once loading ends.
			if (IsViewModelInitialized(_viewModel))
				CreateView(result);

			return result;
		}

		public override void OnResume()
		{
			ActionBarTitle = I18N.String(I18N.ShwFeedPageTitle);
			base.OnResume();

			// After the first load, resuming only re-attaches the adapter to the collection, which
			// it stopped watching in OnPause.
			if (!IsViewModelInitialized(_viewModel))
				BeginLoadingAsync().FireAndForget();
			else
				_adapter?.StartObserving();
		}

		public override void OnPause()
		{
			base.OnPause();
			_adapter?.StopObserving();
		}

		#endregion

		#region View setup

		private void CreateView(View view)
		{
			var tabLayout = view.FindViewById<TabLayout>(Resource.Id.tabs);

			// Clear existing tabs before adding new ones to prevent duplicates.
			tabLayout.RemoveAllTabs();
			var viewPager = view.FindViewById<ViewPager>(Resource.Id.container);
			// The adapter keeps its own copies of the target type and filter name, so clearing the
			// fields below does not affect the pages it creates.
			_adapter = new ViewPagerAdapter(ChildFragmentManager, _viewModel.ShowroomItemsLists, _targetType, _filterName);
			viewPager.OffscreenPageLimit = NumberOfCachedTabs;
			viewPager.Adapter = _adapter;
			viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabLayout));
			// Removing the handler before adding it keeps a single handler if CreateView runs
			// again on the same ViewPager.
			viewPager.PageSelected -= OnViewPagerOnPageSelected;
			viewPager.PageSelected += OnViewPagerOnPageSelected;
			tabLayout.AddOnTabSelectedListener(new TabLayout.ViewPagerOnTabSelectedListener(viewPager));

			for (var index = 0; index < _viewModel.ShowroomItemsLists.Count; index++)
			{
				var tab = tabLayout.NewTab();
				tab.SetText(_viewModel.ShowroomItemsLists[index].Title);
				tabLayout.AddTab(tab, index);

				// Select is called for every matching list, so if several lists match, the last
				// one ends up selected.
				if (TargetTypeMatches(_targetType, _viewModel.ShowroomItemsLists[index]))
					tab.Select();
			}

			// Cleared so that a later CreateView, for example after the view is recreated, opens
			// on the default tab without reapplying the filter.
			_targetType = null;
			_filterName = null;
		}

		#endregion

		#region

		private void OnViewPagerOnPageSelected(object sender, ViewPager.PageSelectedEventArgs args)
		{
			NumService.HideMessage();
		}

		#endregion

		private async Task BeginLoadingAsync()
		{
			await InitializeFragmentViewModelAsync(_viewModel);
			// Unlike the detail screen, this calls CreateView without checking success; if View is
			// gone, OnCreateView builds it later.
			if (View != null)
				CreateView(View);
		}

		/// <summary>
		/// Creates one ShowroomListFragment per list, by position, and refreshes when the shared
		/// ObservableCollection changes.
		/// </summary>
		class ViewPagerAdapter : FragmentStatePagerAdapter
		{
			private readonly ObservableCollection<ShowroomListViewModel> _lists;
			private readonly string _targetType;
			private readonly string _filterName;

			public ViewPagerAdapter(FragmentManager fm, ObservableCollection<ShowroomListViewModel> lists,
				string targetType, string filterName) : base(fm)
			{
				_lists = lists;
				_targetType = targetType;
				_filterName = filterName;
				// Observing starts here, so changes are tracked from creation even before OnResume
				// runs.
				StartObserving();
			}

			public override int Count => _lists.Count;

			public override Fragment GetItem(int position)
			{
				// Only a page whose list matches the target type receives the filter name. For
				// example, with target "Apps", the app list page gets the filter and every other
				// page gets null.
				return ShowroomListFragment.NewInstance(
					_lists[position].Title, 
					filterName: TargetTypeMatches(_targetType, _lists[position]) ? _filterName : null);
			}

			public void StartObserving()
			{
				if (_lists != null)
				{
					// Notifying first picks up changes made while not observing, such as during a
					// pause, before listening resumes.
					NotifyDataSetChanged();
					// Unsubscribing before subscribing keeps one handler, because this runs from
					// both the constructor and OnResume.
					_lists.CollectionChanged -= ListsOnCollectionChanged;
					_lists.CollectionChanged += ListsOnCollectionChanged;
				}
			}

			public void StopObserving()
			{
				if (_lists != null)
				{
					_lists.CollectionChanged -= ListsOnCollectionChanged;
				}
			}

			private void ListsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				NotifyDataSetChanged();
			}
		}
	}
}
