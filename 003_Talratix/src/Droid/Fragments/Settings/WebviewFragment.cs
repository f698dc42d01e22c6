/*
 * Shows one web page in a full-screen dialog with a given title. NewInstance stores the title and
 * the address as strings in the arguments bundle. OnCreate reads them back, OnCreateView loads the
 * address into the WebView, and OnResume sets the title. The fragment has to be created through
 * NewInstance, because OnCreate reads Arguments without a fallback.
 */
using System;
using Android.OS;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;
using Android.Webkit;

namespace Talratix.Droid.Fragments.Settings
{
    internal class WebviewFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = nameof(WebviewFragment);


        /// <summary>
        /// The same keys are used to write the bundle in NewInstance and to read it in OnCreate.
        /// </summary>
        private const string UrlKey = "url";
        private const string TitleKey = "title";
        private Uri _url;
        private string _title;


        public static WebviewFragment NewInstance(string title, Uri url)
        {
            Bundle b = new Bundle();

            // The address is stored as a string and parsed again with new Uri in OnCreate.
            b.PutString(UrlKey, url.ToString());
            b.PutString(TitleKey, title);

            return new WebviewFragment() { Arguments = b };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _url = new Uri(Arguments.GetString(UrlKey));
            _title = Arguments.GetString(TitleKey);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.FScWebview);

            var wv = view.FindViewById<WebView>(Resource.Id.fscweb_wv);
            wv.LoadUrl(_url.ToString());

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = _title;
        }
    }
}
