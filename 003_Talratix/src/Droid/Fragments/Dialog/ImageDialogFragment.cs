/*
 * Dialog that shows one image from a URL inside a WebView, with zoom and without JavaScript. The
 * URL is kept both in a field and in the arguments. OnCreateView reads the field first and falls
 * back to the arguments when the parameterless constructor was used.
 */
using Android.Webkit;
using Android.Views;
using Android.Widget;
using static Talratix.Droid.Extensions;
using Talratix.Droid.Fragments.Dialog.Abstract;

namespace Talratix.Droid.Fragments.Dialog
{
    internal class ImageDialogFragment : BaseDialogFragment
    {
        public const string TAG = nameof(ImageDialogFragment);

        /// <summary>
        /// {0} receives the image URL and {1} the width; the full-size table with a middle-aligned
        /// cell centers the image vertically.
        /// </summary>
        private const string FormatSrc = "<html><head></head><body><table style=\"width:100%; height:100%;\"><tr><td style=\"vertical-align:middle;\"><img src=\"{0}\"  width={1}></td></tr></table></body></html>";

        private const string ArgImageUrl = "image_url";

        private readonly string _imageUrl;
        private WebView _imageWebView;

        /// <summary>
        /// Leaves _imageUrl null, so the URL must come from the arguments.
        /// </summary>
        public ImageDialogFragment()
        {
        }

        public ImageDialogFragment(string imageUrl)
        {
            _imageUrl = imageUrl;
            var args = new Android.OS.Bundle();
            args.PutString(ArgImageUrl, imageUrl);
            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.image_dialog_layout_no_toolbar, null);
            _imageWebView = view.FindViewById<WebView>(Resource.Id.webview);
            _imageWebView.Settings.BuiltInZoomControls = true;
            // Zoom works by gesture while the on-screen zoom buttons stay hidden.
            _imageWebView.Settings.DisplayZoomControls = false;
            _imageWebView.Settings.JavaScriptEnabled = false;

            // Calculate the width to be twice as wide as an actionbar in dps.
            float tileWidth = Context.Resources.GetDimensionPixelSize(Resource.Dimension.dp2x_actionbar)
                              / Context.Resources.DisplayMetrics.Density;

            // Converts pixels back to dp. Example: 112 px at density 2 gives a width of 56.
            var imageUrl = _imageUrl ?? Arguments?.GetString(ArgImageUrl);
            var html = System.String.Format(FormatSrc, imageUrl, tileWidth);

            // No base URL is given, so the image source must be an absolute URL.
            _imageWebView.LoadDataWithBaseURL(null, html, "text/html", "utf-8", null);

            return view;
        }
    }
}
