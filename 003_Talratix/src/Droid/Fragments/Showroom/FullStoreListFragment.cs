/*
 * Shows the full version of one showroom store list, with a sort menu entry. NewInstance copies
 * the list name, plus any non-null search query, name and version from an existing
 * ShowroomListViewModel, into the arguments. OnCreate rebuilds a full data source from those
 * values and turns on AlwaysInvalidateCache. CreateView sets the title and binds the list, either
 * from OnCreateView when the view model is already initialized or after the load that OnResume
 * starts.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Views;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Talratix.ViewModel;
using Android.Widget;

namespace Talratix.Droid.Fragments.Showroom
{
	class FullStoreListFragment : BaseShowroomChildFragment
    {
        public const string TAG = "FullStoreListFragment";
        const string ListNameKey = @"listName";
        const string QueryKey = @"query";
        const string ForNameKey = @"forName";
        const string ForVersionKey = @"forVersion";

        ShowroomListViewModel _viewModel;

        protected override bool ShyHeaderEnabled
        {
            get
            {
                return true;
            }
        }

        protected override ImmutableList<IOperation> Operations
        {
            get
            {
                // Created once and cached in _operationList, so the sort operation keeps the view
                // model assigned in OnCreate.
                return _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
                           new SortMenuOperation(_viewModel)
                       ));
            }
        }

        public static FullStoreListFragment NewInstance(ShowroomListViewModel dataSource)
        {
            var bundle = new Bundle();
            bundle.PutString(ListNameKey, dataSource.ListName);

            // Optional values are left out of the bundle when they are null. GetString returns
            // null for a missing key, so OnCreate passes those same nulls on to GetFullDataSource.
            if(dataSource.SearchQuery != null)
            {
                bundle.PutString(QueryKey, dataSource.SearchQuery);
            }

            if(dataSource.ForName != null)
            {
                bundle.PutString(ForNameKey, dataSource.ForName);
            }

            if(dataSource.ForVersion != null)
            {
                bundle.PutString(ForVersionKey, dataSource.ForVersion);
            }

            var ret = new FullStoreListFragment {Arguments = bundle};

            return ret;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            // Fetch datasource ID from extras bundle, if needed.
            if(Arguments != null && Arguments.ContainsKey(ListNameKey))
            {
                // Reached only when the bundle carries a list name; without one, no view model is
                // assigned here.
                string listName = Arguments.GetString(ListNameKey);
                string query = Arguments.GetString(QueryKey);
                string forName = Arguments.GetString(ForNameKey);
                string forVersion = Arguments.GetString(ForVersionKey);

                _viewModel = ShowroomListViewModel.GetFullDataSource(listName, forName, forVersion, query);
                // Set on every view model built here, before any loading begins.
                _viewModel.AlwaysInvalidateCache = true;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.FullStoreListFragment);

            if(IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            if(!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        async Task BeginLoadingAsync()
        {
            if(await InitializeFragmentViewModelAsync(_viewModel))
            {
                // As in the other fragments, View is checked for null here before the view is
                // built.
                if(View != null)
                {
                    CreateView(View);
                }
            }
        }

        /// <summary>
        /// The cast requires the host activity to be an AppCompatActivity. The title comes from the
        /// loaded view model, so it is set here rather than in OnCreate. The fragment itself is
        /// passed to the store item adapter along with the view model.
        /// </summary>
        private void CreateView(View view)
        {
            ((AppCompatActivity)Activity).SupportActionBar.Title = _viewModel.Title;
            view.FindViewById<StoreItemCollectionView>(Resource.Id.storeItemCollectionView).SetStoreItemListAdapter(_viewModel, this);
        }
    }
}
