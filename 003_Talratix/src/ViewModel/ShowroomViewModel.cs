/*
 * Drives the showroom screen in one of two modes fixed at construction: a browse feed, or search
 * results for a query. Initialization loads the stored recent searches, then either fetches the
 * feed into ShowroomItemsLists or runs SearchAsync. SearchAsync records the query in
 * RecentSearches, requests matching lists, initializes them in parallel and publishes them in
 * SearchResultLists. While observing, a login message reruns the same mode's fetch under a lock.
 * Loading is set before each service call and cleared again before each return that follows.
 */
using Talratix.Message;
using Talratix.Model;
using Talratix.Cloud;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Talratix.ViewModel
{
    class ShowroomViewModel : SortableViewModel
    {   
        public static readonly int SEARCH_HISTORY_DISPLAY_ITEM_COUNT = 3;
        /// <summary>
        /// Holds the lists of the browse feed; SearchAsync also clears this collection.
        /// </summary>
        public ObservableCollection<ShowroomListViewModel> ShowroomItemsLists { get; } = new ObservableCollection<ShowroomListViewModel>();
        /// <summary>
        /// Holds lists the user has selected, each kept once in the order it was first selected
        /// (see UpdateLoadedItems).
        /// </summary>
        public ObservableCollection<ShowroomListViewModel> LoadedShowroomItemsLists { get; } = new ObservableCollection<ShowroomListViewModel>();
        /// <summary>
        /// Filled only by SearchAsync, and only when every returned list initialized successfully.
        /// </summary>
        public ObservableCollection<ShowroomListViewModel> SearchResultLists { get; } = new ObservableCollection<ShowroomListViewModel>();  
        public override IList<SortOrder> SupportedSortOrders { get; } = new List<SortOrder>()
        {
            new SortOrder("relevance", I18N.String(I18N.ShwSortOrderRelevance)),
            new SortOrder("popular", I18N.String(I18N.ShwSortOrderPopularity)),
            new SortOrder("dateAdded", I18N.String(I18N.ShwSortOrderDate))
        };
        public ObservableCollection<string> RecentSearches { get; } = new ObservableCollection<string>();

        private ShowroomListViewModel selectedListItem;
        private string searchQuery;
        private string lastQuery;

        /// <summary>
        /// Starts true, so Loading reads true before initialization has fetched anything.
        /// </summary>
        private bool loading = true;

        public bool Loading
        {
            get
            {
                return loading;
            }

            set
            {
                loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        /// <summary>
        /// Also true before any search has run, since the collection starts empty; SearchAsync
        /// raises its change notification explicitly.
        /// </summary>
        public bool SearchHasNoResults => SearchResultLists?.Count == 0;

        public ShowroomListViewModel SelectedListItem
        {
            get
            {
                return selectedListItem;
            }

            set
            {
                // Null assignments are ignored, so clearing the selection keeps the previous item
                // and raises no change.
                if (value == null)
                {
                    return;
                }

                selectedListItem = value;
                UpdateLoadedItems();
                OnPropertyChanged(nameof(SelectedListItem));
            }
        }

        protected override string DefaultSortOrder => "relevance";

        /// <summary>
        /// Reruns the search with the new order; with an empty SearchQuery, the feed-mode default,
        /// SearchAsync returns false without a request.
        /// </summary>
        public override async Task SetSortOrderAsync(string sortOrder, CancellationToken ctoken)
        {
            CurrentSortOrder = sortOrder;
            await SearchAsync(ctoken);
        }

        public string SearchQuery
        {
            get
            {
                return searchQuery;
            }

            set
            {
                searchQuery = value;
                OnPropertyChanged(nameof(SearchQuery));
                // RecentSearches is announced as changed too, so bindings on it re-read the list
                // whenever the query text changes.
                OnPropertyChanged(nameof(RecentSearches));
            }
        }

        public string LastQuery
        {
            get
            {
                return lastQuery;
            }

            set
            {
                lastQuery = value;
                OnPropertyChanged(nameof(LastQuery));
            }
        }

        public bool isSearchResults;
        private UserMisc UserMisc;
        /// <summary>
        /// Serializes reloads triggered by login messages, so overlapping messages do not run their
        /// fetches interleaved.
        /// </summary>
        private AsyncLock SearchLock = new AsyncLock();

        public ShowroomViewModel(bool isSearchResults = false, string searchQuery = "")
        {
            // Set through the property so change notifications fire; a null or empty query makes
            // SearchAsync do nothing.
            SearchQuery = searchQuery;
            this.isSearchResults = isSearchResults;
        }

        private async Task LoadRecentSearchesAsync()
        {
            // Cleared first so a repeated load replaces the list rather than appending; a null
            // result leaves it empty.
            RecentSearches.Clear();
            var res = await AppContext.LocalStorage.LoadRecentSearchesAsync();
            if (res != null)
            {
                foreach (var query in res)
                {
                    RecentSearches.Add(query);
                }
            }
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            await LoadRecentSearchesAsync();
            if (isSearchResults)
            {
                return await SearchAsync(cancellationToken);
            }
            else
            {
                return await FetchFeedAsync(true, cancellationToken);
            }
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Paired with the Unsubscribe in StopObservingInternalAsync, which passes the same
            // method.
            LoginSuccessfulMessage.Subscribe(HandleLoginMessage);
            return base.StartObservingInternalAsync(cancellationToken);
        }

        /// <summary>
        /// Being async void, it returns to the message sender at its first await and discards the
        /// reload result; it uses EventToken for cancellation.
        /// </summary>
        async private void HandleLoginMessage(LoginSuccessfulMessage obj)
        {
            using (await SearchLock.LockAsync())
            {
                if (isSearchResults)
                {
                    await SearchAsync(EventToken);
                }
                else
                {
                    await FetchFeedAsync(true, EventToken);
                }
            }
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            LoginSuccessfulMessage.Unsubscribe(HandleLoginMessage);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        public async Task<bool> FetchFeedAsync(bool invalidate, CancellationToken cancellationToken)
        {
            // When the user misc fetch fails, this returns false with Loading reset to false.
            Loading = true;

            if (AppContext.UserLoggedIn)
            {
                // With a user logged in, user misc data must load first; on failure the method
                // returns before touching the current feed lists.
                var umRes = await DataBroker.GetUserMiscAsync(DefaultErrorHandler, cancellationToken, true);

                if (!umRes.Succeeded)
                {
                    Loading = false;
                    return false;
                }

                UserMisc = umRes.Data;
            }

            // Cleared before the feed request, so a failed request leaves the feed empty rather
            // than stale.
            ShowroomItemsLists.Clear();
            DataResult<ShowroomFeed> res = await DataBroker.GetFeedAsync(DefaultErrorHandler, Constants.Showroom.ITEM_PREVIEW_BATCH_SIZE, sort: null, tag: null, ctoken: cancellationToken, invalidate: invalidate);

            if (!res.Succeeded)
            {
                Loading = false;
                return false;
            }

            foreach (var list in res.Data.Lists)
            {
                // Feed lists get no search query and, unlike search results, are not initialized
                // here.
                ShowroomItemsLists.Add(new ShowroomListViewModel(list, false, true, null, null, null, DefaultErrorHandler));
            }

            Loading = false;

            return true;
        }

        public async Task<bool> SearchAsync(CancellationToken cancellationToken)
        {
            // A null or empty query makes no history entry, sends no request and leaves Loading
            // unchanged. A whitespace-only query passes this check and is saved to history as an
            // empty string after trimming.
            if (String.IsNullOrEmpty(SearchQuery))
            {
                return false;
            }

            // A search has been made. Save the search to the list of recently searched.
            await SaveQueryToRecentAsync();

            Loading = true;
            DataResult<ShowroomFeed> queryRes = await DataBroker.SearchAsync(DefaultErrorHandler, SearchQuery, CurrentSortOrder, Constants.Showroom.ITEM_PREVIEW_BATCH_SIZE, null, cancellationToken, true);
            
            if (!queryRes.Succeeded)
            {
                Loading = false;
                return false;
            }

            // Earlier results are cleared only after a successful request, so a failed search
            // leaves them in place.
            SearchResultLists.Clear();
            var serviceRes = queryRes.Data;
            // Records which query the results being built belong to.
            LastQuery = SearchQuery;            
            ShowroomItemsLists.Clear();

            // Every returned list is initialized concurrently, and Task.WhenAll returns their
            // results in the same order as the tasks.
            var taskList = new List<Task<bool>>();
            var listVmList = new List<ShowroomListViewModel>();

            foreach (var list in serviceRes.Lists)
            {
                var vm = new ShowroomListViewModel(model: list, showPreview: false, shouldLoadIncrementally: true, forName: null, forVersion: null, searchQuery: SearchQuery, errorHandler: DefaultErrorHandler);
                taskList.Add(vm.InitAsync(cancellationToken));
                listVmList.Add(vm);
            }

            var resultArray = await Task.WhenAll(taskList);

            // All or nothing: if any list fails to initialize, none are shown and
            // SearchHasNoResults becomes true, yet the method still returns true.
            if (resultArray.All(x => x))
            {
                listVmList.ForEach(x => SearchResultLists.Add(x));
            }

            Loading = false;
            OnPropertyChanged(nameof(SearchHasNoResults));

            AppContext.PlatformApp.HandleNum(NewUserMessage.Key.SoftDevices2, this);

            return true;
        }

        /// <summary>
        /// Saves the current query to the recently searched list.
        /// </summary>
        public async Task<bool> SaveQueryToRecentAsync()
        {
            // Moves the trimmed query to the front: with history ["cats", "dogs"] and query " dogs
            // ", the result is ["dogs", "cats"]. IndexOf matches exactly, so entries that differ
            // only in case stay separate, and no size limit is applied here.
            int index = RecentSearches.IndexOf(SearchQuery.Trim());

            if (index != -1)
            {
                RecentSearches.RemoveAt(index);
            }

            RecentSearches.Insert(0, SearchQuery.Trim());

            // Persists the whole list on every save and returns the storage call's result.
            return await AppContext.LocalStorage.SaveRecentSearchesAsync(RecentSearches.ToList());
        }

        private void UpdateLoadedItems()
        {
            // Adds the selection only once, so reselecting a list does not duplicate it.
            if (SelectedListItem != null && !LoadedShowroomItemsLists.Contains(SelectedListItem))
            {
                LoadedShowroomItemsLists.Add(SelectedListItem);
            }
        }
    }
}
