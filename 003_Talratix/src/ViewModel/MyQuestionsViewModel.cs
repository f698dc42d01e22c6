/*
 * Lists the questions asked by the signed-in user, newest first, and marks each fetched post so
 * its category is shown in the preview. New posts are questions filed under the current question
 * category.
 */
using Talratix.Cloud;
using Talratix.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    internal class MyQuestionsViewModel : PostListViewModel
    {
        public MyQuestionsViewModel() : base(0)
        {
            CurrentSortOrder = SORT_ORDER_RECENT;
        }

        public override string PostListType => TYPE_MY_QUESTION;

        protected override bool ShouldShowDefInfo => false;

        protected override Post InternalCreatePost(List<Attachment> attachments, string message,
            string title = null, string category = null)
        {
            // Category must not be null
            return new Post
            {
                Message = message,
                Category = QuestionCategory.Name,
                Type = PostViewModel.QUESTION,
                Title = title,
                Attachments = attachments
            };
        }

        protected override async Task<PostList> InternalFetchPostsAsync(int? from, 
            CancellationToken token, bool invalidate = false)
        {
            // This is the same query as the answers list, but it asks for the question type.
            var res = await DataBroker.GetPostsForUserAsync(DefaultErrorHandler,
                AppContext.CurrentUserUsername, PostViewModel.QUESTION, true, CurrentSortOrder,
                POST_PREVIEW_BATCH_SIZE, from, token, invalidate);

            // Every post in a successful page gets ShouldShowCategory set before the list is
            // returned. As a result, each preview shows which category its question belongs to.
            if (res?.Succeeded == true)
            {
                foreach (var p in res.Data.Posts)
                    p.ShouldShowCategory = true;
            }

            return res.Succeeded ? res.Data : null;
        }
    }
}
