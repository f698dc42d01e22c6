/*
 * Shows the questions of one category and lets the user search them; the list itself lives in a
 * QuestionsViewModel that this class owns and sets up with the category.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Message;
using Talratix.Model;

namespace Talratix.ViewModel
{
    class QuestionListViewModel : BaseQuestionSearchViewModel
    {
        public string CategoryTitle => QuestionList.QuestionCategory.Title;

        public string CategoryName => QuestionList.QuestionCategory.Name;

        public override PostListViewModel QuestionList { get; } = new QuestionsViewModel();

        public QuestionListViewModel(QuestionCategoryViewModel category) : base()
        {
            QuestionList.QuestionCategory = category;
        }

        public QuestionListViewModel(QuestionCategoryViewModel category, string searchQuery) : this(category)
        {
            SearchQuery = searchQuery;
        }

        /// <summary>
        /// If the post list fetch fails, base initialisation is skipped. The empty property name
        /// signals that all properties changed.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(System.Threading.CancellationToken cancellationToken)
        {
            if (!(await QuestionList.FetchPostsAsync(cancellationToken, true))) return false;
            await base.InitInternalAsync(cancellationToken);
            this.OnPropertyChanged("");
            return true;
        }

        /// <summary>
        /// A selected suggestion replaces the typed query. Only after a successful fetch is the
        /// query saved as a recent search and the list marked as showing search results. A blank or
        /// whitespace-only query returns the list to its unfiltered mode.
        /// </summary>
        public override async Task<bool> SearchAsync(string selectedSuggestion, CancellationToken ctoken)
        {
            if (selectedSuggestion != null)
            {
                SearchQuery = selectedSuggestion;
            }
            if (await QuestionList.FetchPostsAsync(ctoken, false))
            {
                await SaveRecentSearch(SearchQuery);
                QuestionList.showingSearchResults = !String.IsNullOrWhiteSpace(SearchQuery);
                QuestionList.OnAllPropertiesChanged();
                OnAllPropertiesChanged();

                return true;
            }
            return false;
        }
    }
}
