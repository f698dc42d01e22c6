/*
 * Backs the question browser: each fetch either lists a category's questions or runs a text
 * search. New questions are created under the category the caller passes in. The choice is made on
 * each fetch from QuestionCategory and QuestionSearchQuery, so changing either takes effect on the
 * next fetch.
 */
using Talratix.Cloud;
using Talratix.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    internal class QuestionsViewModel : PostListViewModel
    {
        public bool ShouldShowPostCategory = false;

        public QuestionsViewModel() : base(0)
        {
            CurrentSortOrder = SORT_ORDER_RECENT;
        }

        public override string PostListType => TYPE_QUESTIONS;

        protected override bool ShouldShowDefInfo => false;

        /// <summary>
        /// Unlike the my-questions list, this list takes the category from the argument rather than
        /// from QuestionCategory.
        /// </summary>
        protected override Post InternalCreatePost(List<Attachment> attachments, string message,
            string title, string category)
        {
            return new Post
            {
                Message = message,
                Category = category,
                Type = PostViewModel.QUESTION,
                Title = title,
                Attachments = attachments
            };
        }

        protected override async Task<PostList> InternalFetchPostsAsync(
            int? from, CancellationToken token, bool invalidate = false)
        {
            DataResult<PostList> res;
            // Category browsing is used only when a category name is set and the search query is
            // null or empty. For example, a category set with the query abc goes to search limited
            // to that category. With no category, the search runs with a null category.
            if (QuestionCategory?.Name != null && string.IsNullOrEmpty(QuestionSearchQuery))
            {
                res = await DataBroker.GetCategoryPostsAsync(
                    DefaultErrorHandler,
                    QuestionCategory?.Name,
                    CurrentSortOrder,
                    POST_PREVIEW_BATCH_SIZE, 
                    from, 
                    token, 
                    invalidate);
            }
            else
            {
                res = await DataBroker.SearchPostsAsync(
                    DefaultErrorHandler, 
                    QuestionSearchQuery,
                    QuestionCategory?.Name, 
                    CurrentSortOrder, 
                    POST_PREVIEW_BATCH_SIZE,
                    @from, 
                    token,
                    invalidate);
            }

            return res.Succeeded ? res.Data : null;
        }
    }
}
