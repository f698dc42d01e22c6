/*
 * Keeps a pageable list of posts from the cloud and the smaller slice of it that the page shows,
 * for the post-list types that subclasses define. Subclasses supply the fetch and create requests.
 * FetchPostsAsync clears the list and calls FetchMoreItemsAsync, which adds each new batch to
 * Posts, and every change to Posts rebuilds Comments through UpdateComments. CreatePostAsync
 * inserts a new post at the top and adjusts TotalCount. A login message while observing starts a
 * refetch that bypasses cached data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using Serilog;
using GalaSoft.MvvmLight.Messaging;

namespace Talratix.ViewModel
{
    abstract class PostListViewModel : ConnectedViewModel, IFilterableViewModel
    {
        /// <summary>
        /// Every post loaded so far, in fetch order; FetchMoreItemsAsync uses its Count as the
        /// offset of the next request.
        /// </summary>
        public ObservableCollection<PostViewModel> Posts { get; } = new ObservableCollection<PostViewModel>();

        public static readonly string SORT_ORDER_RECENT = "dateAdded";
        public static readonly string SORT_ORDER_POPULAR = "popular";
        public static readonly string SORT_ORDER_RELEVANCE = "relevance";
        public static readonly string SORT_ORDER_HELPFUL = "helpful";
        public static readonly string SORT_ORDER_CHRONOLOGICAL = "chronological";

        public static readonly int POST_PREVIEW_BATCH_SIZE = 20;

        public abstract string PostListType { get; }
        protected abstract bool ShouldShowDefInfo { get; }

        protected abstract Post InternalCreatePost(List<Attachment> attachments, string message, string title = null, string category = null);

        protected abstract Task<PostList> InternalFetchPostsAsync(int? from, CancellationToken token, bool invalidate = false);

        public string DefName { get; set; }

        private long totalCount;
        /// <summary>
        /// Server-reported number of posts, changed locally by CreatePostAsync and RemovePost; the
        /// setter also notifies the properties derived from it.
        /// </summary>
        public long TotalCount
        {
            get
            {
                return this.totalCount;
            }
            set
            {
                this.totalCount = value;
                this.OnPropertyChanged("TotalCount");
                this.OnPropertyChanged("IsEmpty");
                this.OnPropertyChanged("VisibleReviewsOfTotalReviewsText");
                this.OnPropertyChanged("HasMoreReviews");
            }
        }
        public int PreviewCount { get; }

        public static readonly string TYPE_DEVICE_REVIEWS = "device";
        public static readonly string TYPE_FEATURE_REQUEST_REVIEWS = "featureRequest";
        public static readonly string TYPE_EARLY_ACCESS_REVIEWS = "earlyAccessReview";
        public static readonly string TYPE_APP_REVIEWS = "app";
        public static readonly string TYPE_USER_REVIEWS = "user";

        public static readonly string TYPE_QUESTIONS = "question";
        public static readonly string TYPE_MY_QUESTION = "question";
        public static readonly string TYPE_MY_ANSWERS = "myAnswers";
        public static readonly string TYPE_REPLIES = "replies";


        private static readonly string EMPTY_SEARCH_QUERY = string.Empty;
        private string questionSearchQuery = EMPTY_SEARCH_QUERY;
        public string QuestionSearchQuery
        {
            get { return this.questionSearchQuery; }
            set
            {
                this.questionSearchQuery = value;
                this.OnPropertyChanged(nameof(QuestionSearchQuery));
            }
        }

        /// <summary>
        /// Reads the public showingSearchResults field, which raises no change notification of its
        /// own.
        /// </summary>
        public string QuestionListTitle => this.showingSearchResults ? I18N.String(I18N.QnaSearchResultsTitle) : I18N.String(I18N.QnaQuestionsTitle);

        public bool showingSearchResults = false;

        #region answer page filtering

        /// <summary>
        /// Filtering counts as supported only with at least two filters, since a single filter
        /// leaves nothing to choose.
        /// </summary>
        public bool FilteringSupported => this.SupportedFilters != null && this.SupportedFilters.Count > 1;

        public virtual List<Filter> SupportedFilters => null;
        public virtual Filter DefaultFilter => null;
        public virtual Filter CurrentFilter { get; set; }
        /// <summary>
        /// The constructor replaces this initial relevance order with the recent order.
        /// </summary>
        private string currentSortOrder = SORT_ORDER_RELEVANCE;

        #endregion

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await this.FetchPostsAsync(cancellationToken);
        }

        private readonly AsyncLock FetchItemsLockAsync = new AsyncLock();
        /// <summary>
        /// A previewPostsCount of zero or less makes Comments the same collection as Posts, so all
        /// posts show.
        /// </summary>
        protected PostListViewModel(int previewPostsCount = 0)
        {
            this.PreviewCount = previewPostsCount;
            this.CurrentSortOrder = SORT_ORDER_RECENT;

            // Whenever posts changes update the visible comments
            this.Posts.CollectionChanged += this.Posts_CollectionChanged;
        }

        /// <summary>
        /// Runs on every add, insert, remove or clear, so adding a batch one post at a time
        /// rebuilds Comments once per post.
        /// </summary>
        private void Posts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateComments();
        }

        public string CurrentSortOrder
        {
            get
            {
                return this.currentSortOrder;
            }
            set
            {
                this.currentSortOrder = value;
                this.OnPropertyChanged("CurrentSortOrder");
            }
        }

        QuestionCategoryViewModel questionCategory;

        public QuestionCategoryViewModel QuestionCategory
        {
            get
            {
                return this.questionCategory;
            }
            set
            {
                this.questionCategory = value;
                this.OnPropertyChanged("QuestionCategory");
            }
        }
        
        /// <summary>
        /// Posts that are visible in the categoies page. We dont always have/want to show all the posts
        /// (we show a lot less than we actually have in some cases)
        /// refer to Posts for all the posts that we have 
        /// </summary>
        ObservableCollection<PostViewModel> comments = new ObservableCollection<PostViewModel>();
        public ObservableCollection<PostViewModel> Comments
        {
            get { return this.comments; }
            private set
            {
                this.comments = value;
                this.OnPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// Compares the visible slice, not Posts, with the total; with PreviewCount 3, five loaded
        /// posts and TotalCount 5, this stays true.
        /// </summary>
        public bool HasMoreReviews => this.Comments.Count < this.TotalCount;
        public string VisibleReviewsOfTotalReviewsText { get => I18N.Format(I18N.RpcPartialOfTotalReviews, this.Comments.Count, TotalCount); }
        public bool IsEmpty => this.TotalCount == 0;

        private AsyncLock fetchLock = new AsyncLock();

        /// <summary>
        /// GetItemsLock lets only one sort or filter change run at a time; the fetch inside takes
        /// the separate FetchItemsLockAsync, so nesting them does not block.
        /// </summary>
        public async Task<bool> SetSortOrderAndFetchPostsAsync(string sortOrder, CancellationToken ctoken)
        {
            using (await this.GetItemsLock.LockAsync())
            {
                this.CurrentSortOrder = sortOrder;
                return await this.FetchPostsAsync(ctoken);
            }
        }

        public virtual async Task<bool> SetFilterAndFetchAsync(string filterId, CancellationToken ctoken)
        {
            using (await this.GetItemsLock.LockAsync())
            {
                // First throws if no supported filter has this id, leaving the filter and the
                // posts unchanged.
                this.CurrentFilter = this.SupportedFilters.First((filter) => { return filter.Id == filterId; });
                return await this.FetchPostsAsync(ctoken);
            }
        }

        protected readonly AsyncLock GetItemsLock = new AsyncLock();

        /// <summary>
        /// Set when a post is created while TotalCount is 0, so that the next fetch keeps the local
        /// count if the server still reports a total of 0.
        /// </summary>
        bool LocalModificationCheat = false;

        /// <summary>
        /// Carries the invalidate request from FetchPostsAsync into the next FetchMoreItemsAsync,
        /// which reads and clears it under its lock.
        /// </summary>
        private bool invalidateNextFetch = false;

        /// <summary>
        /// Creates a post with the given message and attachments and adds it to this post list. Can also set the post as a review for a
        /// specific hardware model.
        /// </summary>
        /// <returns><c>true</c>, if post with rating was created, <c>false</c> otherwise.</returns>
        public async Task<bool> CreatePostAsync(List<Attachment> attachments, string message, string title, bool isHardwareReview, string category, CancellationToken ctoken, DataBroker.OnErrorHandler errorHandler = null)
        {
            var createPost = this.InternalCreatePost(attachments, message, title, category);
            // The device target type is set only for a hardware review made from a device review
            // list.
            if (this is DeviceReviewsViewModel && isHardwareReview)
            {
                createPost.TargetType = "device";
            }

            var putResult = await this.DataBroker.CreatePostAsync(errorHandler ?? this.DefaultErrorHandler, createPost, ctoken);
            // A failed create returns false before the list is touched.
            if (!putResult.Succeeded) { return false; }

            // when we want to check whether we should add a post to this list:
            // - this post list is for *any* question category (this condition is maybe not needed because we are just listing the "questions" category anyway. it depends on the type names)
            // OR
            // - this post belongs to the same category as this post list object
            if (this.QuestionCategory == null || createPost.Category == this.QuestionCategory.Name)
            {

                // The created post is read back by the username and timestamp from the create
                // result, so the list gets the full server view of it; if this read or
                // SetPostAsync fails, false is returned even though the post exists.
                var postResult = await this.DataBroker.GetPostAsync(this.DefaultErrorHandler, putResult.Data.Username, putResult.Data.Timestamp, AppContext.CurrentUserUsername, ctoken);
                if (!postResult.Succeeded) { return false; }
                PostViewModel postVm = new PostViewModel()
                {
                    ParentList = this
                };

                if (!(await postVm.SetPostAsync(postResult.Data, ctoken, true)))
                {
                    return false;
                }
                // Inserted at index 0 so the new post comes first; the insert also rebuilds
                // Comments.
                Posts.Insert(0, postVm);
                // For example, on an empty list: TotalCount becomes 1 and the flag is set; if the
                // next fetch reports Total 0, TotalCount stays 1 and the flag is cleared.
                if (this.TotalCount == 0)
                {
                    LocalModificationCheat = true;
                }
                this.TotalCount++;
            }
            this.OnAllPropertiesChanged();
            return true;
        }

        /// <summary>
        /// Decrements TotalCount without checking whether the post was in the list.
        /// </summary>
        public void RemovePost(PostViewModel post)
        {
            this.Posts.Remove(post);
            this.TotalCount--;
        }

        /// <summary>
        /// Clears first so the fetch starts at offset 0. Returns false only when
        /// FetchMoreItemsAsync returns null; an empty result counts as success.
        /// </summary>
        public async Task<bool> FetchPostsAsync(CancellationToken ctoken, bool invalidate = false)
        {
            this.Posts.Clear();
            if (invalidate) { this.invalidateNextFetch = true; }
            return (await this.FetchMoreItemsAsync(ctoken)).HasValue;
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Subscribes while observing; StopObservingInternalAsync removes the same handler.
            LoginSuccessfulMessage.Subscribe(this.HandleLoginMessage);
            return base.StartObservingInternalAsync(cancellationToken);
        }

        /// <summary>
        /// Takes its own fetchLock, so only one login refetch runs at a time; the refetch asks for
        /// invalidated data so posts are loaded fresh after login.
        /// </summary>
        private async void HandleLoginMessage(Message.LoginSuccessfulMessage obj)
        {
            using (await this.fetchLock.LockAsync())
            {
                await this.FetchPostsAsync(this.EventToken, invalidate: true);
            }
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            LoginSuccessfulMessage.Unsubscribe(this.HandleLoginMessage);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        /// <summary>
        /// With a positive PreviewCount, Comments is refilled with the first posts: PreviewCount 3
        /// and 5 posts give 3, and 2 posts give 2.
        /// </summary>
        private void UpdateComments()
        {
            if (this.PreviewCount <= 0)
            {
                // Assigns the same instance, so later changes to Posts show in Comments directly.
                this.Comments = this.Posts;
            }
            else
            {
                this.Comments.Clear();
                int numToCopy = Math.Min(this.PreviewCount, this.Posts.Count);
                for (int i = 0; i < numToCopy; i++)
                {
                    this.Comments.Add(this.Posts[i]);
                }
            }
            this.OnPropertyChanged("VisibleReviewsOfTotalReviewsText");
        }


        /// <summary>
        /// Fetches the next batch of posts from the cloud and appends them to this list.
        /// </summary>
        public async Task<int?> FetchMoreItemsAsync(CancellationToken ctoken)
        {
            using (await this.FetchItemsLockAsync.LockAsync())
            {
                // The flag is read and reset under the lock so only one fetch consumes a pending
                // invalidate.
                var invalidateNow = this.invalidateNextFetch;
                this.invalidateNextFetch = false;
                var fetchedPostModels = await this.InternalFetchPostsAsync(this.Posts.Count, ctoken, invalidateNow);
                // A null result is treated as a total of 0.
                var tempTotal = fetchedPostModels?.Total ?? 0;
                if (tempTotal == 0 && this.LocalModificationCheat)
                {
                    this.LocalModificationCheat = false;
                }
                else
                {
                    this.TotalCount = tempTotal;
                }
                // Returns 0 for a null or empty batch, after TotalCount has been updated.
                if (fetchedPostModels == null || fetchedPostModels.Posts.Count == 0) { return 0; }
                var postTasks = new List<Task<bool>>();
                var postViewModels = new List<PostViewModel>();
                foreach (var postModel in fetchedPostModels.Posts)
                {
                    PostViewModel vm = new PostViewModel();
                    // Starts each SetPostAsync call and adds it to a list so they run
                    // concurrently; all are awaited together below.
                    postTasks.Add(vm.SetPostAsync(postModel, ctoken, false));
                    vm.ShouldShowDefInfo = this.ShouldShowDefInfo;
                    postViewModels.Add(vm);
                }
                // If any post fails to initialize, null is returned and none of the batch is
                // added, so Posts and the offset stay unchanged.
                if ((await Task.WhenAll(postTasks)).Any((completedTask) => !completedTask)) { return null; }
                postViewModels.ForEach((vm) =>
                {
                    // ParentList is set only after the whole batch has succeeded.
                    vm.ParentList = this;
                    this.Posts.Add(vm);
                });

                // Adding each post already rebuilt Comments; this call also covers the case where
                // Comments was swapped for Posts.
                this.UpdateComments();

                this.OnPropertyChanged("HasMoreReviews");
                this.OnAllPropertiesChanged();
                // Returns the batch size, not the new length of Posts.
                return fetchedPostModels.Posts.Count();
            }
        }
    }
}
