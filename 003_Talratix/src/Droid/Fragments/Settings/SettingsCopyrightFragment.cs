using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Settings
{
    internal class SettingsCopyrightFragment : BaseSettingsChildFragment
    {
        public const string TAG = "CopyrightFragment";
        public const string Anchor = "#ProcedureForMakingClaimsOfCopyrightInfringement";

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_copyright);

            var copyrightPolicyButton = view.FindViewById<Button>(Resource.Id.copyrightPolicyButton);
            copyrightPolicyButton.Click += (sender, args) =>
            {
                var webFragment = WebviewFragment.NewInstance(I18N.String(I18N.SettingsAboutCopyrightPolicyTitle), AppContext.LocalDataModel.CopyrightPolicyUri());
                FragmentController.LaunchFragment(webFragment, "WebviewFragment");
            };
            var sendEmailButton = view.FindViewById<Button>(Resource.Id.sendEmailButton);
            sendEmailButton.Click += (sender, args) =>
            {
                try
                {
                    // ACTION_SENDTO with a mailto URI limits the chooser to email apps. The
                    // subject, body and chooser title are left empty.
                    var email = new Intent(Intent.ActionSendto, Android.Net.Uri.FromParts("mailto", I18N.String(I18N.SettingsAbouCopyrightClaimEmail), null));
                    email.PutExtra(Intent.ExtraSubject, "");
                    email.PutExtra(Intent.ExtraText, "");
                    StartActivity(Intent.CreateChooser(email, ""));
                }
                catch (ActivityNotFoundException e)
                {
                    DebugAlert.Fail("Failed to launch Email SendTo activity", e.Message);
                }
            };
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The title is set on every resume, so it is restored when the user returns to this
            // page.
            ActionBarTitle = I18N.String(I18N.SettingsAboutCopyrightPolicyFlyoutTitle);
        }
    }
}
