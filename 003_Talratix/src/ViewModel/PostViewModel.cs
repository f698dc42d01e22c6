/*
 * Wraps a single post model for display and editing. It loads the post from the data broker,
 * exposes its fields as bindable text and flags, and sends edits, deletion, favorites, votes and
 * content reports back through the broker, updating local counts only after a call succeeds.
 * Loading goes through CreateAsync, which picks the post identity and calls SetPostAsync; that
 * method swaps in the model, rebuilds the attachment collections, the author preview and the
 * replies list, then reads the viewer's favorite and vote state. A login message refetches the
 * post under FetchLock. Deletion raises Deleted and removes the post from its parent list.
 */
using System;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using Nito.AsyncEx;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Talratix.ViewModel
{
    internal class PostViewModel : FileReceiver, IContentReporter
    {
        #region Constants 

        /// <summary>
        /// These are the post type values compared against the model's Type throughout this class
        /// and in the list view models.
        /// </summary>
        public const string REVIEW = "review";
        public const string QUESTION = "question";
        public const string REPLY = "reply";
        public const string ANSWER = "answer";
        public const string FEEDBACK = "feedback";
        public const string FEATURE_REQUEST = "featureRequest";
        public const string VETTING_REVIEW = "vettingReview";

        /// <summary>
        /// These are the values of the model's LastActivity. Any value other than created is shown
        /// as replied.
        /// </summary>
        public const string LAST_ACTIVITY_TYPE_CREATED = "created";
        public const string LAST_ACTIVITY_TYPE_REPLIED = "replied";

        /// <summary>
        /// These are the target types. Device and soft device both count as device posts, but only
        /// device gets the fixed review-type text.
        /// </summary>
        public const string TARGET_TYPE_APP = "app";
        public const string TARGET_TYPE_DEVICE = "device";
        public const string TARGET_TYPE_SOFT_DEVICE = "softDevice";

        /// <summary>
        /// Attachments of these types are sorted into SelectedImages or SelectedTextFiles.
        /// Attachments of any other type appear in neither collection.
        /// </summary>
        public const string ATTACHMENT_TYPE_IMAGE = "image";
        public const string ATTACHMENT_TYPE_TEXT = "text";

        /// <summary>
        /// PostDeletedErrorHandler treats these API error codes as meaning the post no longer
        /// exists.
        /// </summary>
        public const int NOT_FOUND_ERR_CODE = 404;
        public const int INVALID_POST_ID_ERR_CODE = 400;

        /// <summary>
        /// These strings are static readonly, so each is resolved only once, when the type is first
        /// used.
        /// </summary>
        public static readonly string LIKE_BUTTON_TEXT_USEFUL = I18N.String(I18N.PvmUseful);
        public static readonly string LIKE_BUTTON_TEXT_QUESTION = I18N.String(I18N.PvmIHaveThisQuestionToo);

        #endregion

        #region Fields / Properties

        /// <summary>
        /// These hold the author and timestamp given to the two-argument constructor. When both are
        /// set, they take precedence over the loaded model in CreateAsync. A timestamp of -1 marks
        /// it as not given.
        /// </summary>
        private readonly string fetchUsername;
        private readonly long fetchTimestamp = -1;
        /// <summary>
        /// The model starts out empty so the proxy properties can be read before any post is
        /// loaded. Only SetPostAsync replaces it, and it never assigns null.
        /// </summary>
        private Post postModel = new Post();
        private bool isFav;
        private int userVote;
        private string defIconUrl;
        private string defName;
        /// <summary>
        /// Serializes the refetches started by login messages, so overlapping logins do not run
        /// SetPostAsync at the same time.
        /// </summary>
        private AsyncLock FetchLock = new AsyncLock();

        #region Proxy Properties

        public bool HasPostModel => postModel != null;

        public string PostType => postModel.Type;

        public string TargetType => postModel.TargetType;

        public string TargetName => postModel.TargetName;

        public string ReplyToPostUsername => postModel.ReplyToUsername;

        public long ReplyToPostTimestamp => postModel.ReplyToTimestamp;

        public long ReplyCount => postModel.ReplyCount;

        public long ViewCount => postModel.ViewCount;

        public long FavCount => postModel.BookmarkCount;

        #endregion

        /// <summary>
        /// Parent post list, if there is one.
        /// </summary>
        public PostListViewModel ParentList { get; set; }
                
        /// <summary>
        /// String denoting replies.
        /// </summary>
        public string ReplyCountText
        {
            get
            {
                // IsOnOwnPage takes priority over the count; after that, counts of 0, 1 and many
                // each choose a text. For example, a question with 3 replies gets the answers
                // format with 3. A non-question with no replies reuses the own-page text.
                var isQuestion = postModel.Type == PostViewModel.QUESTION;

                if (IsOnOwnPage)
                {
                    if (!isQuestion)
                        return I18N.String(I18N.PstOwnReplyCountText);
                    else
                        return I18N.String(I18N.QnaAnswerQuestionButton);
                }
                else if (ReplyCount == 0)
                {
                    if (!isQuestion)
                        return I18N.String(I18N.PstOwnReplyCountText);
                    else
                        return I18N.Format(I18N.QnaQuestionItemNumAnswers, ReplyCount);
                }
                else if (ReplyCount == 1)
                {
                    if (!isQuestion)
                        return I18N.String(I18N.PstSingleReplyCountText);
                    else
                        return I18N.String(I18N.QnaQuestionItemOneAnswer);
                }
                else
                {
                    if (!isQuestion)
                        return I18N.Format(I18N.PstManyRepliesCountText, ReplyCount);
                    else
                        return I18N.Format(I18N.QnaQuestionItemNumAnswers, ReplyCount);

                }

            }
        }
        
        public bool IsOnOwnPage { get; set; }
        
        /// <summary>
        /// String denoting last activity.
        /// </summary>
        public string LastActivity => postModel.LastActivity == PostViewModel.LAST_ACTIVITY_TYPE_CREATED ?
                        I18N.String(I18N.PvmLastActvitiyCreated) :
                        I18N.String(I18N.PvmLastActvitiyReplied);

        /// <summary>
        /// String denoting last activity.
        /// </summary>
        public string LastActivityAt => Util.GenerateTimestampString(postModel.LastActivityAt);

        /// <summary>
        /// Time post was last edited.
        /// </summary>
        public long LastEditedAt => postModel.LastEditedAt;

        public string LastEditedAtFormatted => Util.GenerateTimestampString(postModel.LastEditedAt);

        /// <summary>
        /// Time post was last edited.
        /// </summary>
        public string LastEditedAtString => I18N.Format(I18N.PstEditedAt, LastEditedAtFormatted);

        /// <summary>
        /// If true, shows the category of the post in the preview.
        /// </summary>
        public bool ShouldShowCategory
        {
            // The flag is stored on the model, so a value set on the post before it is wrapped (as
            // the my-questions fetch does) shows here too.
            get => postModel.ShouldShowCategory;
            set
            {
                postModel.ShouldShowCategory = value;
                OnPropertyChanged(nameof(ShouldShowCategory));
            }
        }

        /// <summary>
        /// If true, show button to ask a question about the device.
        /// </summary>
        public bool ShouldShowQuestionButton { get; set; }

        /// <summary>
        /// True if is a device post.
        /// </summary>
        public bool ShouldShowReviewType => TargetType == TARGET_TYPE_DEVICE ||
                            TargetType == TARGET_TYPE_SOFT_DEVICE;

        /// <summary>
        /// Tells whether the review type selection box should be displayed
        /// </summary>
        public bool ShouldShowReviewTypeSelection => ShouldShowReviewType && 
            postModel.Type != VETTING_REVIEW && postModel.Type != FEATURE_REQUEST;

        /// <summary>
        /// Tells whether the post has a separate title entry box.
        /// </summary>
        public bool ShouldHaveTitle => postModel.Type != REPLY;

        /// <summary>
        /// Returns the review type text, default or "this device" if device.
        /// </summary>
        public string ReviewTypeText => postModel.TargetType == TARGET_TYPE_DEVICE ?
                        I18N.String(I18N.PstDeviceReview) :
                        I18N.Format(I18N.PstDeviceDefReview, postModel.TargetVersion);

        /// <summary>
        /// Gets whether the user voted thumbs-up or no for vetting review.
        /// </summary>
        public bool VettingVoteYes => postModel.VettingVote == 1;

        /// <summary>
        /// A VettingVote of 1 means yes and 0 means no. Any other value makes both flags false.
        /// </summary>
        public bool VettingVoteNo => postModel.VettingVote == 0;

        /// <summary>
        /// Gets the message for the post.
        /// </summary>
        public String Message => postModel.Message;

        /// <summary>
        /// Gets the number of up votes for this post.
        /// </summary>
        public long UpVoteCount
        {
            get => postModel.UpCount;
            set
            {
                // The null check makes the setter a no-op when there is no model. TotalVoteCount
                // is raised as well because it sums the up and down counts.
                if (postModel != null)
                {
                    postModel.UpCount = value;
                    OnPropertyChanged(nameof(UpVoteCount));
                    OnPropertyChanged(nameof(TotalVoteCount));
                    OnPropertyChanged(nameof(IsFav));
                }
            }
        }

        /// <summary>
        /// Gets the number of votes (down and up) for this post.
        /// </summary>
        public long TotalVoteCount => postModel.DownCount + postModel.UpCount;

        /// <summary>
        /// Gets whether the user voted up.
        /// </summary>
        public bool UserHasUpvoted => UserVote > 0;

        /// <summary>
        /// Gets whether the user voted down.
        /// </summary>
        public bool UserHasDownVoted => UserVote < 0;

        /// <summary>
        /// Gets whether the user has saved the post.
        /// </summary>
        public bool IsFav
        {
            get => isFav;
            set
            {
                isFav = value;
                OnPropertyChanged(nameof(IsFav));
            }
        }

        /// <summary>
        /// Gets the user vote for this post.
        /// </summary>
        public int UserVote
        {
            // The setter is private, so only SetPostAsync and the vote methods change this value.
            // A positive value means an up vote and a negative value means a down vote.
            get => userVote;
            private set
            {
                userVote = value;
                OnPropertyChanged(nameof(UserVote));
            }
        }

        /// <summary>
        /// Whether the viewer can delete this post.
        /// </summary>
        public bool CanDelete => Author.UserIsViewer;

        /// <summary>
        /// Only the author may edit or delete the post, and only other users may favorite it. These
        /// properties read Author, so they need a loaded post.
        /// </summary>
        public bool CanEdit => Author.UserIsViewer;
        
        public bool CanFav => !Author.UserIsViewer;
        
        /// <summary>
        /// A post of any type outside these four, such as a reply or an answer, cannot be replied
        /// to.
        /// </summary>
        public bool CanReply => postModel.Type == QUESTION ||
                        postModel.Type == REVIEW ||
                        postModel.Type == FEATURE_REQUEST ||
                        postModel.Type == VETTING_REVIEW;


        /// <summary>
        /// Gets the when the post was created.
        /// </summary>
        public string CreatedAt => Util.GenerateTimestampString(postModel.Timestamp);

        public string CreatedAtString => I18N.Format(I18N.PstPostedAt, CreatedAt);

        public long Timestamp => postModel.Timestamp;

        /// <summary>
        /// Gets the category of the post.
        /// </summary>
        public string Category => postModel.Category;

        public string CategoryTitle => QuestionCategoryViewModel.GetCategoryTitle(postModel.Category);

        /// <summary>
        /// Gets the title of the post if any.
        /// </summary>
        public string Title => postModel.Title;

        /// <summary>
        /// Gets the replies of this post if any.
        /// </summary>
        public PostListViewModel Replies { get; protected set; }

        /// <summary>
        /// SetPostAsync sets this property. Many members use Author.Username together with the
        /// model timestamp as the post key, so they require a loaded post.
        /// </summary>
        public UserPreviewViewModel Author { get; set; }

        /// <summary>
        /// PostAttachmentsUpdated rebuilds these collections from the model's attachments. They are
        /// get-only, so bindings keep the same collection instance.
        /// </summary>
        public override ObservableCollection<ImageViewModel> SelectedImages { get; } = 
            new ObservableCollection<ImageViewModel>();

        public override ObservableCollection<Attachment> SelectedTextFiles { get; } =
            new ObservableCollection<Attachment>();

        /// <summary>
        /// This is false both when there is no attachment list and when the list is empty.
        /// </summary>
        public bool HasAttachments => postModel.Attachments?.Count > 0;

        /// <summary>
        /// The tag is the author name followed by the post timestamp; for example, author u with
        /// timestamp 1700 gives u1700.
        /// </summary>
        public string FragmentTag => Author.Username + postModel.Timestamp;

        public string PostJson => postModel.ToJson().ToString();

        private void PostAttachmentsUpdated()
        {
            // Clearing first means repeated calls, such as after an edit, replace the items rather
            // than append to them. The loop expects the model's attachment list to be non-null.
            SelectedImages.Clear();
            SelectedTextFiles.Clear();

            foreach (var a in postModel.Attachments)
            {
                switch (a.Type)
                {
                    case ATTACHMENT_TYPE_IMAGE:
                        SelectedImages.Add(
                            new ImageViewModel()
                            {
                                URL = a.DownloadURI,
                            });
                        break;
                    case ATTACHMENT_TYPE_TEXT:
                        SelectedTextFiles.Add(a);
                        break;
                }
            }
        }
              
        #endregion

        #region Constructors

        public PostViewModel()
        { }

        /// <summary>
        /// These values are the identity used by a later CreateAsync call. Nothing is fetched until
        /// that call runs.
        /// </summary>
        public PostViewModel(string username, long timestamp)
        {
            fetchUsername = username;
            fetchTimestamp = timestamp;
        }

        #endregion

        #region CRUD

        /// <summary>
        /// Initialisation is simply a fetch of the post.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken ctoken) => 
            await CreateAsync(ctoken);

        protected override Task<bool> StartObservingInternalAsync(
            CancellationToken cancellationToken)
        {
            // Subscribing while observing lets a later login refetch the post with the viewer's
            // own state. The matching unsubscribe is in StopObservingInternalAsync.
            LoginSuccessfulMessage.Subscribe(HandleLoginMessage);
            return base.StartObservingInternalAsync(cancellationToken);
        }

        private async void HandleLoginMessage(LoginSuccessfulMessage obj)
        {
            // The fetch runs under FetchLock with EventToken, so consecutive login messages are
            // handled one at a time.
            using (await FetchLock.LockAsync())
            {
                await CreateAsync(EventToken);
            }
        }

        protected override Task<bool> StopObservingInternalAsync(
            bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            LoginSuccessfulMessage.Unsubscribe(HandleLoginMessage);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        public async Task<bool> CreateAsync(CancellationToken ctoken)
        {
            DataResult<Post> res;

            // The identity comes from the constructor fields when both were given, and otherwise
            // from the loaded model's author and timestamp. Signed-in viewers use the query that
            // takes their username, and everyone else uses the public query.
            if (!String.IsNullOrEmpty(fetchUsername) && fetchTimestamp != -1)
            {
                if (AppContext.UserLoggedIn)
                    res = await DataBroker.GetPostAsync(DefaultErrorHandler,
                        fetchUsername, fetchTimestamp, AppContext.CurrentUserUsername,
                        ctoken);
                else
                    res = await DataBroker.GetPublicPostAsync(DefaultErrorHandler,
                        fetchUsername, fetchTimestamp,
                        ctoken);
            }
            else if (postModel != null)
            {
                if (AppContext.UserLoggedIn)
                    res = await DataBroker.GetPostAsync(DefaultErrorHandler,
                        Author.Username, postModel.Timestamp,
                        AppContext.CurrentUserUsername,
                        ctoken);
                else
                    res = await DataBroker.GetPublicPostAsync(DefaultErrorHandler, Author.Username,
                        postModel.Timestamp,
                        ctoken);
            }
            else
            {
                return false;
            }

            // SetPostAsync runs only when the fetch succeeded. A failed fetch returns false and
            // keeps the current model.
            return res.Succeeded && await SetPostAsync(res.Data, ctoken);
        }

        public async Task<bool> SetPostAsync(Post post, CancellationToken ctoken, bool fetchReplies = true)
        {
            // A null post is rejected before any state changes. After this point, a later failure
            // returns false with the new model already in place.
            if (post == null) return false;

            postModel = post;
            PostAttachmentsUpdated();

            // The author preview must be initialised first, because the replies list is keyed by
            // Author.Username and the post timestamp.
            Author = new UserPreviewViewModel(postModel.Author);
            if (!await Author.InitAsync(ctoken)) return false;

            Replies = new PostRepliesViewModel(Author.Username,
                            Timestamp,
                            PostListViewModel.POST_PREVIEW_BATCH_SIZE,
                            this);

            // Signed-out viewers stop here. Their replies are not loaded, and favorite, vote,
            // DefIconUrl and DefName keep their previous values.
            if(!AppContext.UserLoggedIn)
            {
                OnAllPropertiesChanged();
                return true;
            }

            // Passing fetchReplies as false skips loading the replies, but the favorite and vote
            // state is still read.
            if (fetchReplies && !await Replies.InitAsync(ctoken)) return false;

            DataResult<UserMisc> userMiscRes = await DataBroker.GetUserMiscAsync(DefaultErrorHandler,
                ctoken);
            if (!userMiscRes.Succeeded) return false;

            var userMisc = userMiscRes.Data;

            // Both values are looked up by author name and timestamp in the viewer's misc data.
            IsFav = userMisc.IsPostFavorited(Author.Username, postModel.Timestamp);
            UserVote = userMisc.PostVote(Author.Username, postModel.Timestamp);
            DefIconUrl = postModel.TargetIconURI;
            DefName = postModel.TargetName;

            OnAllPropertiesChanged();

            return true;
        }

        // Remove post
        public delegate void PostDeletedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// HandleDeleted raises this event both after a successful delete and when an error shows
        /// the post is already gone.
        /// </summary>
        public event PostDeletedEventHandler Deleted;

        public string DeleteDialogTitle => I18N.String(I18N.PvmDeleteThisPost);

        public string DeletePostMessage
        {
            get
            {
                // Types without a specific message, such as answers, feature requests and vetting
                // reviews, fall through to the generic text.
                switch (postModel.Type)
                {
                    case PostViewModel.QUESTION:
                        return I18N.String(I18N.QnaPostDeleteTitle);
                    case PostViewModel.REPLY:
                        return I18N.String(I18N.PvmReplyDeleteMessage);
                    case PostViewModel.REVIEW:
                        return I18N.String(I18N.PvmReviewDeleteMessage);
                    case PostViewModel.FEEDBACK:
                        return I18N.String(I18N.PvmFeedbackDeleteMessage);
                    default:
                        return I18N.String(I18N.PvmPostDeleteMessage);
                }
            }
        }

        public string DefIconUrl
        {
            get => defIconUrl;
            set
            {
                defIconUrl = value;
                OnPropertyChanged(nameof(DefIconUrl));
            }
        }
        
        public string DefName
        {
            get => defName;
            set
            {
                defName = value;
                OnPropertyChanged(nameof(DefName));
            }
        }

        /// <summary>
        /// Only vetting reviews count as experimental. Every other type, including a null type, is
        /// production.
        /// </summary>
        public string ReleaseStatus
        {
            get
            {
                switch (PostType)
                {
                    case VETTING_REVIEW:
                        return "experimental";
                    default:
                        return "production";
                }
            }
        }

        public string LikeButtonText => postModel.Type == QUESTION ?
                        LIKE_BUTTON_TEXT_QUESTION : LIKE_BUTTON_TEXT_USEFUL;

        public bool ShouldShowDefInfo { get; set; }


        /// <summary>
        /// This is the error handler for deletion. An ApiException with code 404 or 400 is taken to
        /// mean the post is gone, so the handler records the error summary, logs it, runs the
        /// deleted handling and returns true. Any other error goes to DefaultErrorHandler.
        /// </summary>
        public bool PostDeletedErrorHandler(DataErrorArgs args)
        {
            if ((args.Ex as SwaggerV2.Client.ApiException)?.ErrorCode == NOT_FOUND_ERR_CODE ||
                (args.Ex as SwaggerV2.Client.ApiException)?.ErrorCode == INVALID_POST_ID_ERR_CODE)
            {
                ErrorSummary = I18N.String(I18N.QnaQuestionDeletedError);
                Util.LogEx(args.Ex);
                HandleDeleted();
                return true;
            }

            return DefaultErrorHandler(args);
        }

        /// <summary>
        /// The deleted handling runs either on success here or from PostDeletedErrorHandler, so the
        /// post leaves its list in both cases.
        /// </summary>
        public async Task<bool> DeletePostAsync(CancellationToken ctoken)
        {
            var res = await DataBroker.DeletePostAsync(PostDeletedErrorHandler,
                Author.Username, postModel.Timestamp, ctoken);

            if (res.Succeeded)
            {
                HandleDeleted();
                return true;
            }

            return false;
        }

        private void HandleDeleted()
        {
            Deleted?.Invoke(this, new EventArgs());

            if (ParentList != null)
            {
                ParentList.RemovePost(this);

                // When the parent list holds replies, the owning post's reply count is lowered by
                // one directly on its model, and ReplyCount and Replies are raised so its texts
                // refresh. For example, 3 replies becomes 2.
                if (ParentList is PostRepliesViewModel parentPostReplies)
                {
                    var parentPostVm = parentPostReplies.ParentPost;
                    if (parentPostVm == null) return;
                    --parentPostVm.postModel.ReplyCount;
                    parentPostVm.OnPropertyChanged(nameof(ReplyCount));
                    parentPostVm.OnPropertyChanged(nameof(Replies));
                }
            }
        }

        // Update post.
        async public Task<bool> UpdatePostAsync(string title, string message, List<Attachment> attachments,
            string targetType, CancellationToken ctoken, DataBroker.OnErrorHandler errorHandler = null)
        {
            // Edits go into a copy, so the live model changes only if the server accepts them. A
            // null or empty title, message or target type keeps the current value, so none of them
            // can be cleared here. A null attachment list keeps the current attachments, while an
            // empty list replaces them.
            Post reqPostModel = new Post(postModel);
            if (!String.IsNullOrEmpty(title)) reqPostModel.Title = title;
            if (!String.IsNullOrEmpty(message)) reqPostModel.Message = message;
            if(attachments != null) reqPostModel.Attachments = attachments;
            if (!String.IsNullOrEmpty(targetType)) reqPostModel.TargetType = targetType;

            // When the caller supplies an error handler, it is used instead of
            // DefaultErrorHandler. The post is addressed by its author and its unchanged
            // timestamp.
            var res = await DataBroker.UpdatePostAsync(errorHandler ?? DefaultErrorHandler,
                Author.Username, reqPostModel.Timestamp, reqPostModel, ctoken);

            if (res.Succeeded)
            {
                // The edit time is set locally rather than read back from the server. Attachments
                // are rebuilt before the blanket property notification.
                postModel.UpdateLastEditedToNow();
                postModel.Title = reqPostModel.Title;
                postModel.Message = reqPostModel.Message;
                postModel.Attachments = reqPostModel.Attachments;
                postModel.TargetType = reqPostModel.TargetType;
                PostAttachmentsUpdated();
                OnAllPropertiesChanged();
                return true;
            }

            return false;
        }

        // Toggle like.
        async public Task<bool> ToggleLikeAsync(CancellationToken ctoken)
        {
            // Adds or removes the favorite depending on the current flag. For example, a post that
            // is not a favorite and has 3 bookmarks calls add; IsFav then becomes true and the
            // count becomes 4. On failure, neither value changes.
            var res = IsFav ? 
                await DataBroker.RemoveFavoriteAsync(DefaultErrorHandler, Author.Username, postModel.Timestamp, ctoken) :
                await DataBroker.AddFavoriteAsync(DefaultErrorHandler, Author.Username, postModel.Timestamp, ctoken);

            if (res.Succeeded)
            {
                IsFav = !IsFav;
                postModel.BookmarkCount = IsFav ? FavCount + 1 : FavCount - 1;
                OnPropertyChanged(nameof(FavCount));
                return true;
            }

            return false;
        }

        // UpVote
        public async Task<bool> UpVoteAsync(CancellationToken ctoken)
        {
            // Return if already upvoted
            if (UserVote > 0)
                return true;

            // This is captured before the call, so switching from a down vote to an up vote also
            // takes back the down vote. For example, 2 up, 1 down and an existing down vote by the
            // user become 3 up, 0 down, total 3.
            bool userHadDownVoted = UserVote < 0;

            var res = await DataBroker.UpVoteAsync(DefaultErrorHandler,
                Author.Username, postModel.Timestamp, ctoken);

            if (res.Succeeded)
            {
                UserVote = 1;
                ++postModel.UpCount;
                if (userHadDownVoted) --postModel.DownCount;
                OnPropertyChanged("UserVote");
                OnPropertyChanged("UpVoteCount");
                OnPropertyChanged("TotalVoteCount");
                OnPropertyChanged("UserHasUpvoted");
                OnPropertyChanged("UserHasDownVoted");
                return true;
            }

            return false;
        }

        // DownVote
        public async Task<bool> DownVoteAsync(CancellationToken ctoken)
        {
            // Return if already downvoted
            if (UserVote < 0)
                return true;

            // This mirrors UpVoteAsync. For example, 2 up, 1 down and an existing up vote by the
            // user become 1 up, 2 down.
            bool userHadUpVoted = UserVote > 0;

            var res = await DataBroker.DownVoteAsync(DefaultErrorHandler,
                Author.Username, postModel.Timestamp, ctoken);

            if (res.Succeeded)
            {
                UserVote = -1;
                ++postModel.DownCount;
                if (userHadUpVoted) --postModel.UpCount;
                OnPropertyChanged("UserVote");
                OnPropertyChanged("UpVoteCount");
                OnPropertyChanged("TotalVoteCount");
                OnPropertyChanged("UserHasUpvoted");
                OnPropertyChanged("UserHasDownVoted");
                return true;
            }

            return false;
        }
        #endregion

        // Util
        public override string ToString() => postModel.ToString();

        /// <summary>
        /// Equality and the hash code both defer to the post model, so two view models over equal
        /// post models compare equal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as PostViewModel);

        public bool Equals(PostViewModel other) => postModel.Equals(other.postModel);

        public override int GetHashCode() => postModel.GetHashCode();

        /// <summary>
        /// Loads the post this one replies to, using the reply-to author and timestamp, and wraps
        /// it in a new view model. SetPostAsync also loads that post's replies and viewer state.
        /// Returns null when the fetch fails.
        /// </summary>
        public async Task<PostViewModel> GetQuestionFromAnswerAsync(CancellationToken ctoken)
        {
            DataResult<Post> res = await DataBroker.GetPostAsync(DefaultErrorHandler,
               ReplyToPostUsername, ReplyToPostTimestamp, AppContext.CurrentUserUsername,
               ctoken);
            if (!res.Succeeded) return null;

            PostViewModel postVm = new PostViewModel();
            await postVm.SetPostAsync(res.Data, ctoken);

            return postVm;
        }

        /// <summary>
        /// This shows the current ErrorSummary, for example the deleted-post text set by
        /// PostDeletedErrorHandler.
        /// </summary>
        public string ContentReportErrorMessage => ErrorSummary;

        public async Task<bool> ReportContentAsync(ContentReportViewModel reportVm, 
            CancellationToken ctoken)
        {
            var res = await DataBroker.ReportContentAsync(
                DefaultErrorHandler, reportVm.ContentReport, ctoken);

            return res.Succeeded;
        }

        /// <summary>
        /// A report names the post by its author and timestamp, the same key the broker calls use.
        /// </summary>
        public ContentReportViewModel GenerateContentReportViewModel() => 
            new ContentReportViewModel(ContentReportViewModel.CR_TYPE_POST,
                Author.Username, Author.DisplayName, Timestamp);
    }
}
