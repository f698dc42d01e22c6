using Talratix.Cloud;
using Talratix.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Replies to a post.
    /// </summary>
    internal class PostRepliesViewModel : PostListViewModel
    {
        /// <summary>
        /// Author of post.
        /// </summary>
        private readonly string _username;

        /// <summary>
        /// Timestamp of post.
        /// </summary>
        private readonly long _timestamp;

        /// <summary>
        /// Post being replied to.
        /// </summary>
        public PostViewModel ParentPost { get; }

        public override string PostListType => TYPE_REPLIES;

        protected override bool ShouldShowDefInfo => false;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="previewCount">Max num posts to preview.  Pass zero to get all.</param>
        public PostRepliesViewModel(string username, long timestamp, int previewCount = 0, PostViewModel parentPost = null) : base(previewCount)
        {
            ParentPost = parentPost;
            _username = username;
            _timestamp = timestamp;
        }

        /// <summary>
        /// Title and category are ignored: a reply carries only message, attachments and the author
        /// and timestamp of the post it answers, which together identify that post.
        /// </summary>
        protected override Post InternalCreatePost(List<Attachment> attachments, string message, string title = null, string category = null)
        {
            return new Post
            {
                Message = message,
                Attachments = attachments,
                ReplyToUsername = _username,
                ReplyToTimestamp = _timestamp,
                Type = "reply"
            };
        }

        /// <summary>
        /// Returning null instead of throwing signals a failed fetch; DefaultErrorHandler has
        /// already been given the error.
        /// </summary>
        protected override async Task<PostList> InternalFetchPostsAsync(int? from, CancellationToken token, bool invalidate = false)
        {
            DataResult<PostList> result;
            // Logged-in users and anonymous viewers use different broker calls; both page by the
            // same sort order, batch size and offset.
            if (AppContext.UserLoggedIn)
            {
                result = await DataBroker.GetRepliesToPostAsync(DefaultErrorHandler, _username,
                                                                _timestamp, CurrentSortOrder, POST_PREVIEW_BATCH_SIZE,
                                                                from, token, invalidate);
            }
            else
            {
                result = await DataBroker.GetPublicRepliesToPostAsync(DefaultErrorHandler, _username, _timestamp,
                                                                      CurrentSortOrder, POST_PREVIEW_BATCH_SIZE,
                                                                      from, token, invalidate);
            }
            return result.Succeeded ? result.Data : null;
        }
    }

    /// <summary>
    /// App reviews.
    /// </summary>
    internal class AppReviewsViewModel : PostListViewModel
    {
        /// <summary>
        /// Header text such as "all reviews" for the app named by DefName.
        /// </summary>
        public string AllTitle => I18N.Format(I18N.PostListAllReviewsTitle, DefName);

        public override string PostListType => TYPE_APP_REVIEWS;

        protected override bool ShouldShowDefInfo => false;

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="previewCount">Max num posts to preview.  Pass zero to get all.</param>
        public AppReviewsViewModel(string appDefName, int previewCount = 0) : base(previewCount)
        {
            DefName = appDefName;
        }

        /// <summary>
        /// The review targets the app by DefName, so DefName must be set before a review is
        /// created.
        /// </summary>
        protected override Post InternalCreatePost(List<Attachment> attachments, string message, string title = null, string category = null)
        {
            return new Post
            {
                Message = message,
                Type = "review",
                Title = title,
                Attachments = attachments,
                TargetType = "app",
                TargetName = DefName
            };
        }

        /// <summary>
        /// Reviews are fetched the same way whether or not the user is logged in.
        /// </summary>
        protected override async Task<PostList> InternalFetchPostsAsync(int? from, CancellationToken token, bool invalidate = false)
        {
            var result = await DataBroker.GetAppPostsAsync(DefaultErrorHandler, DefName, CurrentSortOrder,
                                                           POST_PREVIEW_BATCH_SIZE, from, token, invalidate);

            return result.Succeeded ? result.Data : null;
        }
    }

    /// <summary>
    /// View model for Showroom Maker Wanted items.
    /// </summary>
    class ShowroomMakerWantedViewModel : ShowroomItemViewModel
    {
        /// <summary>
        /// The corresponding ShowroomMakerWanted in the model.
        /// </summary>
        ShowroomMakerWanted MakerWantedModel { get; }

        /// <summary>
        /// Return the ShowroomMakerWanted as a ShowroomItem.
        /// </summary>
        protected override ShowroomItem ItemModel => MakerWantedModel;

        /// <summary>
        /// Number of requestors.
        /// </summary>
        public long RequestCount
        {
            get { return MakerWantedModel.RequestCount; }
            set
            {
                MakerWantedModel.RequestCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Manufacturer.
        /// </summary>
        public string Manufacturer => MakerWantedModel.Manufacturer;

        /// <summary>
        /// Model.
        /// </summary>
        public string Model => MakerWantedModel.Model;

        /// <summary>
        /// Model number.
        /// </summary>
        public string ModelNumber => MakerWantedModel.ModelNumber;

        /// <summary>
        /// Whether the maker wanted request was created by the current user.
        /// </summary>
		public bool AuthorIsViewer => MakerWantedModel.Author.Username.Equals(AppContext.CurrentUserUsername);

		/// <summary>
		/// String with number of requestors.
		/// </summary>
		public string NumRequestorsString
		{
			get
			{
				// A count of zero or one both show the singular text, so a zero count reads as one
				// requestor.
				if ( RequestCount > 1 ) {
					return I18N.Format(I18N.MwRequestedByMany, RequestCount);
				}
				return I18N.String(I18N.MwRequestedByOne);
			}
		}

        /// <summary>
        /// True if the maker wanted request was requested by the user.
        /// </summary>
		private bool isRequested;
		public bool IsRequested
		{
			get { return isRequested; }
			set
			{
				isRequested = value;
				OnPropertyChanged();
			}
		}

        private bool EnablePioneerClub => UserMisc?.EnablePioneerClub ?? false;

        /// <summary>
        /// True to show reserve button.
        /// </summary>
        public bool ShowReserveButton =>
            EnablePioneerClub &&
            MakerWantedModel.ReservedBy == null &&
            (UserMisc?.ReservedMakerWantedRequestName != MakerWantedModel.Name);

        /// <summary>
        /// True if the device is being developed.
        /// </summary>
        public bool IsUnderDevelopment =>
            EnablePioneerClub &&
            (
                MakerWantedModel.ReservedBy != null ||
                UserMisc?.ReservedMakerWantedRequestName == MakerWantedModel.Name
            );

        public ShowroomMakerWantedViewModel(ShowroomMakerWanted model)
        {
            MakerWantedModel = model;
        }

        /// <summary>
        /// Base init runs first so UserMisc is loaded before the like state is read from it.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            bool initResult = await base.InitInternalAsync(cancellationToken);
            // determine if like status for this model
            if (AppContext.UserLoggedIn && UserMisc != null)
            {
                IsRequested = UserMisc.IsShowroomItemLiked(Title);
            }
            return initResult;
        }

        /// <summary>
        /// Toggle requested status.
        /// </summary>
        public async Task ToggleRequestedStatusAsync(CancellationToken ctoken)
        {
            if (ItemModel == null)
            {
                return;
            }
            
            if (IsRequested)
            {
                DataResult<bool> result = await DataBroker.RemoveLikeAsync(DefaultErrorHandler, Title,
                                                                            ItemType, ctoken);

                if (result.Succeeded)
                {
                    // show a preview numRequestor count
                    // for the user's feedback, while we wait
                    // for the real number
					if (RequestCount > 1)
					{
						RequestCount -= 1;
					}

					IsRequested = !IsRequested;
				}
            }
            else
            {
                DataResult<bool> result = await DataBroker.AddLikeAsync(DefaultErrorHandler, Title,
                                                                         ItemType, ctoken);

                if (result.Succeeded)
                {
                    // show a preview numRequestor count
                    // for the user's feedback, while we wait
                    // for the real number
                    RequestCount += 1;

					IsRequested = !IsRequested;
				}
            }
            // Raised even when the call failed, so bindings re-read the unchanged values.
            OnPropertyChanged(nameof(NumRequestorsString));
            OnPropertyChanged(nameof(IsRequested));
            OnPropertyChanged(nameof(RequestCount));
        }

        /// <summary>
        /// Reserve the maker wanted to the current user.
        /// </summary>
        public async Task<AsyncResult> ReserveMakerWantedRequest(CancellationToken ctoken)
        {
            // Shares the static reservation logic of the detail view model, then refreshes every
            // binding because reservation state feeds several button flags.
            var result = await ShowroomMakerWantedDetailViewModel.ReserveMakerWantedRequest(UserMisc, MakerWantedModel.Name, DataBroker, DefaultErrorSummary, ctoken);
            OnAllPropertiesChanged();
            return result;
        }

    }
}
