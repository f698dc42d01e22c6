/*
 * Shows the screen for adding a new share to an app. NewInstance stores the app process name and
 * owner name in the fragment arguments, and OnCreate reads them back to build the sharing view
 * model that the base class works with.
 */
using System;
using Android.OS;
using Talratix.Droid.Fragments.Common;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.AppDetail
{
    class AppDetailSettingsAddShareFragment : BaseAddPermitSharingSubFragment
    {
        public const string TAG = "AppDetailSettingsAddShareFragment";

        const string AppProcessNameKey = "appProcessName";
        const string OwnerNameKey = "ownerName";

        public static AppDetailSettingsAddShareFragment NewInstance(string appProcessName, string ownerName)
        {
            var fragment = new AppDetailSettingsAddShareFragment();
            var bundle = new Bundle();

            bundle.PutString(AppProcessNameKey, appProcessName);
            bundle.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // These keys are the ones NewInstance writes, so the fragment expects to be created
            // through NewInstance so that Arguments is set.
            var appName = Arguments.GetString(AppProcessNameKey);
            var ownerName = Arguments.GetString(OwnerNameKey);
            ViewModel = new AppSharingViewModel(appName, ownerName, null);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The title is set in OnResume rather than OnCreate, so it is applied again each time
            // this screen comes back to the front.
            ActionBarTitle = I18N.String(I18N.AdsAddShareTitle);
        }

    }
}
