/*
 * Lists the vetting reviews for one device definition and creates new posts as vetting reviews
 * aimed at the soft-device target of that name. Unlike the device reviews list it has no filter.
 * Every fetch asks the data broker for the vetting review type only, with the current sort order
 * and page start, and a failed request yields null.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class EarlyAccessReviewsViewModel : PostListViewModel
    {
        public string AllTitle => I18N.Format(I18N.PostListAllEarlyAccessReviewsTitle, DefName);

        public override string PostListType => TYPE_EARLY_ACCESS_REVIEWS;

        protected override bool ShouldShowDefInfo => false;

        public EarlyAccessReviewsViewModel(string deviceDefName, int previewCount = 0) : 
            base(previewCount)
        {
            // DefName is the key for both fetching and creating posts, so it is set here before
            // either can run.
            DefName = deviceDefName;
        }

        protected override Post InternalCreatePost(List<Attachment> attachments, string message,
            string title = null, string category = null)
        {
            return new Post
            {
                Message = message,
                Type = PostViewModel.VETTING_REVIEW,
                Title = title,
                Attachments = attachments,
                TargetType = PostViewModel.TARGET_TYPE_SOFT_DEVICE,
                TargetName = DefName,
            };
        }

        protected override async Task<PostList> InternalFetchPostsAsync(int? from, 
            CancellationToken token, bool invalidate = false)
        {
            DataResult<PostList> res = await DataBroker.GetDevicePostsAsync(DefaultErrorHandler,
                DefName, new List<string> { PostViewModel.VETTING_REVIEW }, CurrentSortOrder,
                POST_PREVIEW_BATCH_SIZE, from, token, invalidate);

            return res.Succeeded ? res.Data : null;
        }
    }
}
