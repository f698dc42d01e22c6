/*
 * Maps view-model values to Android view states, strings and images for MvvmLight bindings, and
 * loads images into ImageViews with Glide. The converters are pure functions. Most map a bool, a
 * nullable value, a number or a string to Visible, Gone or Invisible; Gone takes no layout space,
 * while Invisible keeps it. The image helpers check their inputs first, then build one Glide
 * request with optional transforms, fallback and request headers, and start it with Into.
 * DetatchAndClear relies on the ForEach extension in Extensions.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Model;
using Com.Bumptech.Glide.Request;
using Talratix.Droid;
using Talratix.Droid.Utils;
using GalaSoft.MvvmLight.Helpers;
using RestSharp;
using System.Collections.Generic;

namespace Talratix.Droid
{
    internal static class BindingHelpers
    {
        #region Converters

        public static ViewStates ConvertBoolToViewState(bool visible)
        {
            return visible ? ViewStates.Visible : ViewStates.Gone;
        }

        public static ViewStates InverseConvertBoolToViewState(bool visible)
        {
            return visible ? ViewStates.Gone : ViewStates.Visible;
        }

        public static ViewStates ConvertBoolToVisibleViewState(bool visible)
        {
            return visible ? ViewStates.Visible : ViewStates.Invisible;
        }

        public static ViewStates InverseConvertBoolToVisibleViewState(bool visible)
        {
            return visible ? ViewStates.Invisible : ViewStates.Visible;
        }

        /// <summary>
        /// A null value counts as false, so the view is Gone; the inverse below shows the view for
        /// null.
        /// </summary>
        public static ViewStates ConvertNullableBoolToViewState(bool? b)
        {
            if (b.HasValue)
            {
                return b.Value ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                return ViewStates.Gone;
            }
        }

        public static ViewStates InverseConvertNullableBoolToViewState(bool? b)
        {
            if (b.HasValue)
            {
                return b.Value ? ViewStates.Gone : ViewStates.Visible;
            }
            else
            {
                return ViewStates.Visible;
            }
        }

        public static bool ConvertNullableBoolToBool(bool? b)
        {
            return b ?? false;
        }

        /// <summary>
        /// The result always has a value; it never returns null.
        /// </summary>
        public static bool? ConvertBoolToNullableBool(bool b)
        {
            return (bool?)b;
        }

        
        #endregion
     

        internal static ViewStates EmptyStringVisibilityToggle(string arg)
        {
            return string.IsNullOrWhiteSpace(arg) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Zero means no time and gives an empty string rather than a formatted timestamp.
        /// ConvertLongTimeToVisibility uses the same zero test to hide the view.
        /// </summary>
        internal static string ConvertLongToTime(long arg)
        {
            if(arg == 0)
            {
                return string.Empty;
            }

            return Util.GenerateTimestampString(arg);
        }

        internal static ViewStates ConvertLongTimeToVisibility(long arg)
        {
            return (arg==0) ? ViewStates.Gone : ViewStates.Visible;
        }

        internal static string ConvertIntToString(int arg)
        {
            return arg.ToString();
        }

        internal static string ConvertLongToString(long arg)
        {
            return arg.ToString();
        }

        /// <summary>
        /// Uses the default ToString of the double under the current culture, so 12.5 gives
        /// "12.5%", or "12,5%" where the comma is the decimal separator.
        /// </summary>
        internal static string ConvertDoubleToPercentString(double arg)
        {
            return $"{ arg}%";
        }

        internal static ViewStates VisibleIfNull(object arg)
        {
            return arg == null ? ViewStates.Visible : ViewStates.Gone;
        }

        internal static ViewStates VisibleIfZero(int arg)
        {
            return arg == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        internal static ViewStates VisibleIfZero(long arg)
        {
            return arg == 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        internal static ViewStates VisibleIfNotZero(long arg)
        {
            return arg == 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        internal static ViewStates VisibleIfNotZero(int arg)
        {
            return arg == 0 ? ViewStates.Gone : ViewStates.Visible;
        }

        internal static ViewStates VisibleIfNotNull(object arg)
        {
            return arg == null ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Behaves like the object overload above: a bool? with no value is Gone, and both true and
        /// false are Visible.
        /// </summary>
        internal static ViewStates VisibleIfNotNull(bool? arg)
        {
            return arg == null ? ViewStates.Gone : ViewStates.Visible;
        }

        public static Java.Lang.ICharSequence ConvertTextToRichText(string text)
        {
            // Compact mode separates block-level HTML elements with single line breaks instead of
            // blank lines.
            return UiUtil.FromHtml(text, FromHtmlOptions.ModeCompact);
        }

        internal static void ApplyLocalVideoThumbnail(this ImageView icon, Android.Content.Context context, Android.Net.Uri videoUri, ITransformation[] bitmapTransforms = null)
        {
            // A missing context, view or URI ends the call without loading anything or changing
            // the view.
            if(context == null || icon == null || videoUri == null)
            {
                return;
            }

            // Glide decodes a frame from the local video. Thumbnail(1f) also requests a thumbnail
            // at full size, which shows while the main load runs.
            RequestBuilder glideLink = Glide.With(context).Load(videoUri).Thumbnail(1f);
            if (bitmapTransforms != null)
            {
                // The transforms are applied together to the loaded bitmap only when some are
                // given.
                RequestOptions requestoptions = new RequestOptions();
                requestoptions.Transforms(bitmapTransforms);
                glideLink.Apply(requestoptions);
            }

            glideLink.Into(icon);
        }

        internal static void ApplyIconUrl(Android.Content.Context context, ImageView icon, string iconUrl, ITransformation[] bitmapTransforms = null, int fallbackResourceId = 0)
        {
            if (context == null || icon == null)
            {
                return;
            }

            // With no URL, Glide is not called at all. The fallback resource is set directly, and
            // 0 means none, because 0 is never a valid Android resource id. With neither, the view
            // keeps its current image.
            if (string.IsNullOrEmpty(iconUrl))
            {
                if(fallbackResourceId != 0)
                {
                    icon.SetImageResource(fallbackResourceId);
                }
                return;
            }

            // Util.GetLocalUrl turns the given URL into the address requested. The platform user
            // agent is sent as a header with each request.
            GlideUrl glideUrl = new GlideUrl(Util.GetLocalUrl(iconUrl),
                new LazyHeaders.Builder()
                    .AddHeader("User-Agent", AppContext.PlatformApp.GetUserAgent())
                    .Build());

            RequestBuilder glideLink = Glide.With(context).Load(glideUrl);
            RequestOptions requestoptions = new RequestOptions();

            if (bitmapTransforms != null)
            {
                requestoptions.Transforms(bitmapTransforms);
            }
            // The fallback is also passed to Glide so it can use it for this request.
            if(fallbackResourceId != 0)
            {
                requestoptions.Fallback(fallbackResourceId);
            }

            glideLink.Apply(requestoptions).Into(icon);
        }

        /// <summary>
        /// Extension form that only reorders the arguments so the call can start from the
        /// ImageView.
        /// </summary>
        internal static void ApplyIconUrl(this ImageView icon, Android.Content.Context context, string iconUrl, ITransformation[] bitmapTransforms = null, int fallbackResourceId = 0)
        {
            ApplyIconUrl(context, icon, iconUrl, bitmapTransforms, fallbackResourceId);
        }

        /// <summary>
        /// Instance form of ApplyIconUrl for callers that hold a context rather than pass one.
        /// </summary>
        internal class ImageBindingAdapter
        {
            private readonly Android.Content.Context _context;

            public ImageBindingAdapter(Android.Content.Context context)
            {
                _context = context;
            }

            /// <summary>
            /// Passes no transforms and no fallback, so an empty URL leaves the image unchanged.
            /// </summary>
            public void ApplyIconUrl(ImageView icon, string iconUrl)
            {
                BindingHelpers.ApplyIconUrl(_context, icon, iconUrl);
            }
        }

        /// <summary>
        /// Each binding is detached first so it stops syncing its source and target. The list is
        /// then emptied so it can be filled again; clearing first would lose the references needed
        /// to detach.
        /// </summary>
        public static void DetatchAndClear(this IList<Binding> bindings)
        {
            bindings.ForEach(binding => binding.Detach());
            bindings.Clear();
        }
    }
}
