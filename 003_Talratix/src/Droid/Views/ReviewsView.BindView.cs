using System.Threading;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Talratix.ViewModel;

namespace Talratix.Droid.Views
{
    partial class ReviewsView
    {
        /// <summary>
        /// The list shows the preview comments or, when scrolling endlessly, all posts.
        /// </summary>
        ObservableRecyclerAdapter<PostViewModel, CachingViewHolder> GetAdapter(bool endlessScrolling)
        {
            // Each call builds a new adapter over the collection GetPosts picks.
            return new ObservableRecyclerAdapter<PostViewModel, CachingViewHolder>(GetPosts(endlessScrolling), BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.review_item_layout, parent, false)));
        }

        /// <summary>
        /// Fills one post card (a list row or a post's own page): item title, author, times, text,
        /// votes and the actions the viewer may take. A reply offers no comment button.
        /// </summary>
        public static void BindView(View view, PostViewModel review, IOnClickListener deleteListener, CancellationToken ctoken, bool isReply, bool showItemTitleAboveReview)
        {
            // Static and driven only by the passed view, so the same code fills list rows and a
            // post's own page.
            var context = view.Context;

            var itemTitleLayout = view.FindViewById(Resource.Id.item_title_layout);
            itemTitleLayout.Visibility = BindingHelpers.ConvertBoolToViewState(showItemTitleAboveReview);
            view.FindViewById<TextView>(Resource.Id.item_title_text).Text = review.TargetName;
            // The listener is attached even when the title is hidden; a hidden view receives no
            // clicks.
            itemTitleLayout.SetOnClickListener(new ItemTitleClickListener(context, review));

            // Author may be null. Icon and name are then given null instead of throwing.
            BindingHelpers.ApplyIconUrl(context, view.FindViewById<ImageView>(Resource.Id.author_icon_img), review.Author?.IconUrl);
            view.FindViewById<TextView>(Resource.Id.author_name).Text = review.Author?.DisplayName;
            view.FindViewById<TextView>(Resource.Id.created_timestamp_text).Text = BindingHelpers.ConvertLongToTime(review.Timestamp);
            var editedText = view.FindViewById<TextView>(Resource.Id.edited_timestamp_text);
            editedText.Text = BindingHelpers.ConvertLongToTime(review.LastEditedAt);
            editedText.Visibility = BindingHelpers.ConvertLongTimeToVisibility(review.LastEditedAt);

            var titleText = view.FindViewById<TextView>(Resource.Id.title_txt);
            titleText.Text = review.Title;
            titleText.Visibility = BindingHelpers.ConvertBoolToViewState(review.ShouldHaveTitle);
            view.FindViewById<TextView>(Resource.Id.message_txt).Text = review.Message;
            var reviewTypeText = view.FindViewById<TextView>(Resource.Id.review_type_text);
            reviewTypeText.Text = review.ReviewTypeText;
            reviewTypeText.Visibility = BindingHelpers.ConvertBoolToViewState(review.ShouldShowReviewType);

            var usefulText = view.FindViewById<TextView>(Resource.Id.useful_text);
            var usefulYesText = view.FindViewById<TextView>(Resource.Id.useful_yes_text);
            var usefulNoText = view.FindViewById<TextView>(Resource.Id.useful_no_text);
            // Shows the current vote counts first. Both vote listeners get the same three views so
            // they can refresh them after a vote.
            UpdateUsefulText(review, usefulText, usefulYesText, usefulNoText);
            // A view holds one click listener, so each bind replaces the previous one. A reused
            // row never votes on an older review.
            usefulYesText.SetOnClickListener(new VoteReviewClickListener(true, review, usefulText, usefulYesText, usefulNoText, ctoken));
            usefulNoText.SetOnClickListener(new VoteReviewClickListener(false, review, usefulText, usefulYesText, usefulNoText, ctoken));

            view.FindViewById(Resource.Id.flag_button).SetOnClickListener(new FlagReviewClickListener(context, review));

            var commentsButton = view.FindViewById<Button>(Resource.Id.comments_button);
            commentsButton.Text = review.ReplyCountText;
            // Replies never get a comment button, whatever CanReply says. Top-level posts get one
            // only when replies are allowed.
            commentsButton.Visibility = BindingHelpers.ConvertBoolToViewState(!isReply && review.CanReply);
            // Attached even when hidden, like the other actions.
            commentsButton.SetOnClickListener(new CommentOnReviewClickListener(context, review, showItemTitleAboveReview));

            var editButton = view.FindViewById(Resource.Id.edit_action_img);
            // Edit and delete show only when the view model allows each.
            editButton.Visibility = BindingHelpers.ConvertBoolToViewState(review.CanEdit);
            editButton.SetOnClickListener(new EditReviewClickListener(context, review));
            var deleteButton = view.FindViewById(Resource.Id.delete_action_img);
            deleteButton.Visibility = BindingHelpers.ConvertBoolToViewState(review.CanDelete);
            // The caller supplies the delete listener, so removal is handled by the caller.
            deleteButton.SetOnClickListener(deleteListener);
        }
    }
}
