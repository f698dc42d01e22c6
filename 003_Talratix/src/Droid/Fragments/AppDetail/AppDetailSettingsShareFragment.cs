/*
 * Lists who an app is currently shared with and lets the owner start a new share. The app and
 * owner names from the arguments build an AppSharingViewModel, which is given to the base class as
 * its ViewModel. When the add-share button is clicked, two blocking conditions are checked, and
 * only when neither applies does it open the add-share screen.
 */
using System;
using Android.OS;
using Talratix.Droid.Fragments.Common;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.AppDetail
{
    class AppDetailSettingsShareFragment : BasePermitSharingSubFragment
    {
        public const string TAG = "AppDetailSettingsShareFragment";

        const string AppProcessNameKey = "appProcessName";
        const string OwnerNameKey = "ownerName";

        /// <summary>
        /// A typed reference is kept because HasSharedLinkedDevice and MissingRequiredDevices exist
        /// only on AppSharingViewModel, not on the base ViewModel property.
        /// </summary>
        AppSharingViewModel _appSharingViewModel;

        protected override string PageTitle => I18N.String(I18N.AdsSharePageTitle);
        protected override string PageSubtitle => I18N.String(I18N.AdsSharePageSubtitle);
        protected override string CurrentShareTitle => I18N.String(I18N.AdsCurrentShareTitle);

        public static AppDetailSettingsShareFragment NewInstance(string appProcessName, string ownerName)
        {
            var fragment = new AppDetailSettingsShareFragment();
            var bundle = new Bundle();

            bundle.PutString(AppProcessNameKey, appProcessName);
            bundle.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var appName = Arguments.GetString(AppProcessNameKey);
            var ownerName = Arguments.GetString(OwnerNameKey);
            _appSharingViewModel = new AppSharingViewModel(appName, ownerName, null);
            ViewModel = _appSharingViewModel;

        }

        /// <summary>
        /// The checks run in order: a shared linked device is reported before missing required
        /// devices. Each dialog's button handler is empty, so the button only closes the dialog.
        /// </summary>
        protected override void AddShareClicked(object sender, EventArgs e)
        {
            if (_appSharingViewModel.HasSharedLinkedDevice)
            {
                new Android.Support.V7.App.AlertDialog.Builder(Context)
                    .SetTitle(I18N.String(I18N.DshCantShareAppTitle))
                    .SetMessage(I18N.String(I18N.DshCantShareAppContent))
                    .SetPositiveButton(I18N.String(I18N.DshCantShareAppOk), (o, eventArgs) => { })
                    .Show();
            }
            else if (_appSharingViewModel.MissingRequiredDevices)
            {
                new Android.Support.V7.App.AlertDialog.Builder(Context)
                    .SetTitle(I18N.String(I18N.DshCantShareAppMissingLinkTitle))
                    .SetMessage(I18N.String(I18N.DshCantShareAppMissingLinkContent))
                    .SetPositiveButton(I18N.String(I18N.DshCantShareAppMissingLinkOk), (o, eventArgs) => { })
                    .Show();
            }
            else
            {
                // The app's Name is passed on as the process name argument, so the add-share
                // screen builds its model for the same app and owner.
                var fragment = AppDetailSettingsAddShareFragment.NewInstance(ViewModel.Name, ViewModel.OwnerName);
                FragmentController.LaunchFragment(fragment, AppDetailSettingsAddShareFragment.TAG);
            }
        }


    }
}
