using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Android.Net;

namespace Talratix.Droid.Fragments.Settings
{
    class AboutFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(AboutFragment);
        private const string WEBSITE_URL = "http://www.products.example";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_settings_about);

            // For example, a package version of 1.2.3 on a playground build gives "v1.2.3
            // Playground", and on any other build gives "v1.2.3".
            var suffix = BuildNumber.IsPlayground ? " Playground" : string.Empty;
            var versionText = "v" + PackageVersion.GetVersion() + suffix;

            view.FindViewById<TextView>(Resource.Id.version).Text = versionText;

            view.FindViewById<TextView>(Resource.Id.hadm_definition).Click += (sender, args) => {
                var definitionFragment = new DefinitionFragment();
                FragmentController.LaunchFragment(definitionFragment, DefinitionFragment.TAG);
            };

            view.FindViewById<TextView>(Resource.Id.terms).Click += (sender, args) => {
                // The title and the address both come from the running app: a localized string and
                // a URI held by the local data model.
                var html = WebviewFragment.NewInstance(I18N.String(I18N.SettingsAboutTosTitle), AppContext.LocalDataModel.TermsUri());
                FragmentController.LaunchFragment(html, nameof(WebviewFragment));
            };

            view.FindViewById<TextView>(Resource.Id.privacy).Click += (sender, args) => {
                var html = WebviewFragment.NewInstance(I18N.String(I18N.SettingsAboutPrivacyPolicyTitle), AppContext.LocalDataModel.PrivacyPolicyUri());
                FragmentController.LaunchFragment(html, nameof(WebviewFragment));
            };

            view.FindViewById<TextView>(Resource.Id.guidelines).Click += (sender, args) => {
                var html = WebviewFragment.NewInstance(I18N.String(I18N.SettingsAboutContentGuidelinesTitle), AppContext.LocalDataModel.ContentGuidelinesUri());
                FragmentController.LaunchFragment(html, nameof(WebviewFragment));
            };

            view.FindViewById<TextView>(Resource.Id.copyright).Click += (sender, args) => {
                var copyFragment = new SettingsCopyrightFragment();
                // This page is launched under a literal tag rather than a TAG constant, unlike the
                // definition page above.
                FragmentController.LaunchFragment(copyFragment, "CopyrightFragment");
            };

            view.FindViewById<TextView>(Resource.Id.licenses).Click += (sender, args) => {
                var thirdPartyNotices = WebviewFragment.NewInstance(I18N.String(I18N.SettingsAboutThirdPartyNoticesTitle), new System.Uri("file:///android_asset/third-party-notices.txt"));
                FragmentController.LaunchFragment(thirdPartyNotices, nameof(WebviewFragment));
            };

            view.FindViewById<RelativeLayout>(Resource.Id.website).Click += (sender, args) => {
                OpenWebsite(WEBSITE_URL);
            };

            view.FindViewById<RelativeLayout>(Resource.Id.contact_us).Click += (sender, args) => {
                // Contact and careers use the same path and differ only in the localized address
                // passed in.
                SendEmail(I18N.String(I18N.SettingsAboutContactEmail));
            };

            view.FindViewById<RelativeLayout>(Resource.Id.careers).Click += (sender, args) => {
                SendEmail(I18N.String(I18N.SettingsAboutCareersEmail));
            };

            return view;
        }

        /// <summary>
        /// Builds a SENDTO intent with a mailto URI, so only email apps should answer it. The
        /// subject and body are blank, and a chooser with an empty title lets the user pick the
        /// app.
        /// </summary>
        private void SendEmail(string emailAddress)
        {
            try
            {
                var email = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", emailAddress, null));
                email.PutExtra(Intent.ExtraSubject, "");
                email.PutExtra(Intent.ExtraText, "");

                StartActivity(Intent.CreateChooser(email, ""));
            }
            catch (ActivityNotFoundException e)
            {
                DebugAlert.Fail("Failed to launch Email SendTo activity", e.Message);
            }
        }

        /// <summary>
        /// Hands the URL to whatever app handles ACTION_VIEW for it, usually a browser; nothing
        /// here catches a missing handler.
        /// </summary>
        private void OpenWebsite(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            StartActivity(intent);
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.SettingsLabelAbout);
        }
    }
}
