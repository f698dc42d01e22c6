/*
 * Checks whether the Play Store app is installed and opens an app's store listing.
 * OpenAppInPlayStore builds a market-scheme view intent, asks the package manager which activities
 * can handle it, and pins the intent to the Play Store's own activity. When no Play Store activity
 * is among the matches, it opens the store's web page in whichever app handles that link instead.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;

namespace Talratix.Droid.Utils
{
    internal static class GooglePlayUtils
    {
        private const string PlayStorePackageName = "com.android.vending";
        private const string MarketScopeLinkFormat = "market://details?id={0}";

        public static bool IsGooglePlayAvailable(Context context)
        {
            PackageManager packageManager = context.PackageManager;

            try
            {
                var packageInfo = packageManager.GetPackageInfo(PlayStorePackageName, PackageInfoFlags.Activities);
                // The store counts as available only when its package resolves and its application
                // label is not empty. A missing package throws NameNotFoundException, which is
                // caught below and turned into false.
                return !string.IsNullOrEmpty(packageInfo.ApplicationInfo.LoadLabel(packageManager));
            }
            catch (PackageManager.NameNotFoundException)
            {
                return false;
            }
        }

        public static void OpenAppInPlayStore(Context context, string packageId)
        {
            Intent intent = new Intent(Intent.ActionView, Uri.Parse(string.Format(MarketScopeLinkFormat, packageId)));
            var foundSupportIntent = false;

            // Only an activity from the Play Store package is accepted, so other apps that also
            // handle market links never receive this intent.
            foreach (var resInfo in context.PackageManager.QueryIntentActivities(intent, 0))
            {
                if (resInfo.ActivityInfo.ApplicationInfo.PackageName == PlayStorePackageName)
                {
                    var activity = resInfo.ActivityInfo;
                    var name = new ComponentName(activity.ApplicationInfo.PackageName, activity.Name);
                    // NewTask is required when StartActivity is called from a Context that is not
                    // an Activity. ResetTaskIfNeeded and ClearTop bring an existing store task to
                    // the front instead of stacking a new listing on top of it.
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.AddFlags(ActivityFlags.ResetTaskIfNeeded);
                    intent.AddFlags(ActivityFlags.ClearTop);
                    intent.SetComponent(name);
                    context.StartActivity(intent);
                    foundSupportIntent = true;
                    break;
                }
            }

            // This fallback runs both when the query returns no activities and when none of the
            // returned activities belong to the Play Store.
            if (!foundSupportIntent)
            {
                Intent j = new Intent(Intent.ActionView,
                        Uri.Parse($"https://play.google.com/store/apps/details?id={packageId}"));

                context.StartActivity(j);
            }
        }
    }
}
