/*
 * Shows a store item list with pull-to-refresh, an empty state, a floating sort/filter button and
 * a banner showing the active filter category. SetStoreItemListAdapter connects a
 * ShowroomListViewModel. It builds the adapter through the base class, optionally adds endless
 * scrolling, and binds the item count so the empty state and the content swap visibility. The
 * sort/filter button and the banner's change button both open ListConfigDialog with this view as
 * host. Through the host interface the dialog gets the data source, the token and the fragment
 * controller. Refresh, filter changes and filter removal all call the data source's async setters
 * with the base CancellationToken.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom;
using Android.Widget;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Common;
using System.Threading;
using Android.Support.V4.Widget;
using System;
using Android.Support.Design.Widget;

namespace Talratix.Droid.Views
{
    class StoreItemCollectionView : BaseStoreItemListView, SwipeRefreshLayout.IOnRefreshListener, IListConfigDialogHost
    {
        RecyclerView _storeItemsRecyclerView;
        ObservableRecyclerAdapter<ShowroomItemViewModel, CachingViewHolder> _adapter;
        LinearLayout _contentLayout;
        EmptyStateView _emptyState;
        SwipeRefreshLayout _swipeRefreshView;
        ShowroomListViewModel _dataSource;
        FloatingActionButton _floatingActionButton;
        RelativeLayout _filteredSection;
        TextView _filteredText;
        Button _changeFilterButton;
        ImageButton _removeFilterButton;

        /// <summary>
        /// Reads _dataSource, so it can be used only after SetStoreItemListAdapter has set a data
        /// source.
        /// </summary>
        protected override string ListHeader => _dataSource.Description;

        public StoreItemCollectionView(Context context, IAttributeSet attrs) : base (context, attrs)
        {
            Initialize();
        }

        public StoreItemCollectionView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// Both constructors call this to inflate view_store_device_list and look up the child
        /// views; the refresh listener and accent color are set up here once.
        /// </summary>
        void Initialize()
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.view_store_device_list, this);
            _contentLayout = FindViewById<LinearLayout>(Resource.Id.content_layout);
            _emptyState = FindViewById<EmptyStateView>(Resource.Id.empty_view);
            _storeItemsRecyclerView = FindViewById<RecyclerView>(Resource.Id.store_device_list_recycler_view);
            _storeItemsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _swipeRefreshView = FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_refresh_layout);
            _swipeRefreshView.SetOnRefreshListener(this);
            _swipeRefreshView.SetColorSchemeResources(Resource.Color.accent);
            _floatingActionButton = FindViewById<FloatingActionButton>(Resource.Id.fab);
            _filteredSection = FindViewById<RelativeLayout>(Resource.Id.filtered_section);
            _filteredText = FindViewById<TextView>(Resource.Id.filtered_text);
            _changeFilterButton = FindViewById<Button>(Resource.Id.btn_change_filter);
            _removeFilterButton = FindViewById<ImageButton>(Resource.Id.ibtn_remove_filter);
        }

        Binding _itemCountBinding;

        /// <summary>
        /// Shows the list with its header, paging, sort/filter button and the empty state (with
        /// the given text) while the list has no items.
        /// </summary>
        public void SetStoreItemListAdapter(ShowroomListViewModel dataSource, Fragments.Common.Abstract.BaseFragment hostFragment, string emptyStateText = null)
        {
            HostFragment = hostFragment;
            _dataSource = dataSource;
            _adapter = CreateStoreItemAdapter(dataSource.ItemList);
            _storeItemsRecyclerView.SetAdapter(_adapter);
            if (dataSource.LoadIncrementally)
            {
                AddEndlessScrollListener(dataSource, _storeItemsRecyclerView);
            }

            _emptyState.SetText(emptyStateText);
            // The old count binding is detached first, so a repeated call does not leave an
            // earlier binding updating the views.
            _itemCountBinding?.Detach();
            _itemCountBinding = this.SetBinding(() => _dataSource.ItemList.Count).WhenSourceChanges(() =>
            {
                // Exactly one of the two views is visible: the empty state at a count of 0, the
                // content at any other count.
                _emptyState.Visibility = BindingHelpers.VisibleIfZero(_dataSource.ItemList.Count);
                _contentLayout.Visibility = BindingHelpers.VisibleIfNotZero(_dataSource.ItemList.Count);
            });

            _floatingActionButton.Visibility = BindingHelpers.ConvertBoolToViewState(dataSource.SortSupported || dataSource.FilterSupported);
            // Each handler is removed before it is added, so calling this method again never
            // attaches the same handler twice.
            _floatingActionButton.Click -= OrderListClick;
            _floatingActionButton.Click += OrderListClick;
            _changeFilterButton.Click -= OrderListClick;
            _changeFilterButton.Click += OrderListClick;
            _removeFilterButton.Click -= RemoveFilterClick;
            _removeFilterButton.Click += RemoveFilterClick;
            // The banner starts out matching the category the data source already has selected.
            OnListFilteredResult(dataSource.SelectedCategory);
        }

        /// <summary>
        /// Reloads by reapplying the current category and sort order; the spinner and IsRefreshing
        /// are reset only after the reload finishes, and nothing happens before a data source is
        /// set.
        /// </summary>
        public async void OnRefresh()
        {
            if (_dataSource != null)
            {
                IsRefreshing = true;
                await _dataSource.SetFilterAndSortOrderAsync(_dataSource.SelectedCategory, _dataSource.CurrentSortOrder, CancellationToken);
                _swipeRefreshView.Refreshing = false;
                IsRefreshing = false;
            }
        }

        public void SetFilter(string filterString)
        {
            // The filter runs without waiting, so the banner below updates right away, before the
            // filtered items arrive.
            _dataSource.SetFilterAsync(filterString, CancellationToken).FireAndForget();
            OnListFilteredResult(filterString);
        }

        void OrderListClick(object sender, EventArgs args)
        {
            ListConfigDialog.Show(this);
        }

        /// <summary>
        /// Hides the banner at once and resets the filter to FILTER_CATEGORY_NONE in the
        /// background.
        /// </summary>
        void RemoveFilterClick(object sender, EventArgs args)
        {
            _filteredSection.Hide();
            _dataSource.SetFilterAsync(ShowroomListViewModel.FILTER_CATEGORY_NONE, CancellationToken).FireAndForget();
        }

        IFragmentController IListConfigDialogHost.FragmentController => Context as IFragmentController;

        ShowroomListViewModel IListConfigDialogHost.DataSource => _dataSource;

        CancellationToken IListConfigDialogHost.CancellationToken => CancellationToken;

        /// <summary>
        /// A null, empty or FILTER_CATEGORY_NONE value hides the banner; any other value shows it,
        /// e.g. "Games" fills the ShwFilteredByLabel text with "Games".
        /// </summary>
        public void OnListFilteredResult(string filterString)
        {
            if (!(string.IsNullOrEmpty(filterString) || filterString == ShowroomListViewModel.FILTER_CATEGORY_NONE))
            {
                _filteredText.Text = I18N.Format(I18N.ShwFilteredByLabel, filterString);
                _filteredSection.Show();
            }
            else
            {
                _filteredSection.Hide();
            }
        }

        Context IListConfigDialogHost.Context => Context;
    }
}
