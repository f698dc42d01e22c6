/*
 * Drives the question search screen that sits over a fixed category list. The constructor builds
 * the category collection once. QuestionList is a QuestionsViewModel that shows post categories.
 * ShouldShowSearchResults switches the view between categories and results. When the query is
 * non-empty, suggestions come from the base history. SearchAsync moves a picked suggestion into
 * the query, fetches posts, records the query only on success and flags each post to show its
 * category.
 */
using Talratix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    internal class QuestionCategoryListViewModel : BaseQuestionSearchViewModel
    {
        public const string CATEGORY_DALVADEX = "dalvadex";
        public const string CATEGORY_DEVICESCRIPT = "deviceScript";
        public const string CATEGORY_DEVICEDEF = "deviceDef";

        public ObservableCollection<QuestionCategoryViewModel> QuestionCategories { get; }

        public override PostListViewModel QuestionList { get; } = new QuestionsViewModel()
        {
            ShouldShowPostCategory = true
        };

        public QuestionCategoryListViewModel()
        {
            this.QuestionCategories = new ObservableCollection<QuestionCategoryViewModel>(QuestionCategoryViewModel.GetAllCategories());
        }

        private bool shouldShowSearchResults;
        public bool ShouldShowSearchResults
        {
            get => this.shouldShowSearchResults;
            set
            {
                this.shouldShowSearchResults = value;
                OnPropertyChanged("ShouldShowSearchResults");
            }
        }

        public override List<string> GetSuggestions()
        {
            // Do not return suggestions for empty search.  Think this is better behavior
            if (this.SearchQuery == string.Empty)
            {
                // Hiding results here means clearing the box returns the view to the categories.
                // Only the exact empty string takes this branch, whereas SearchAsync also treats
                // null as empty.
                this.ShouldShowSearchResults = false;
                return new List<string>();
            }
            else
            {
                return base.GetSuggestions();
            }
        }

        public override async Task<bool> SearchAsync(string selectedSuggestion, CancellationToken ctoken)
        {
            // A null selection means the typed query is searched as it stands.
            if (selectedSuggestion != null)
            {
                this.SearchQuery = selectedSuggestion;
            }

            // Clear search and collapse all categories if an empty string is being searched
            if (string.IsNullOrEmpty(this.SearchQuery))
            {
                this.ShouldShowSearchResults = false;
                return true;
            }

            // The fetch reads QuestionSearchQuery, which the SearchQuery setter wrote.
            var questionsResult = await this.QuestionList.FetchPostsAsync(ctoken);
            if (questionsResult == true)
            {
                // The result of saving the history is not checked. The method returns the fetch
                // result alone.
                await this.SaveRecentSearch(this.SearchQuery);

                this.ShouldShowSearchResults = true;

                // If the search was successful, always display the category
                foreach(PostViewModel post in this.QuestionList.Posts)
                {
                    post.ShouldShowCategory = true;
                }
            }

            return questionsResult;            
        }
    }
}
