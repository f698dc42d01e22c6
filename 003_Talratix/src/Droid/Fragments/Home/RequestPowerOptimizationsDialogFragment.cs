/*
 * Asks the user once to exempt the app from battery optimizations. ShowIfNeeded shows the dialog
 * only if the app is not already exempt and a local-storage flag says it was never shown. It
 * clears that flag first, so later calls return false. Allow opens the system exemption request
 * for this package, and OnStart restyles the buttons and message.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Dialog.Abstract;
using Android.Support.V7.App;
using App = Android.App;

namespace Talratix.Droid.Fragments.Home
{
	class RequestPowerOptimizationsDialogFragment : BaseDialogFragment
	{
        public static string TAG = "RequestPowerOptimizationsDialogFragment";
        const string OptimizationRequestNotSeenKey = "optimizationRequestNotSeen";

        public static bool ShowIfNeeded(Context context, Android.Support.V4.App.FragmentManager fragmentManager)
        {
            // The flag defaults to true when absent, so a fresh install qualifies.
            if (!PowerManager.FromContext(context).IsIgnoringBatteryOptimizations(context.PackageName) &&
                AppContext.LocalStorage.GetBoolean(OptimizationRequestNotSeenKey, true))
            {
                AppContext.LocalStorage.PutBoolean(OptimizationRequestNotSeenKey, false);

                new RequestPowerOptimizationsDialogFragment().Show(fragmentManager, TAG);

                return true;
            }

            return false;
        }

        public override App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new AlertDialog.Builder(Context, Resource.Style.TalratixDialogTheme)
                .SetTitle(Resource.String.AcmAppBackgroundDialogTitle)
                .SetMessage(Resource.String.AcmAppBackgroundDialogText)
                .SetPositiveButton(Resource.String.AcmAppBackgroundAllow, (sender, args) =>
                 {
                     var intent = new Intent();
                     // Android's request-ignore-battery-optimizations settings action, which needs
                     // a package: URI naming this app.
                     intent.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
                     intent.SetData(Android.Net.Uri.Parse("package:" + Context.PackageName));
                     StartActivity(intent);
                 })
                .SetNegativeButton(Resource.String.AcmPasscodeSecurityDialogDeny, (sender, args) =>
                 {
                 })
                .Create();
        }

        public override void OnStart()
        {
            base.OnStart();

            // Styling is done here because the dialog's buttons exist only once it is shown; the
            // as-cast skips styling if Dialog is not this AlertDialog type.
            var alertDialog = (Dialog as AlertDialog);

            if (alertDialog != null)
            {
                var positiveButton = alertDialog.GetButton((int)DialogButtonType.Positive);
                positiveButton.SetTextAppearance(Resource.Style.textMonoRegularAccentDefaultInvert);
                var negativeButton = alertDialog.GetButton((int)DialogButtonType.Negative);
                negativeButton.SetTextAppearance(Resource.Style.textMonoRegularWhite);
                var message = (TextView)Dialog.Window.FindViewById(Android.Resource.Id.Message);
                // The message view may not be found, hence the null-conditional call.
                message?.SetTextAppearance(Resource.Style.textMonoBoldAccentTitle);
            }
        }
    }
}
