/*
 * Shows an alert telling the user that one of three features is unavailable. The feature is chosen
 * through NewInstance and kept as an int in the fragment arguments, so it is still there when the
 * fragment is recreated. OnCreateDialog reads it back, and four static switch helpers map it to
 * title, message and button string resources, throwing ArgumentException for any other value. The
 * positive button requests a download link for the Windows PC target without awaiting it, then
 * dismisses; the negative button only dismisses. OnStart restyles the buttons and message text
 * once the dialog is showing.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Talratix.Droid.Fragments.Dialog.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Dialog
{
    class FeatureUnavailableDialogFragment : BaseDialogFragment
    {
        private const string FeatureKey = "feature";

        public enum Feature
        {
            Studio,
            QA,
            DeviceLinkWindows
        }

        /// <summary>
        /// The enum goes into the bundle by its int value. For example, Feature.QA is stored as 1
        /// and cast back to QA in OnCreateDialog.
        /// </summary>
        public static FeatureUnavailableDialogFragment NewInstance(Feature feature)
        {
            var bundle = new Bundle();
            bundle.PutInt(FeatureKey, (int)feature);

            return new FeatureUnavailableDialogFragment {Arguments = bundle};
        }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // A missing key makes GetInt return 0, which casts to Studio. An int matching no
            // member still casts, and then the first resource helper throws ArgumentException.
            var feature = (Feature)Arguments.GetInt(FeatureKey);

            return new AlertDialog.Builder(Context, Resource.Style.WardenAlertDialog)
                .SetTitle(GetTitleResource(feature))
                .SetMessage(GetMessageResource(feature))
                .SetPositiveButton(GetPositiveButtonTextResource(feature), (senderAlert, args) =>
                {
                    var downloadLinkViewModel = new DownloadLinkViewModel();

                    // The request is fire-and-forget with the logout token, so the dialog closes
                    // at once and no result or failure is seen here. The same target string is
                    // sent whichever feature is shown.
                    downloadLinkViewModel.SendDownloadLinkAsync("PC/Win10", AppContext.LogoutToken).FireAndForget();
                    Dismiss();
                })
                .SetNegativeButton(GetNegativeButtonTextResource(feature), (senderAlert, args) => Dismiss())
                .Create();       }

        /// <summary>
        /// Styling happens here because AlertDialog creates its buttons and message view only when
        /// shown, which base.OnStart does. So base.OnStart must run first, or GetButton finds no
        /// buttons.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            var alert = Dialog as AlertDialog;
            alert?.GetButton((int)DialogButtonType.Negative).SetTextAppearance(Resource.Style.Warden_AlertDialog_ButtonNegative);
            alert?.GetButton((int)DialogButtonType.Positive).SetTextAppearance(Resource.Style.Warden_AlertDialog_ButtonPositive);
            (alert?.Window.FindViewById(global::Android.Resource.Id.Message) as TextView)?.SetTextAppearance(Resource.Style.Warden_AlertDialog_Body);
        }

        /// <summary>
        /// All four helpers share the same case shape. A new Feature member needs a case in each of
        /// them, or opening the dialog throws.
        /// </summary>
        private static int GetTitleResource(Feature feature)
        {
            switch (feature)
            {
                case Feature.Studio:
                    return Resource.String.dialog_unavailable_studio_title;
                case Feature.QA:
                    return Resource.String.dialog_unavailable_qa_title;
                case Feature.DeviceLinkWindows:
                    return Resource.String.dialog_device_link_windows_dialog_title;
                default:
                    throw new ArgumentException();
            }
        }

        private static int GetMessageResource(Feature feature)
        {
            switch (feature)
            {
                case Feature.Studio:
                    return Resource.String.dialog_unavailable_studio_content;
                case Feature.QA:
                    return Resource.String.dialog_unavailable_qa_content;
                case Feature.DeviceLinkWindows:
                    return Resource.String.dialog_device_link_windows_dialog_content;
                default:
                    throw new ArgumentException();
            }
        }

        private static int GetPositiveButtonTextResource(Feature feature)
        {
            switch (feature)
            {
                case Feature.Studio:
                    return Resource.String.dialog_unavailable_studio_positive;
                case Feature.QA:
                    return Resource.String.dialog_unavailable_qa_positive;
                case Feature.DeviceLinkWindows:
                    return Resource.String.dialog_device_link_windows_dialog_positive;
                default:
                    throw new ArgumentException();
            }
        }

        private static int GetNegativeButtonTextResource(Feature feature)
        {
            switch (feature)
            {
                case Feature.Studio:
                    return Resource.String.dialog_unavailable_studio_negative;
                case Feature.QA:
                    return Resource.String.dialog_unavailable_qa_negative;
                case Feature.DeviceLinkWindows:
                    return Resource.String.dialog_device_link_windows_dialog_negative;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
