/*
 * Shows an item's images and video thumbnails at full size. The two URL lists travel in the
 * fragment arguments and are read back in OnCreate. Per-row bind methods load a photo, or a
 * thumbnail derived from a video URL, into an image view. Tapping a photo opens it in an
 * ImageDialogFragment, and tapping a video hands its URL to any app that can view it.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using GalaSoft.MvvmLight.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Android.Content;
using Android.Net;

namespace Talratix.Droid.Fragments.Showroom
{
    /// <summary>
    /// Fragment to show the full size list of media (e.g. images and videos)
    /// </summary>
    internal class FullMediaListFragment : BaseShowroomChildFragment
    {
        public const string TAG = "FullMediaListFragment";
        public const string ImageUrlArrayKey = "ImageUrlArrayKey";
        public const string VideoUrlArrayKey = "VideoUrlArrayKey";

        /// <summary>
        /// Read from the arguments in OnCreate, so these are null until then.
        /// </summary>
        private IList<string> _imageUrlArray;
        private IList<string> _videoUrlArray;

        public static FullMediaListFragment NewInstance(
            ObservableCollection<string> imageUrlArray,
            ObservableCollection<string> videoUrlArray)
        {
            var fillImageViewFragment = new FullMediaListFragment();

            var args = new Bundle();
            // String array lists are used because a Bundle cannot hold the observable collections
            // themselves.
            args.PutStringArrayList(ImageUrlArrayKey, imageUrlArray);
            args.PutStringArrayList(VideoUrlArrayKey, videoUrlArray);
            fillImageViewFragment.Arguments = args;

            return fillImageViewFragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _imageUrlArray = Arguments.GetStringArrayList(ImageUrlArrayKey);
            _videoUrlArray = Arguments.GetStringArrayList(VideoUrlArrayKey);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The title is set after base.OnResume here.
            ActionBarTitle = I18N.String(I18N.ShwMediaPageTitle);
        }

        private void PhotoBindViewHolder(CachingViewHolder holder, string photoUrl, int position)
        {
            var imageView = holder.FindCachedViewById<ImageView>(Resource.Id.ViewFullMediaList);
            BindingHelpers.ApplyIconUrl(Context, imageView, photoUrl);
        }

        private void VideoBindViewHolder(CachingViewHolder holder, string videoUrl, int position)
        {
            var imageView = holder.FindCachedViewById<ImageView>(Resource.Id.ViewImageVideoThumbnail);
            // A URL in the "watch?v=" form becomes the thumbnail host's "/vi/<id>" path, with
            // "/0.jpg" added. A URL in any other form is kept, and only the "/0.jpg" suffix is
            // added.
            var videoUrlThumbnail = videoUrl.Replace("www.youtube.com/watch?v=", "img.youtube.com/vi/") + "/0.jpg";
            BindingHelpers.ApplyIconUrl(Context, imageView, videoUrlThumbnail);
        }

        private void PhotoClicked(string photoUrl)
        {
            var imageDialogFragment = new ImageDialogFragment(photoUrl);
            // The dialog is shown through this fragment's FragmentManager under a fixed tag.
            imageDialogFragment.Show(FragmentManager, "ImageDialogFragment");
        }

        private void VideoClicked(string videoUrl)
        {
            // An implicit ACTION_VIEW intent lets the system choose which app opens the video URL.
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(videoUrl));
            StartActivity(intent);
        }
    }
}
