/*
 * Lists the reviews posted about one device definition, whose name the constructor receives, and
 * lets the user narrow them with a filter that either includes vetting reviews or hides them.
 * Setting CurrentFilter rewrites CurrentTypes. Each fetch passes CurrentTypes, the current sort
 * order and the page start to the data broker. New posts created from this list are ordinary
 * reviews aimed at the soft-device target with the same name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class DeviceReviewsViewModel : PostListViewModel
    {
        /// <summary>
        /// These are the filter ids matched in the CurrentFilter setter. An id other than these two
        /// leaves CurrentTypes unchanged.
        /// </summary>
        public const string DEVICE_REVIEWS_NO_FILTER = "none";
        public const string DEVICE_REVIEWS_HIDE_VETTING_FILTER = "hide_vetting";

        public string AllTitle => I18N.Format(I18N.PostListAllReviewsTitle, DefName);

        public override string PostListType => TYPE_DEVICE_REVIEWS;

        protected override bool ShouldShowDefInfo => false;

        public override Filter DefaultFilter => new Filter(DEVICE_REVIEWS_NO_FILTER,
            I18N.String(I18N.RevPageFilterNone));

        public override List<Filter> SupportedFilters { get; } = new List<Filter>
        {
            new Filter(DEVICE_REVIEWS_NO_FILTER, I18N.String(I18N.RevPageFilterNone)),
            new Filter(DEVICE_REVIEWS_HIDE_VETTING_FILTER, 
            I18N.String(I18N.RevPageFilterVetting)),
        };

        Filter currentFilter;
        public override Filter CurrentFilter
        {
            // The first read caches the default filter without going through the setter, so
            // CurrentTypes is not touched here. The constructor sets CurrentTypes to the same two
            // types so the filter and the types start in step.
            get => currentFilter ?? (currentFilter = DefaultFilter);
            set
            {
                currentFilter = value;
                // For example, picking the hide_vetting filter narrows the next fetch to review
                // posts only. The setter only records the types and does not refetch the list.
                switch (currentFilter.Id)
                {
                    case DEVICE_REVIEWS_NO_FILTER:
                        CurrentTypes = new List<string>
                        {
                            PostViewModel.REVIEW,
                            PostViewModel.VETTING_REVIEW,
                        };
                        break;
                    case DEVICE_REVIEWS_HIDE_VETTING_FILTER:
                        CurrentTypes = new List<string> { PostViewModel.REVIEW };
                        break;
                }
            }
        }

        List<string> CurrentTypes;

        public DeviceReviewsViewModel(string deviceDefName, int previewCount = 0) : 
                base(previewCount)
        {
            DefName = deviceDefName;
            CurrentTypes = new List<string>
            {
                PostViewModel.REVIEW,
                PostViewModel.VETTING_REVIEW,
            };
        }

        protected override Post InternalCreatePost(List<Attachment> attachments, string message,
            string title = null, string category = null)
        {
            return new Post
            {
                Message = message,
                Type = PostViewModel.REVIEW,
                Title = title,
                Attachments = attachments,
                TargetType = PostViewModel.TARGET_TYPE_SOFT_DEVICE,
                TargetName = DefName,
            };
        }
        
        protected override async Task<PostList> InternalFetchPostsAsync(int? from, 
            CancellationToken token, bool invalidate = false)
        {
            // Errors go to DefaultErrorHandler, and a failed result yields null instead of a post
            // list. The invalidate flag is passed to the broker unchanged.
            DataResult<PostList> res = await DataBroker.GetDevicePostsAsync(DefaultErrorHandler,
                DefName, CurrentTypes, CurrentSortOrder, POST_PREVIEW_BATCH_SIZE,
                from, token, invalidate);

            return res.Succeeded ? res.Data : null;
        }
    }
}
