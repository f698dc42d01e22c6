/*
 * Shared behavior for the login screens. When attached, it treats the hosting activity as an
 * action bar controller. On every resume it turns on the options menu and shows the small logo as
 * the up icon, and tapping that icon finishes the activity. Subclasses call ContinueToMainActivity
 * to replace the whole task with the main screen, and RequestLocationPermission to ask for the
 * Bluetooth protocol permissions. The result arrives in OnRequestPermissionsResult, which starts
 * local protocol setup when fine location was granted.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Talratix.Droid.Activities;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Login
{
    class BaseLoginFragment : BaseFullScreenFragment
    {
        /// <summary>
        /// Request code that ties the permission request made here to the result handled in
        /// OnRequestPermissionsResult.
        /// </summary>
        public const int AllPermissionsRequest = 0;

        IActionBarController _actionBarController;

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // The cast throws if the host activity does not implement IActionBarController, so
            // every activity hosting these fragments must implement it.
            _actionBarController = (IActionBarController)context;
        }

        public override void OnResume()
        {
            base.OnResume();
            HasOptionsMenu = true;
            _actionBarController.SetHomeAsUpEnabled(true);
            _actionBarController.SetHomeAsUpIcon(Resource.Drawable.talratix_logo_small);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public void ContinueToMainActivity()
        {
            var mainIntent = new Intent(Context, typeof(MainActivity));
            // An app link that waited for the login opens once the main screen is back.
            mainIntent.SetData(Activity.Intent?.Data);
            // NewTask together with ClearTask removes the login activity and anything beneath it,
            // so Back from the main screen does not return to login; the Finish below ends this
            // activity as well.
            mainIntent.AddFlags(ActivityFlags.NewTask);
            mainIntent.AddFlags(ActivityFlags.ClearTask);

            StartActivity(mainIntent);
            Activity.Finish();
        }

        public void RequestLocationPermission(bool continueToMainActivity)
        {
            var request = new PermissionRequest(AllPermissionsRequest, PermissionsManager.BluetoothProtocolPermissions);
            // Only the already-granted scenario can navigate. When the user has to be asked, the
            // result handler below does not continue to the main activity, so the caller's screen
            // stays up.
            switch (PermissionsManager.GetPermissionRequestScenario(this, request))
            {
                case PermissionsManager.PermissionRequestScenario.ManualPermissionChangeRequired:
                    PermissionsManager.ShowManualPermissionAlertDialog(Context, I18N.String(I18N.LoginManualProtocolPermissionsText));
                    break;
                case PermissionsManager.PermissionRequestScenario.PermissionAlreadyGranted:
                    if (continueToMainActivity)
                        ContinueToMainActivity();
                    break;
                case PermissionsManager.PermissionRequestScenario.RequestPermission:
                    PermissionsManager.RequestPermissions(this, request);
                    break;
                case PermissionsManager.PermissionRequestScenario.ShowExplanationAndRequestPermission:
                    PermissionsManager.ShowRationaleAlertDialog(Context, I18N.String(I18N.BridgeBluetoothProtocolPermissionsRationale),
                                                      () => PermissionsManager.RequestPermissions(this, request));
                    break;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == AllPermissionsRequest)
            {
                // The permissions and grantResults arrays are parallel, so the index pairs each
                // name with its result. For example, [AccessFineLocation, X] with [Granted,
                // Denied] counts as granted, while other granted permissions alone do not.
                var wasPermissionGranted = permissions
                    .Where((t, i) => t == Android.Manifest.Permission.AccessFineLocation && grantResults[i] == Permission.Granted).Any();

                // Protocol setup is started without being awaited, so the callback returns at
                // once.
                if (wasPermissionGranted)
                    LoginViewModel.ConfigureLocalBluetoothProtocolsAsync().FireAndForget();
            }
        }
    }
}
