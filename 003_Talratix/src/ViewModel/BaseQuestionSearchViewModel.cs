/*
 * Keeps a most-recent-first history of question searches and offers matching entries as
 * suggestions. The history is loaded from local storage during initialization and written back
 * whole after each recorded search. The search text itself is stored on the abstract QuestionList,
 * so each subclass supplies both the result list and the search logic.
 */
using Talratix.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    internal abstract class BaseQuestionSearchViewModel : ConnectedViewModel
    {
        public static readonly int SEARCH_HISTORY_DISPLAY_ITEM_COUNT = 3; // Max 3 recent searches displayed

        public abstract PostListViewModel QuestionList { get; }

        public abstract Task<bool> SearchAsync(string selectedSuggestion, CancellationToken ctoken);

        public string SearchQuery
        {
            get => this.QuestionList.QuestionSearchQuery;
            set
            {
                this.QuestionList.QuestionSearchQuery = value;
                OnPropertyChanged("SearchQuery");
            }
        }

        public List<string> RecentSearches { get; } = new List<string>();

        protected BaseQuestionSearchViewModel()
        {
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // A null result leaves the history empty. Entries are appended in stored order, which
            // is already most-recent-first because saving inserts at the front.
            List<string> recentSearches = (await AppContext.LocalStorage.LoadRecentQASearchesAsync());
            if (recentSearches != null)
            {
                foreach (var recentSearch in recentSearches)
                {
                    this.RecentSearches.Add(recentSearch);
                }
            }

            return await base.InitInternalAsync(cancellationToken);
        }

        public virtual List<string> GetSuggestions()
        {
            // The match is a case-sensitive substring test. An empty query matches every entry, so
            // the first three history items come back.
            return this.RecentSearches.Where(recentQuery => recentQuery.Contains(this.SearchQuery))
                .Take(SEARCH_HISTORY_DISPLAY_ITEM_COUNT)
                .ToList();
        }

        protected async Task<bool> SaveRecentSearch(string value)
        {
            // Any existing copy of the trimmed value is moved to the front rather than duplicated.
            // For example, history ["b","a"] with " a " saved becomes ["a","b"].
            int indexOf = this.RecentSearches.IndexOf(value.Trim());
            if (indexOf != -1)
            {
                // The search is a repeat from before, remove it from the list to be added to the front
                this.RecentSearches.RemoveAt(indexOf);
            }

            this.RecentSearches.Insert(0, value.Trim());

            return await AppContext.LocalStorage.SaveRecentQASearchesAsync(this.RecentSearches);
        }
    }
}
