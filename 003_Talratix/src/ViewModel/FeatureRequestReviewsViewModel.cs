/*
 * Lists feature requests for one device definition through the broker's maker-wanted query. New
 * posts are created with the feature request type, aimed at the soft-device target of that name.
 * Fetches pass the current sort order, batch size and page start, and a failed result gives null.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class FeatureRequestReviewsViewModel : PostListViewModel
    {
        public string AllTitle => I18N.Format(I18N.PostListAllFeatureRequestsTitle, DefName);

        public override string PostListType => TYPE_FEATURE_REQUEST_REVIEWS;

        protected override bool ShouldShowDefInfo => false;

        public FeatureRequestReviewsViewModel(string deviceDefName, int previewCount = 0) : 
            base(previewCount)
        {
            DefName = deviceDefName;
        }

        protected override Post InternalCreatePost(List<Attachment> attachments, string message,
            string title = null, string category = null)
        {
            return new Post
            {
                Message = message,
                Type = PostViewModel.FEATURE_REQUEST,
                Title = title,
                Attachments = attachments,
                TargetType = PostViewModel.TARGET_TYPE_SOFT_DEVICE,
                TargetName = DefName,
            };
        }

        protected override async Task<PostList> InternalFetchPostsAsync(int? from, 
            CancellationToken token, bool invalidate = false)
        {
            // This query takes its arguments in a different order from the device posts query,
            // with the error handler after the page start. The invalidate flag is not passed on.
            DataResult<PostList> res = await DataBroker.GetMakerWantedPostsAsync(DefName,
                CurrentSortOrder, POST_PREVIEW_BATCH_SIZE,
                from, DefaultErrorHandler, token);

            return res.Succeeded ? res.Data : null;
        }
    }
}
