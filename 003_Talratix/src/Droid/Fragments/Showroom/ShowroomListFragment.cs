/*
 * Shows one showroom item list as a collection view. The list is chosen by name, category and
 * version, with optional filter, empty-state text, description and cache-invalidation flag, all
 * carried in the argument bundle. OnCreate creates the view model from these values. CreateView
 * attaches it to the collection view, and OnResume starts loading when the view model is not yet
 * initialized.
 */
using Android.OS;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using System.Threading.Tasks;
using System;

namespace Talratix.Droid.Fragments.Showroom
{
    internal class ShowroomListFragment : BaseFragment
    {
        public const string TAG = "ShowroomListFragment";
        public const string ListNameKey = "ListName";
        public const string ListCategoryNameKey = "ListCategoryName";
        public const string ListVersionKey = "ListVersion";
        public const string ListFilterNameKey = "ListFilterName";
        public const string EmptyStateTextKey = "EmptyStateText";
        public const string InvalidateCacheKey = "InvalidateCache";
        /// <summary>
        /// Unlike the other keys, this one starts with a lowercase letter. Any code reading the
        /// bundle must use the constant, not a retyped string.
        /// </summary>
        public const string ListDescriptionKey = "listDescription";

        private ShowroomListViewModel _viewModel;
        private string _filterName;
        private string _listDescription;

        public static ShowroomListFragment NewInstance(
            string listName,
            string listCategoryName = null,
            string listVersion = null,
            string filterName = null,
            string emptyStateText = null,
            bool alwaysInvalidateCache = false,
            string listDescription = null)
        {
            var bundle = new Bundle();
            bundle.PutString(ListNameKey, listName);
            bundle.PutString(ListCategoryNameKey, listCategoryName);
            bundle.PutString(ListVersionKey, listVersion);
            bundle.PutString(ListFilterNameKey, filterName);
            bundle.PutString(EmptyStateTextKey, emptyStateText);
            // A plain boolean, so a missing key reads back as false, the same as the default
            // parameter.
            bundle.PutBoolean(InvalidateCacheKey, alwaysInvalidateCache);
            bundle.PutString(ListDescriptionKey, listDescription);
            return new ShowroomListFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var listName = Arguments.GetString(ListNameKey);
            var listCategoryName = Arguments.GetString(ListCategoryNameKey);
			var listVersion = Arguments.GetString(ListVersionKey);
            _filterName = Arguments.GetString(ListFilterNameKey);
            _listDescription = Arguments.GetString(ListDescriptionKey);
            _viewModel = ShowroomListViewModel.GetFullDataSource(listName, listCategoryName, listVersion, null);
            // Set straight after creation, before OnResume can start initialization, so that the
            // first load already sees the flag.
            _viewModel.AlwaysInvalidateCache = Arguments.GetBoolean(InvalidateCacheKey);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.view_storeitem_list);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        private void CreateView(View view)
        {
	        var shopItemListView = view.FindViewById<StoreItemCollectionView>(Resource.Id.shopItemCollectionView);
            var emptyStateText = Arguments.GetString(EmptyStateTextKey);
            // A null description leaves the view model's own Description unchanged rather than
            // blanking it.
            if (_listDescription != null)
            {
                _viewModel.Description = _listDescription;
            }
            shopItemListView.SetStoreItemListAdapter(_viewModel, this, emptyStateText: emptyStateText);
            // The filter is applied once and then set to null, so later rebuilds of the view (for
            // example after returning from the back stack) do not reapply it.
            if (!string.IsNullOrEmpty(_filterName))
            {
                shopItemListView.SetFilter(_filterName);
                _filterName = null;
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            // The result is ignored, so unlike the other showroom fragments the view is built
            // whether or not initialization succeeded, as long as a view still exists.
            await InitializeFragmentViewModelAsync(_viewModel, null, false);

            if (View != null)
            {
                CreateView(View);
            }
        }
    }
}
