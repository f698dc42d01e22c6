/*
 * Lists the answers written by the signed-in user, sorted by popularity from the start. New posts
 * are filed under the current question category.
 */
using Talratix.Cloud;
using Talratix.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    internal class MyAnswersViewModel : PostListViewModel
    {
        public MyAnswersViewModel() : base(0)
        {
            // This is set after base(0) has run, so it overrides any order the base constructor
            // sets.
            CurrentSortOrder = SORT_ORDER_POPULAR;
        }

        public override string PostListType => TYPE_MY_ANSWERS;

        protected override bool ShouldShowDefInfo => false;

        protected override Post InternalCreatePost(List<Attachment> attachments, string message,
            string title = null, string category = null)
        {
            // Category must not be null
            return new Post
            {
                Message = message,
                Category = QuestionCategory.Name,
                Type = "reply",
                Title = title,
                Attachments = attachments
            };
        }

        protected override async Task<PostList> InternalFetchPostsAsync(int? from,
            CancellationToken token, bool invalidate = false)
        {
            // The user is read from AppContext.CurrentUserUsername at fetch time rather than
            // stored. The boolean argument is always true, and a failed result yields null.
            var res = await DataBroker.GetPostsForUserAsync(DefaultErrorHandler,
                AppContext.CurrentUserUsername, PostViewModel.ANSWER, true, CurrentSortOrder,
                POST_PREVIEW_BATCH_SIZE, from, token, invalidate);

            return res.Succeeded ? res.Data : null;
        }
    }
}
