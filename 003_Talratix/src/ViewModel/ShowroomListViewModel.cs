/*
 * Holds one showroom list of apps, devices or maker-wanted requests, loaded page by page from the
 * DataBroker. Fetched items are wrapped in item view models and kept in ItemCache in fetch order.
 * The cache's count is the offset for the next page. ItemList is what the view shows. In preview
 * mode it is the first rows-by-columns items of the cache; otherwise it is the cache collection
 * itself. Sort and filter changes clear both collections, refetch from offset zero and rebuild the
 * preview with the last layout. Separate async locks keep page fetches, preview rebuilds and sort
 * or filter changes from running over each other.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using System.Collections.ObjectModel;
using Nito.AsyncEx;

namespace Talratix.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Cloud;
    using Model;

    class ShowroomListViewModel : SortableViewModel
    {
        // can be 'relevance' if doing a search, otherwise sorting is by date added
        public const string SORT_ORDER_RELEVANCE = "relevance";
        public const string SORT_ORDER_POPULAR = "popular";
        public const string SORT_ORDER_DATE_ADDED = "dateAdded";
        /// <summary>
        /// A localised label that users can pick as a category. Choosing it makes
        /// FetchMoreItemsAsync send no category filter.
        /// </summary>
        public static readonly string FILTER_CATEGORY_NONE = I18N.String(I18N.ShwNoFilterLabel);

        public const string ITEM_TYPE_APP_DEF = "showroomApp";
        public const string ITEM_TYPE_DEVICE_DEF = "showroomDevice";
        public const string ITEM_TYPE_MAKER_WANTED_REQ = "showroomMakerWanted";

        /// <summary>
        /// A list whose name starts with this prefix counts as a bookmarks list. That disables
        /// sorting and filtering and lets HandleItemBookmarkRemoved drop items.
        /// </summary>
        public const string BOOKMARKED_LIST_TITLE_PREFIX = "Bookmarked";

        public static readonly string APP_SEARCH_RESULTS_STORE_LIST_TYPE = "appSearchResultsStoreList";
        public static readonly string DEVICE_SEARCH_RESULTS_STORE_LIST_TYPE = "deviceSearchResultsStoreList";
        public static readonly string MAKER_WANTED_SEARCH_RESULTS_STORE_LIST_TYPE = "makerWantedSearchResultsStoreList";

        /// <summary>
        /// Makes sort and filter changes run one at a time, since each clears the collections and
        /// refetches.
        /// </summary>
        private readonly AsyncLock SortOrderLock = new AsyncLock();
        /// <summary>
        /// Makes preview rebuilds run one at a time; a rebuild may call FetchMoreItemsAsync while
        /// holding this lock.
        /// </summary>
        private readonly AsyncLock GetItemsLock = new AsyncLock();
        /// <summary>
        /// Makes page fetches run one at a time, so two fetches never read the same ItemCache.Count
        /// as their offset.
        /// </summary>
        private readonly AsyncLock FetchMoreLock = new AsyncLock();
        private ShowroomList listModel;
        private string description;
        private string selectedCategory;
        /// <summary>
        /// The last preview layout, reused when a sort or filter change rebuilds the preview. Both
        /// start at zero, so a rebuild before the first UpdatePreviewListAsync call shows zero
        /// previews.
        /// </summary>
        private int previewRows;
        private int previewCols;

        public string Title { get { return this.listModel?.Name; } }
        /// <summary>
        /// An explicitly set, non-empty description takes priority; otherwise the model's
        /// description is used.
        /// </summary>
        public string Description { get { return !string.IsNullOrEmpty(this.description) ? this.description : this.listModel?.Description; } set { this.description = value; OnPropertyChanged("Description"); } }
        public string BgImageUrl { get { return this.listModel?.IconURI; } }

        private ObservableCollection<ShowroomItemViewModel> itemList = new ObservableCollection<ShowroomItemViewModel>();
        public ObservableCollection<ShowroomItemViewModel> ItemList
        {
            get { return this.itemList; }
            private set
            {
                this.itemList = value;
                this.OnPropertyChanged(nameof(ItemList));
            }
        }

        public List<string> Categories
        {
            get
            {
                if (IsBookmarksList)
                    return null;
                return this.listModel?.Categories;
            }
        }

        public string SelectedCategory
        {
            get { return this.selectedCategory; }
            set { this.selectedCategory = value; this.OnPropertyChanged(nameof(SelectedCategory)); }
        }

        /// <summary>
        /// Holds every item fetched so far, in server order. Its Count is sent as the offset of the
        /// next page request.
        /// </summary>
        private ObservableCollection<ShowroomItemViewModel> ItemCache { get; } = new ObservableCollection<ShowroomItemViewModel>();
        public long TotalNumItems { get { return this.listModel?.Total ?? 0; } }
        public string TotalNumItemsStr { get { return TotalNumItems.ToString(); } }

        /// <summary>
        /// Example: with incremental loading off, Total 40 and 20 cached items, this is true. In
        /// preview mode with Total 40 and 9 items shown, it is also true.
        /// </summary>
        public bool ViewMoreVisible
        {
            get
            {
                return (!LoadIncrementally && this.TotalNumItems > this.ItemCache.Count) || (ShowPreview && TotalNumItems > ItemList.Count);
            }
        }

        public bool IsAppList => this.listModel?.IsAppList ?? false;
        public bool IsDeviceList => this.listModel?.IsDeviceList ?? false;
        /// <summary>
        /// A null ListName counts as not being a bookmarks list.
        /// </summary>
        public bool IsBookmarksList => ListName?.StartsWith(BOOKMARKED_LIST_TITLE_PREFIX) ?? false;
        public bool SortSupported => !IsBookmarksList;
        public bool FilterSupported => !IsBookmarksList && !IsMakerWantedList;

        /// <summary>
        /// Bookmarks lists get an empty sort order. Any non-null search query, even an empty one,
        /// defaults to relevance; otherwise the default is date added.
        /// </summary>
        protected override string DefaultSortOrder
        {
            get
            {
                if (!SortSupported)
                {
                    return string.Empty;
                }
                if (SearchQuery != null)
                {
                    return SORT_ORDER_RELEVANCE;
                }
                return SORT_ORDER_DATE_ADDED;
            }
        }
        /// <summary>
        /// Built on first read and then reused, since SearchQuery never changes after construction.
        /// It stays null for bookmarks lists.
        /// </summary>
        private IList<SortOrder> _supportedSortOrders;
        public override IList<SortOrder> SupportedSortOrders
        {
            get
            {
                // Relevance is offered only when the search query is non-empty.
                if (_supportedSortOrders == null && SortSupported)
                {
                    if (!String.IsNullOrEmpty(SearchQuery))
                    {
                        _supportedSortOrders = new List<SortOrder>
                        {
                            new SortOrder(SORT_ORDER_RELEVANCE, I18N.String(I18N.ShwSortOrderRelevance)),
                            new SortOrder(SORT_ORDER_DATE_ADDED, I18N.String(I18N.ShwSortOrderDate)),
                            new SortOrder(SORT_ORDER_POPULAR, I18N.String(I18N.ShwSortOrderPopularity)),
                        };
                    }
                    else
                    {
                        _supportedSortOrders = new List<SortOrder>
                        {
                            new SortOrder(SORT_ORDER_DATE_ADDED, I18N.String(I18N.ShwSortOrderDate)),
                            new SortOrder(SORT_ORDER_POPULAR, I18N.String(I18N.ShwSortOrderPopularity)),
                        };
                    }
                }
                return _supportedSortOrders;
            }
        }

        /// <summary>
        /// The model's flags are checked in the order app, device, maker wanted. If the model has
        /// not loaded yet, the result is null.
        /// </summary>
        public string ItemType
        {
            get
            {
                if (this.listModel == null)
                    return null;

                if (this.listModel.IsAppList)
                    return ITEM_TYPE_APP_DEF;
                if (this.listModel.IsDeviceList)
                    return ITEM_TYPE_DEVICE_DEF;
                if (this.listModel.IsMakerWantedList)
                    return ITEM_TYPE_MAKER_WANTED_REQ;

                DebugAlert.Fail("Unknown listModel itemType in ShowroomListViewModel");
                return null;
            }
        }

        public bool IsMakerWantedList => this.ItemType == ITEM_TYPE_MAKER_WANTED_REQ;

        private bool isSearchResultList;

        public bool IsSearchResultList
        {
            get { return isSearchResultList; }
            set { isSearchResultList = value; OnPropertyChanged(nameof(IsSearchResultList)); }
        }
        public bool ShowPreview { get; }
        public bool LoadIncrementally { get; }
        public bool AllLoaded { get; private set; }

        /// <summary>
        /// Unpacks a packed ARGB value, one byte per channel. For example, 0x80FF0000 gives alpha
        /// 128, red 255, green 0 and blue 0.
        /// </summary>
        public System.Drawing.Color BgColor
        {
            get
            {
                var c = (int)listModel.BgColor;
                var a = (c >> 24) & 0xFF;
                var r = (c >> 16) & 0xFF;
                var g = (c >> 8) & 0xFF;
                var b = c & 0xFF;
                return System.Drawing.Color.FromArgb(a, r, g, b);
            }
        }

        protected DataBroker.OnErrorHandler ErrorHandler { get; }
        public string SearchQuery { get; }
        public string ListName { get; }
        public string ForName { get; }
        public string ForVersion { get; }
        public bool AlwaysInvalidateCache { get; set; }


        /// <summary>
        /// Used when only the list name is known. The model is fetched in InitInternalAsync, and
        /// CurrentSortOrder keeps its inherited value until then.
        /// </summary>
        public ShowroomListViewModel(string listName, bool showPreview, bool shouldLoadIncrementally, string forName, string forVersion, string searchQuery,
            DataBroker.OnErrorHandler errorHandler)
        {
            ErrorHandler = errorHandler ?? DefaultErrorHandler;
            this.ListName = listName;
            this.ForName = forName;
            this.ForVersion = forVersion;
            this.ShowPreview = showPreview;
            this.LoadIncrementally = shouldLoadIncrementally;
            this.SearchQuery = searchQuery;
        }

        /// <summary>
        /// SearchQuery and ListName must be assigned before the last line here, because
        /// DefaultSortOrder reads them when the model has no sort.
        /// </summary>
        public ShowroomListViewModel(ShowroomList model, bool showPreview, bool shouldLoadIncrementally, string forName, string forVersion,
            string searchQuery, DataBroker.OnErrorHandler errorHandler, bool alwaysInvalidateCache = false)
        {
            this.listModel = model;
            this.ListName = model.Name;
            this.ForName = forName;
            this.ForVersion = forVersion;
            this.ErrorHandler = errorHandler ?? DefaultErrorHandler;
            this.ShowPreview = showPreview;
            this.LoadIncrementally = shouldLoadIncrementally;
            this.SearchQuery = searchQuery;
            this.AlwaysInvalidateCache = alwaysInvalidateCache;
            this.CurrentSortOrder = !String.IsNullOrEmpty(model.Sort) ? model.Sort : this.DefaultSortOrder;
        }

        /// <summary>
        /// If no model was supplied, the first page is fetched here and its sort order adopted. The
        /// model's items are then wrapped into the cache, stopping with false at the first item
        /// that fails to initialise. Finally a 3-by-3 preview of 9 items is built.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            if (this.listModel == null)
            {
                var result = await this.DataBroker.GetListAsync(DefaultErrorHandler, this.ListName, this.CurrentSortOrder, Constants.Showroom.ITEM_PREVIEW_BATCH_SIZE, this.SearchQuery,
                        ForName, ForVersion, null, null, cancellationToken, invalidate: this.AlwaysInvalidateCache).ConfigureAwait(false);
                if (!result.Succeeded)
                    return false;

                this.listModel = result.Data;
                this.CurrentSortOrder = !String.IsNullOrEmpty(this.listModel.Sort) ? this.listModel.Sort : this.DefaultSortOrder;
            }

            this.ItemCache.Clear();
            this.ItemList.Clear();

            foreach (var item in this.listModel.Items)
            {
                if (!await this.AddItemToCache(item, cancellationToken).ConfigureAwait(false))
                    return false;
            }

            await UpdatePreviewListAsync(3, 3, cancellationToken).ConfigureAwait(false);
            OnAllPropertiesChanged();
            return true;
        }

        /// <summary>
        /// Returns before taking the lock when the order is unchanged. Otherwise AllLoaded is reset
        /// so the refetch can continue paging from offset zero.
        /// </summary>
        public override async Task SetSortOrderAsync(string sortOrder, CancellationToken ctoken)
        {
            if (this.CurrentSortOrder == sortOrder)
                return;

            using (await this.SortOrderLock.LockAsync())
            {
                // Clearing the cache makes the next fetch start again at offset zero. ItemList is
                // rebuilt from the cache afterwards.
                this.CurrentSortOrder = sortOrder;
                this.ItemCache.Clear();
                this.ItemList.Clear();
                this.AllLoaded = false;
                await this.FetchMoreItemsAsync(ctoken).ConfigureAwait(false);
                await this.UpdatePreviewListAsync(this.previewRows, this.previewCols, ctoken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Works like SetSortOrderAsync but changes the category filter. It shares SortOrderLock,
        /// so it cannot interleave with a sort change.
        /// </summary>
        public async Task SetFilterAsync(string filterCategory, CancellationToken ctoken)
        {
            if (this.SelectedCategory == filterCategory)
                return;

            using (await this.SortOrderLock.LockAsync())
            {
                this.SelectedCategory = filterCategory;
                this.ItemCache.Clear();
                this.ItemList.Clear();
                this.AllLoaded = false;
                await this.FetchMoreItemsAsync(ctoken).ConfigureAwait(false);
                await this.UpdatePreviewListAsync(this.previewRows, this.previewCols, ctoken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies both changes with a single clear and refetch instead of two.
        /// </summary>
        public async Task SetFilterAndSortOrderAsync(string filterCategory, string sortOrder, CancellationToken ctoken)
        {
            if (this.SelectedCategory == filterCategory && this.CurrentSortOrder == sortOrder)
                return;

            using (await this.SortOrderLock.LockAsync())
            {
                this.SelectedCategory = filterCategory;
                this.CurrentSortOrder = sortOrder;
                this.ItemCache.Clear();
                this.ItemList.Clear();
                this.AllLoaded = false;
                await this.FetchMoreItemsAsync(ctoken).ConfigureAwait(false);
                await this.UpdatePreviewListAsync(this.previewRows, this.previewCols, ctoken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Requests one page of up to ITEM_PREVIEW_BATCH_SIZE items, starting at the current cache
        /// size, with the selected category if any. It returns how many items were added. If a page
        /// has 10 items and the 4th fails to initialise, it returns 3 and the rest are not added.
        /// AllLoaded is set only when nothing was added, which also covers a failed request.
        /// </summary>
        public async Task<int?> FetchMoreItemsAsync(CancellationToken ctoken)
        {
            using (await FetchMoreLock.LockAsync())
            {
                List<String> category = null;
                if (SelectedCategory != null && SelectedCategory != FILTER_CATEGORY_NONE)
                {
                    category = new List<string> { SelectedCategory };
                }

                var result = await this.DataBroker.GetListAsync(DefaultErrorHandler, this.ListName, this.CurrentSortOrder, Constants.Showroom.ITEM_PREVIEW_BATCH_SIZE, this.SearchQuery,
                                                                this.ForName, this.ForVersion, category, this.ItemCache.Count, ctoken,
                                                                invalidate: this.AlwaysInvalidateCache).ConfigureAwait(false);

                int? retVal = 0;
                if (result.Succeeded)
                {
                    foreach (var item in result.Data.Items)
                    {
                        if (await this.AddItemToCache(item, ctoken))
                            ++retVal;
                        else
                            return retVal;
                    }

                    OnPropertyChanged("ViewMoreVisible");
                }

                if (retVal == 0)
                {
                    AllLoaded = true;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Builds a list that shows all items, loads incrementally and uses the default error
        /// handler. Its model is fetched on initialisation.
        /// </summary>
        public static ShowroomListViewModel GetFullDataSource(string listName, string forName, string forVersion, string searchQuery)
        {
            return new ShowroomListViewModel(listName, false, true, forName, forVersion, searchQuery, null);
        }

        /// <summary>
        /// Without preview, ItemList simply becomes the cache. With preview, extra shown items are
        /// trimmed first. Pages are then fetched until the cache holds enough items, the list total
        /// is reached or a page adds nothing, and the gap is filled from the cache in order.
        /// Example: a 3-by-3 layout with 5 cached items and Total 20 fetches pages until at least 9
        /// are cached, then shows cache items 0 to 8.
        /// </summary>
        public async Task UpdatePreviewListAsync(int numPreviewRows, int numPreviewsPerRow, CancellationToken ctoken)
        {
            using (await GetItemsLock.LockAsync())
            {
                this.previewRows = numPreviewRows;
                this.previewCols = numPreviewsPerRow;
                if (!ShowPreview)
                {
                    ItemList = ItemCache;
                    return;
                }

                int numPreviews = GetPreviewCount(numPreviewRows, numPreviewsPerRow);

                while (ItemList.Count > numPreviews)
                    ItemList.RemoveAt(ItemList.Count - 1);

                while (ItemCache.Count < numPreviews && ItemCache.Count < listModel.Total)
                {
                    var added = await FetchMoreItemsAsync(ctoken);
                    if (added == 0)
                    {
                        break;
                    }
                }

                while (ItemList.Count < numPreviews && ItemCache.Count > ItemList.Count)
                {
                    ItemList.Add(ItemCache[ItemList.Count]);
                }
                OnPropertyChanged("");
            }
        }

        /// <summary>
        /// Only bookmarks lists drop items here. The removal is from ItemCache, which is also
        /// ItemList when preview is off.
        /// </summary>
        public void HandleItemBookmarkRemoved(ShowroomItemViewModel item)
        {
            if (ListName.StartsWith(BOOKMARKED_LIST_TITLE_PREFIX))
            {
                ItemCache.Remove(item);
            }
        }

        protected int GetPreviewCount(int numRows, int numCols)
        {
            return numRows * numCols;
        }

        /// <summary>
        /// Wraps the model by its runtime type, treating anything that is not an app or device as a
        /// maker-wanted request. An item that fails to initialise is not cached and the method
        /// returns false. Only app and device items get ContainingList, so only they can report a
        /// bookmark removal back to this list.
        /// </summary>
        private async Task<bool> AddItemToCache(ShowroomItem item, CancellationToken cancellationToken)
        {
            if (item is ShowroomApp)
            {
                var appItem = new ShowroomAppViewModel(item as ShowroomApp);

                if (!await appItem.InitAsync(cancellationToken).ConfigureAwait(false))
                    return false;

                ItemCache.Add(appItem);
                appItem.ContainingList = this;
            }
            else if (item is ShowroomDevice)
            {
                var deviceItem = new ShowroomDeviceViewModel(item as ShowroomDevice);

                if (!await deviceItem.InitAsync(cancellationToken).ConfigureAwait(false))
                    return false;

                ItemCache.Add(deviceItem);
                deviceItem.ContainingList = this;
            }
            else // is a maker wanted
            {
                var makerWantedItem = new ShowroomMakerWantedViewModel(item as ShowroomMakerWanted);
                if (!await makerWantedItem.InitAsync(cancellationToken).ConfigureAwait(false))
                    return false;
                ItemCache.Add(makerWantedItem);
            }

            return true;
        }
    }
}
