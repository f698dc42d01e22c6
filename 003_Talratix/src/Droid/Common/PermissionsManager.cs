/*
 * Decides how to obtain a set of runtime permissions and requests them for an activity or a
 * fragment. GetPermissionRequestScenario sorts a PermissionRequest into one of four scenarios from
 * the current grants, the platform rationale check and an "asked before" flag per permission kept
 * in app local storage. RequestPermissions sets that flag for each missing permission before
 * issuing the request with the request's Value as request code. The flag is what tells a first
 * request apart from a denial that needs the user to change settings. Dialog helpers explain the
 * need and, in the manual case, open the app's system settings after OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Common
{
    /// <summary>
    /// Value is passed as the request code, so the permission result callback can match it; the
    /// array lists every permission the feature needs.
    /// </summary>
    internal class PermissionRequest
    {
        public int Value { get; }
        public string[] RequiredPermissionsList { get; }

        public PermissionRequest(int value, string[] requiredPermissionsList)
        {
            Value = value;
            RequiredPermissionsList = requiredPermissionsList;
        }
    }

    internal static class PermissionsManager
    {
        public enum PermissionRequestScenario
        {
            PermissionAlreadyGranted,
            ShowExplanationAndRequestPermission,
            RequestPermission,
            ManualPermissionChangeRequired
        };

        public static readonly string[] BluetoothProtocolPermissions = { Manifest.Permission.AccessFineLocation };

        /// <summary>
        /// This method display a dialog which explains to the user why some permissions are required.
        /// </summary>
        /// <param name="context">the context</param>
        /// <param name="message">the message to display</param>
        /// <param name="after">callback called after the rationale display (unless cancel by manual permission change case)</param>
        public static void ShowRationaleAlertDialog(Context context, string message, Action after = null)
        {
            // Not cancelable, so the only way out is the positive button, which then runs the
            // optional callback.
            new AlertDialog.Builder(context, Resource.Style.TalratixAlertDialogTheme)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(I18N.String(I18N.CommonPermissionRequestPrimary), (s, e) => { after?.Invoke(); })
                .Create()
                .Show();
        }

        /// <summary>
        /// This method display a dialog to explain the user why some permissions are required.
        /// OK button is the only one available in the dialog, so after the user click on it, a redirection to the app setting screen occurs.
        /// </summary>
        /// <param name="context">the context</param>
        /// <param name="message">the message to display</param>
        public static void ShowManualPermissionAlertDialog(Context context, string message)
        {
            ShowRationaleAlertDialog(context, message, () =>
            {
                Intent appSettingsIntent = new Intent();
                // Opens the system details screen for this app's package, where the user can grant
                // permissions by hand.
                appSettingsIntent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");
                appSettingsIntent.SetData(Android.Net.Uri.FromParts("package", context.ApplicationInfo.PackageName, null));
                context.StartActivity(appSettingsIntent);
            });
        }

        /// <summary>
        /// Order of checks matters. Example: one permission denied, no rationale, asked flag true
        /// gives ManualPermissionChangeRequired; the same with the flag false gives
        /// RequestPermission.
        /// </summary>
        static PermissionRequestScenario GetPermissionRequestScenario(Context context, PermissionRequest permissionRequest, Func<string, bool> shouldShowRequestPermissionRationale)
        {
            if (permissionRequest.RequiredPermissionsList.All(permission => HasPermission(context, permission)))
            {
                return PermissionRequestScenario.PermissionAlreadyGranted;
            }
            var permissionNotGranted = GetPermissionsNotGranted(context, permissionRequest);
            // A rationale for any missing permission means it was denied before but can still be
            // requested after an explanation.
            if (permissionNotGranted.Any(shouldShowRequestPermissionRationale))
            {
                return PermissionRequestScenario.ShowExplanationAndRequestPermission;
            }
            // A missing permission never requested through this class can still go to the system
            // dialog.
            if (permissionNotGranted.Any(permission => !GetPermissionAsked(permission)))
            {
                return PermissionRequestScenario.RequestPermission;
            }
            return PermissionRequestScenario.ManualPermissionChangeRequired;
        }

        public static PermissionRequestScenario GetPermissionRequestScenario(BaseFragment fragment, PermissionRequest permissionRequest)
        {
            return GetPermissionRequestScenario(fragment.Context, permissionRequest, fragment.ShouldShowRequestPermissionRationale);
        }

        public static PermissionRequestScenario GetPermissionRequestScenario(Activity activity, PermissionRequest permissionRequest)
        {
            return GetPermissionRequestScenario(activity, permissionRequest, activity.ShouldShowRequestPermissionRationale);
        }

        /// <summary>
        /// Requests only the missing permissions, marking each as asked first so a later denial
        /// without rationale reads as a manual change.
        /// </summary>
        public static void RequestPermissions(Activity activity, PermissionRequest permissionRequest)
        {
            var permissionsToRequest = GetPermissionsNotGranted(activity, permissionRequest);
            permissionsToRequest.ForEach(SetPermissionAsked);
            ActivityCompat.RequestPermissions(activity, permissionsToRequest.ToArray(), permissionRequest.Value);
        }

        public static void RequestPermissions(BaseFragment fragment, PermissionRequest permissionRequest)
        {
            var permissionsToRequest = GetPermissionsNotGranted(fragment.Context, permissionRequest);
            permissionsToRequest.ForEach(SetPermissionAsked);
            fragment.RequestPermissions(permissionsToRequest.ToArray(), permissionRequest.Value);
        }

        public static bool HasPermission(Context context, string permission)
        {
            return ContextCompat.CheckSelfPermission(context, permission) == Permission.Granted;
        }

        /// <summary>
        /// Stops at the first missing permission; an empty array returns true.
        /// </summary>
        public static bool HasPermissions(Context context, string[] permissions)
        {
            bool hasPermissions = true;
            foreach (var permission in permissions)
            {
                bool hasPermission = HasPermission(context, permission);
                hasPermissions &= hasPermission;
                if (!hasPermissions)
                {
                    break;
                }
            }
            return hasPermissions;
        }

        private static List<string> GetPermissionsNotGranted(Context context, PermissionRequest permissionRequest)
        {
            return permissionRequest.RequiredPermissionsList.Where(permission => !HasPermission(context, permission)).ToList();
        }

        private static void SetPermissionAsked(string permission)
        {
            // The permission name itself is the storage key; nothing here resets it.
            AppContext.LocalStorage.PutBoolean(permission, true);
        }

        private static bool GetPermissionAsked(string permission)
        {
            return AppContext.LocalStorage.GetBoolean(permission, false);
        }
    }
}
