/*
 * Shows a list of review posts from a PostListViewModel inside an inflated layout, either as a
 * short preview with a "view all" button or as an endless list that loads more items while the
 * user scrolls. SetReviews stores the model, the mode, the title flag and the cancellation token,
 * then rebuilds the adapter. Refresh calls SetReviews again with those stored values, optionally
 * after refetching. Each row is bound through BindViewHolder, which attaches click listeners. The
 * nested listener classes open fragments, show login-required dialogs, vote, or confirm and run
 * DeleteReview, which refreshes the list after a successful delete.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using GalaSoft.MvvmLight.Helpers;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using Talratix.Droid.Fragments.Dialog;

namespace Talratix.Droid.Views
{
    partial class ReviewsView : FrameLayout
    {
        /// <summary>
        /// Set by every SetReviews call, including to null; Refresh, the scroll callback and the
        /// click handlers all read it from here.
        /// </summary>
        protected PostListViewModel ViewModel;
        readonly TextView _titleText;
        readonly TextView _noReviewsText;
        readonly RecyclerView _reviewListView;
        readonly LinearLayout _viewAllLL;
        readonly Button _viewAllBtn;
        /// <summary>
        /// One guard for the whole view, so every delete started from any row goes through the same
        /// guard.
        /// </summary>
        readonly ReentrancyGuard _deleteGuard = new ReentrancyGuard();
        /// <summary>
        /// These settings are kept so Refresh can call SetReviews again with the same mode, title
        /// flag and token.
        /// </summary>
        bool _endlessScrolling;
        bool _showItemTitleAboveReview;
        CancellationToken _cancellationToken;
        /// <summary>
        /// Kept so AddEndlessScrollListener can remove the listener it added before.
        /// </summary>
        Common.LinearLayoutEndlessRecyclerViewScrollListener _endlessScrollListener;

        public string Title
        {
            set
            {
                _titleText.Text = value;
            }
        }

        /// <summary>
        /// Inflates view_reviews into this FrameLayout, looks up its child views and sets up the
        /// "view all" click handler once; no data is shown until SetReviews is called.
        /// </summary>
        public ReviewsView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            LayoutInflater.FromContext(context).Inflate(Resource.Layout.view_reviews, this);
            _titleText = FindViewById<TextView>(Resource.Id.titleText);
            _noReviewsText = FindViewById<TextView>(Resource.Id.no_reviews_text);
            _viewAllLL = FindViewById<LinearLayout>(Resource.Id.view_all_holder);
            _viewAllBtn = FindViewById<Button>(Resource.Id.view_all_reviews_btn);
            _reviewListView = FindViewById<RecyclerView>(Resource.Id.reviews_list);
            // The layout manager is set only here; SetReviews only swaps the adapter, and the
            // endless listener reads this manager back.
            _reviewListView.SetLayoutManager(new LinearLayoutManager(Context));
            _viewAllBtn.Click += ViewAllReviewsClicked;
        }

        /// <summary>
        /// Preview mode reads ViewModel.Comments and endless mode reads ViewModel.Posts, so the two
        /// modes may show different collections from the same model.
        /// </summary>
        ObservableCollection<PostViewModel> GetPosts(bool endlessScrolling)
        {
            if (!endlessScrolling)
                return ViewModel.Comments;
            return ViewModel.Posts;
        }

        /// <summary>
        /// Can be called again at any time, as Refresh does, and each call puts a new adapter on
        /// the list.
        /// </summary>
        public void SetReviews(PostListViewModel viewModel, CancellationToken ctoken, bool endlessScrolling = false, bool showItemTitleAboveReview = false)
        {
            ViewModel = viewModel;
            _endlessScrolling = endlessScrolling;
            _showItemTitleAboveReview = showItemTitleAboveReview;
            _cancellationToken = ctoken;

            // The fields are overwritten before this check, so a null model clears ViewModel but
            // leaves the current adapter and visibility as they were.
            if (viewModel == null)
                return;

            // Invalidate makes the RecyclerView redraw with the new adapter.
            _reviewListView.SetAdapter(GetAdapter(endlessScrolling));
            _reviewListView.Invalidate();
            if (endlessScrolling)
            {
                // Each endless-mode call replaces the previous scroll listener, so only one
                // listener fetches more items.
                AddEndlessScrollListener();
                _viewAllLL.Hide();
                _noReviewsText.Hide();
            }
            else
            {
                // The button shows only when there is at least one item and more exist, e.g. 3
                // comments with HasMoreReviews true gives Visible, while 0 comments gives Gone
                // whatever HasMoreReviews is.
                _viewAllBtn.Visibility = GetPosts(endlessScrolling).Count > 0 && ViewModel.HasMoreReviews ? ViewStates.Visible : ViewStates.Gone;
                // The label shows TotalCount, the full number of reviews, not only the ones in the
                // preview.
                _viewAllBtn.Text = I18N.Format(I18N.RpcViewAllReviewsButtonAndroid, ViewModel.TotalCount);
                // The "no reviews" text is the opposite of the item check above: it is Visible
                // only when the collection is empty.
                _noReviewsText.Visibility = GetPosts(endlessScrolling).Count > 0 ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        /// <summary>
        /// With refetch the model reloads its posts first (the second argument is true); either way
        /// SetReviews rebuilds the adapter with the stored mode and flags.
        /// </summary>
        public async Task Refresh(bool refetch = false)
        {
            if (refetch)
                await ViewModel.FetchPostsAsync(_cancellationToken, true);

            SetReviews(ViewModel, _cancellationToken, _endlessScrolling, _showItemTitleAboveReview);
        }

        /// <summary>
        /// Each row gets its own delete listener bound to this view and the row's review, and a
        /// whole-card listener that opens the post detail.
        /// </summary>
        protected void BindViewHolder(CachingViewHolder holder, PostViewModel review, int position)
        {
            BindView(holder.ItemView, review, new DeleteReviewClickListener(this, review), _cancellationToken, false, _showItemTitleAboveReview);
            holder.ItemView.SetOnClickListener(new FullCardClickListener(Context, review, _showItemTitleAboveReview));
        }

        /// <summary>
        /// Marks the user's current vote in bold and writes the helpful/total line; the vote
        /// listener calls it again after each vote to redraw.
        /// </summary>
        public static void UpdateUsefulText(PostViewModel review, TextView usefulText, TextView usefulYesText, TextView usefulNoText)
        {
            if (review.UserHasUpvoted)
            {
                usefulYesText.SetTypeface(usefulYesText.Typeface, TypefaceStyle.Bold);
                // A normal-style typeface is created from the current one so that the bold of the
                // other label is dropped.
                usefulNoText.SetTypeface(Typeface.Create(usefulNoText.Typeface, TypefaceStyle.Normal), TypefaceStyle.Normal);
            }
            else
            {
                usefulYesText.SetTypeface(Typeface.Create(usefulYesText.Typeface, TypefaceStyle.Normal), TypefaceStyle.Normal);
            }
            // This check runs after the upvote check, so if both flags were set, the downvote
            // styling would be the one left on screen.
            if (review.UserHasDownVoted)
            {
                usefulNoText.SetTypeface(usefulYesText.Typeface, TypefaceStyle.Bold);
                usefulYesText.SetTypeface(Typeface.Create(usefulYesText.Typeface, TypefaceStyle.Normal), TypefaceStyle.Normal);
            }
            else
            {
                usefulNoText.SetTypeface(Typeface.Create(usefulNoText.Typeface, TypefaceStyle.Normal), TypefaceStyle.Normal);
            }

            // Two formatted phrases joined by a space, e.g. UpVoteCount 4 and TotalVoteCount 6
            // give the helpful phrase with 4, a space, then the total phrase with 6.
            usefulText.Text = I18N.Format(I18N.PstUsersFoundThisHelpful, review.UpVoteCount) + " " + I18N.Format(I18N.PstTotalUserVotes, review.TotalVoteCount);
        }


        /// <summary>
        /// Opens the full review list fragment, passing the model's DefName, PreviewCount and
        /// PostListType along with the title flag; nothing happens if Context is not an
        /// IFragmentController.
        /// </summary>
        void ViewAllReviewsClicked(object sender, EventArgs e)
        {
            var fragment = FullReviewListFragment.NewInstance(ViewModel.DefName, ViewModel.PreviewCount, ViewModel.PostListType, _showItemTitleAboveReview);
            (Context as IFragmentController)?.LaunchFragment(fragment);
        }

        void AddEndlessScrollListener()
        {
            if (_endlessScrollListener != null)
                _reviewListView.RemoveOnScrollListener(_endlessScrollListener);
            var listener = new Common.LinearLayoutEndlessRecyclerViewScrollListener(
                _reviewListView.GetLayoutManager() as LinearLayoutManager,
                async () =>
                {
                    // The callback loads the next page only while a model is set.
                    if (ViewModel != null)
                        await ViewModel.FetchMoreItemsAsync(_cancellationToken);

                    // The adapter is told to redraw even if no model was set.
                    _reviewListView?.GetAdapter()?.NotifyDataSetChanged();
                });
            _endlessScrollListener = listener;
            _reviewListView.AddOnScrollListener(listener);
        }

        /// <summary>
        /// Opens the edit screen for a single review.
        /// </summary>
        internal class EditReviewClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly Context _context;
            readonly PostViewModel _review;

            public EditReviewClickListener(Context context, PostViewModel review)
            {
                _context = context;
                _review = review;
            }

            public void OnClick(Android.Views.View v)
            {
                var fragment = EditReviewFragment.NewInstance(_review);
                (_context as IFragmentController)?.LaunchFragment(fragment);
            }
        }

        /// <summary>
        /// Asks for confirmation before deleting; only the positive button starts DeleteReview on
        /// the owning view.
        /// </summary>
        internal class DeleteReviewClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly ReviewsView _reviewsView;
            readonly PostViewModel _review;

            public DeleteReviewClickListener(ReviewsView reviewsView, PostViewModel review)
            {
                _reviewsView = reviewsView;
                _review = review;
            }

            public void OnClick(Android.Views.View v)
            {
                // The negative button has an empty handler, so it only closes the dialog.
                new AlertDialog.Builder(_reviewsView.Context)
                    .SetTitle(I18N.String(I18N.PvmDeleteThisPost))
                    .SetMessage(_review.DeletePostMessage)
                    .SetPositiveButton(I18N.String(I18N.PdRemove), async (obj, e) =>
                    {
                        await _reviewsView.DeleteReview(_review);
                    })
                    .SetNegativeButton(I18N.String(I18N.PdCancel), (obj, e) => { })
                    .Show();
            }
        }

        /// <summary>
        /// Runs the delete behind a fullscreen progress dialog. A snackbar then reports the result:
        /// on success it shows the deleted message and reloads the list, and on failure it shows
        /// the review's ErrorSummary.
        /// </summary>
        async Task DeleteReview(PostViewModel review)
        {
            await Util.WithoutReentrancyAsync(_deleteGuard, async () =>
            {
                // The dialog is built with the view's token, and the delete runs with the dialog's
                // own token, so cancelling the dialog cancels that token.
                var dialog = new FullscreenProgressDialog<bool>(Context, _cancellationToken);
                bool result = await dialog.Show(review.DeletePostAsync(dialog.CancellationToken));
                // Null when Context is not an ICoordinatorBasedActivity; that value is then passed
                // to BuildSnackbar.
                var layout = (Context as ICoordinatorBasedActivity)?.GetBaseLayout();
                if (result)
                {
                    BaseFragment.BuildSnackbar(layout, I18N.String(I18N.PdtPostDeleted), Snackbar.LengthShort).Show();
                    // Refresh is called without refetch, so it rebinds the model's current
                    // collections and is not awaited.
                    Refresh().FireAndForget();

                }
                else
                {
                    BaseFragment.BuildSnackbar(layout, review.ErrorSummary, Snackbar.LengthShort).Show();
                }
            });
        }

        /// <summary>
        /// Sends an upvote or downvote for one review, then restyles the three text views it was
        /// given.
        /// </summary>
        internal class VoteReviewClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly bool _isUpvote;
            readonly PostViewModel _review;
            readonly TextView _usefulText;
            readonly TextView _usefulYesText;
            readonly TextView _usefulNoText;
            readonly CancellationToken _cancellationToken;

            public VoteReviewClickListener(bool isUpvote, PostViewModel review, TextView usefulText, TextView usefulYesText, TextView usefulNoText, CancellationToken ctoken)
            {
                _isUpvote = isUpvote;
                _review = review;
                _usefulText = usefulText;
                _usefulYesText = usefulYesText;
                _usefulNoText = usefulNoText;
                _cancellationToken = ctoken;
            }

            /// <summary>
            /// async void because OnClick must return void.
            /// </summary>
            public async void OnClick(Android.Views.View v)
            {
                if (AppContext.UserLoggedIn)
                {
                    if (_isUpvote)
                        await _review.UpVoteAsync(_cancellationToken);
                    else
                        await _review.DownVoteAsync(_cancellationToken);
                    // Runs only after the vote task finishes, so the bold state and counts come
                    // from the updated review.
                    UpdateUsefulText(_review, _usefulText, _usefulYesText, _usefulNoText);
                }
                else
                {
                    ActionDisabledUntilLoginDialog.Show(_usefulText.Context);
                }
            }
        }

        /// <summary>
        /// Opens the flag screen for a review for logged-in users; other users get the
        /// login-required dialog.
        /// </summary>
        internal class FlagReviewClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly Context _context;
            readonly PostViewModel _review;

            public FlagReviewClickListener(Context context, PostViewModel review)
            {
                _context = context;
                _review = review;
            }

            public void OnClick(Android.Views.View v)
            {
                if (AppContext.UserLoggedIn)
                {

                    (_context as IFragmentController)?.LaunchFragment(ShowroomFlagPostFragment.NewInstance(_review), "ShowroomFlagPostFragment");
                }
                else
                {
                    ActionDisabledUntilLoginDialog.Show(_context);
                }
            }
        }

        /// <summary>
        /// Opens the detail page of the item a review belongs to, chosen by the review's
        /// TargetType, and only for logged-in users.
        /// </summary>
        internal class ItemTitleClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly Context _context;
            readonly PostViewModel _review;

            public ItemTitleClickListener(Context context, PostViewModel review)
            {
                _context = context;
                _review = review;
            }

            public void OnClick(Android.Views.View v)
            {
                if (AppContext.UserLoggedIn)
                {
                    // Only "app", "device" and "softDevice" lead somewhere; any other value raises
                    // DebugAlert.Fail and nothing opens.
                    switch (_review.TargetType)
                    {
                        case "app":
                            (_context as IFragmentController)?.LaunchFragment(StoreAppDetailFragment.NewInstance(_review.DefName), "StoreAppDetailFragment");
                            break;
                        case "device":
                        case "softDevice":
                            (_context as IFragmentController)?.LaunchFragment(StoreDeviceDetailFragment.NewInstance(_review.DefName, "production"), "StoreAppDetailFragment");
                            break;
                        default:
                            DebugAlert.Fail("Unknown post target type", _review.TargetType);
                            break;
                    }
                }
                else
                {
                    ActionDisabledUntilLoginDialog.Show(_context);
                }
            }
        }

        /// <summary>
        /// Either starts a reply or opens the thread, depending on the review's page and reply
        /// count.
        /// </summary>
        internal class CommentOnReviewClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly Context _context;
            readonly PostViewModel _review;
            readonly bool _showItemTitle;

            public CommentOnReviewClickListener(Context context, PostViewModel review, bool showItemTitle)
            {
                _context = context;
                _review = review;
                _showItemTitle = showItemTitle;
            }

            public void OnClick(Android.Views.View v)
            {
                // On the review's own page, or when it has no replies, the click starts writing a
                // reply, which needs a login; otherwise it opens the thread, which does not.
                if (_review.IsOnOwnPage || _review.ReplyCount == 0)
                {
                    if (AppContext.UserLoggedIn)
                    {
                        (_context as IFragmentController)?.LaunchFragment(WriteReviewFragment.NewInstance(_review), "StoreDeviceDetailFragment");
                    }
                    else
                    {
                        ActionDisabledUntilLoginDialog.Show(_context);
                    }
                }
                else
                {
                    var fragment = ShowroomPostDetailFragment.NewInstance(_review, _showItemTitle);
                    (_context as IFragmentController)?.LaunchFragment(fragment, "StoreDeviceDetailFragment");
                }
            }
        }

        /// <summary>
        /// Opens the post detail when the card is tapped, but only for reviews that have replies;
        /// for others the tap does nothing.
        /// </summary>
        internal class FullCardClickListener : Java.Lang.Object, IOnClickListener
        {
            readonly Context _context;
            readonly PostViewModel _review;
            readonly bool _showItemTitle;

            public FullCardClickListener(Context context, PostViewModel review, bool showItemTitle)
            {
                _context = context;
                _review = review;
                _showItemTitle = showItemTitle;
            }

            public void OnClick(Android.Views.View v)
            {
                if (_review.ReplyCount != 0)
                {
                    var fragment = ShowroomPostDetailFragment.NewInstance(_review, _showItemTitle);
                    (_context as IFragmentController)?.LaunchFragment(fragment, "StoreDeviceDetailFragment");
                }
            }
        }

        /// <summary>
        /// Static so other adapters can use it; it loads the image URL into the row's image_item
        /// view.
        /// </summary>
        public static void BindImagesViewHolder(CachingViewHolder holder, ImageViewModel image, int position)
        {
            var imageView = holder.FindCachedViewById<ImageView>(Resource.Id.image_item);
            BindingHelpers.ApplyIconUrl(holder.ItemView.Context, imageView, image.URL);
        }
    }
}
