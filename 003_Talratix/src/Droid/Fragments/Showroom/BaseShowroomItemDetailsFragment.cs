/*
 * Shared base for showroom item detail screens. It keeps the item's view model, offers a
 * share-link operation, refreshes the reviews on resume and handles the write-review and bookmark
 * buttons, both of which require a logged-in user. It also holds the media gallery callbacks.
 * There the MediaType of each MediaItem drives the view type chosen for a cell, the layout
 * inflated for it, how it is bound and what a tap on it does. Photos open in an image dialog;
 * videos open their URL through an external view intent.
 */
using System;
using System.Collections.Immutable;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Showroom.Dialogs;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Com.Bumptech.Glide.Load;
using Uri = Android.Net.Uri;

namespace Talratix.Droid.Fragments.Showroom
{
    internal abstract partial class BaseShowroomItemDetailsFragment : BaseShowroomChildFragment
    {
        /// <summary>
        /// Shared by every BookmarkClicked call, so overlapping taps all pass through the same
        /// WithoutReentrancyAsync guard.
        /// </summary>
        private readonly ReentrancyGuard _bookmarkGuard = new ReentrancyGuard();

        private ReviewsView _reviewsView;

        protected ShowroomItemDetailViewModel ItemViewModel;
        protected abstract ShowroomFlagItemFragment FlagFragment { get; }
        protected virtual bool HasAuthorView { get { return true; } }

        protected override ImmutableList<IOperation> Operations
        {
            get
            {
                // Built on first access and cached, so the list and its DetailsShareALinkOperation
                // are created once per fragment; ItemViewModel must already be set by then.
                return _operationList ??
                       (_operationList =
                            ImmutableList.Create<IOperation>(new DetailsShareALinkOperation(ItemViewModel)));
            }
        }

        protected override bool ShyHeaderEnabled => true;

        public override void OnResume()
        {
            base.OnResume();

            ItemViewModel.ClearError();

            // Reviews are refreshed only once the item's view model has loaded, and the refresh is
            // not awaited.
            if (IsViewModelInitialized(ItemViewModel))
            {
                _reviewsView.Refresh(true).FireAndForget();
            }
        }

        private void MediaBindViewHolder(CachingViewHolder holder, MediaItem mediaItem, int position)
        {
            // A new listener is set on each bind, so a recycled cell always opens the media item
            // it currently shows.
            holder.FindCachedViewById<ViewGroup>(Resource.Id.mediaItem).SetOnClickListener(new MediaItemOnClickListener(Context, FragmentManager, mediaItem));

            switch (mediaItem.Type)
            {
                case MediaType.Photo:
                    var imageView = holder.FindCachedViewById<ImageView>(Resource.Id.image);
                    BindingHelpers.ApplyIconUrl(Context, imageView, mediaItem.Url);
                    break;
                case MediaType.Video:
                    var videoView = holder.FindCachedViewById<ImageView>(Resource.Id.videoResource);
                    var url = mediaItem.Url.Replace("www.youtube.com/watch?v=", "img.youtube.com/vi/") + "/0.jpg";
                    BindingHelpers.ApplyIconUrl(Context, videoView, url);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private CachingViewHolder CreateMediaItemHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(Context);

            View view;
            // viewType comes from GetMediaItemViewType, which returns the MediaType as an int, so
            // the cast recovers the same photo or video kind and picks the matching cell layout.
            switch ((MediaType) viewType)
            {
                case MediaType.Photo:
                    view = inflater.Inflate(Resource.Layout.ScreenshotCell, parent, false);
                    break;
                case MediaType.Video:
                    view = inflater.Inflate(Resource.Layout.VideoCell, parent, false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(view);
        }

        private int GetMediaItemViewType(int position, MediaItem mediaItem) => (int) mediaItem.Type;

        private void WriteReviewClicked(object sender, EventArgs e)
        {
            // Logged-out users get the login-required dialog instead of the compose screen.
            if (AppContext.UserLoggedIn)
            {
                FragmentController.LaunchFragment(
                    WriteReviewFragment.NewInstance(ItemViewModel.PostListViewModel));
            }
            else
            {
                ActionDisabledUntilLoginDialog.Show(Context);
            }
        }

        /// <summary>
        /// async void because it is an event handler; the toggle itself runs through
        /// _bookmarkGuard.
        /// </summary>
        private async void BookmarkClicked(object sender, EventArgs e)
        {
            if (AppContext.UserLoggedIn)
            {
                await _bookmarkGuard.WithoutReentrancyAsync(async () =>
                {
                    await ItemViewModel.ToggleBookmarkAsync(CancellationToken);
                });
            }
            else
            {
                ActionDisabledUntilLoginDialog.Show(Context);
            }
        }

        private class MediaItem
        {
            public MediaItem(string url, MediaType type)
            {
                Url = url;
                Type = type;
            }

            public string Url { get; }
            public MediaType Type { get; }
        }

        private enum MediaType
        {
            Photo,
            Video
        }

        /// <summary>
        /// Derives from Java.Lang.Object because a listener handed to SetOnClickListener needs a
        /// Java peer on Android.
        /// </summary>
        private class MediaItemOnClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly Context _context;
            private readonly FragmentManager _fragmentManager;
            private readonly MediaItem _item;

            public MediaItemOnClickListener(Context context, FragmentManager fragmentManager, MediaItem item)
            {
                _context = context;
                _fragmentManager = fragmentManager;
                _item = item;
            }

            public void OnClick(View v)
            {
                switch (_item.Type)
                {
                    case MediaType.Photo:
                        new ImageDialogFragment(_item.Url).Show(_fragmentManager, "ImageDialogFragment");
                        break;
                    case MediaType.Video:
                        // Videos are handed to whatever app handles ACTION_VIEW for the URL.
                        var intent = new Intent(Intent.ActionView, Uri.Parse(_item.Url));
                        _context.StartActivity(intent);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
