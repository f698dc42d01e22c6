using System.Linq;

using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;

using Talratix.Droid.Adapters;
using Talratix.Droid.Views;

namespace Talratix.Droid.Fragments.Showroom
{
    internal abstract partial class BaseShowroomItemDetailsFragment
    {
        /// <summary>
        /// Fills what every item page shows: title, icon, author, the photos and videos, the
        /// bookmark, the flag action and the reviews. Subclasses add their own parts after this.
        /// May run more than once, so each handler is removed before it is added.
        /// </summary>
        protected virtual void CreateView(View v)
        {
            v.FindViewById<TextView>(Resource.Id.title).Text = ItemViewModel.Title;
            BindingHelpers.ApplyIconUrl(Context, v.FindViewById<ImageView>(Resource.Id.icon), ItemViewModel.IconUri);

            var authorView = v.FindViewById<UserProfileCardView>(Resource.Id.author_view);
            // Visibility is set in both cases, but the profile is filled only when the card is
            // shown.
            authorView.SetVisibilityToBool(HasAuthorView);
            if (HasAuthorView)
            {
                authorView.SetUserProfile(ItemViewModel);
            }

            // Photos always come before videos. With 2 image URLs and 1 video URL, positions 0 and
            // 1 are photos and position 2 is the video.
            var media = ItemViewModel.ImageUrlArray.Select(url => new MediaItem(url, MediaType.Photo))
                .Concat(ItemViewModel.VideoUrlArray.Select(url => new MediaItem(url, MediaType.Video)))
                .ToList();
            var mediaList = v.FindViewById<RecyclerView>(Resource.Id.media_list);
            mediaList.SetLayoutManager(new LinearLayoutManager(Context, LinearLayoutManager.Horizontal, false));
            // GetMediaItemViewType lets photo and video rows get their own holders from
            // CreateMediaItemHolder.
            mediaList.SetAdapter(new ViewTypeRecyclerAdapter<MediaItem>(media, MediaBindViewHolder, CreateMediaItemHolder, GetMediaItemViewType));
            // Hidden when there are neither photos nor videos.
            mediaList.SetVisibilityToBool(media.Count > 0);

            var bookmarkButton = v.FindViewById<ImageButton>(Resource.Id.bookmark_btn);
            Bindings.Add(this.SetBinding(() => ItemViewModel.IsFavorite, () => bookmarkButton.Selected));
            bookmarkButton.Click -= BookmarkClicked;
            bookmarkButton.Click += BookmarkClicked;

            var flagButton = v.FindViewById<ImageButton>(Resource.Id.flag_button);
            flagButton.Click -= FlagClicked;
            flagButton.Click += FlagClicked;

            _reviewsView = v.FindViewById<ReviewsView>(Resource.Id.ReviewsList);
            _reviewsView.SetReviews(ItemViewModel.PostListViewModel, CancellationToken);

            var writeReviewButton = v.FindViewById<Button>(Resource.Id.write_review_btn);
            writeReviewButton.Click -= WriteReviewClicked;
            writeReviewButton.Click += WriteReviewClicked;
        }

        private void FlagClicked(object sender, System.EventArgs e)
        {
            // Logged-out users get the login-required dialog instead of the flag page.
            if (AppContext.UserLoggedIn)
            {
                FragmentController.LaunchFragment(FlagFragment, nameof(ShowroomFlagItemFragment));
            }
            else
            {
                Dialogs.ActionDisabledUntilLoginDialog.Show(Context);
            }
        }
    }
}
