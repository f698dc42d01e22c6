/*
 * Builds a generic alert dialog from a title, a message and up to three button labels, and reports
 * which button was pressed to the fragment passed as parent. NewInstance stores every value in the
 * arguments bundle and sets the parent as the target fragment. OnAttach casts that target to
 * IMessageDialogResultReceiver, and each button handler calls the matching receiver method with
 * the caller's tag, then dismisses. The tag lets one receiver tell apart several dialogs it has
 * opened.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Text;
using Android.Widget;
using Talratix.Droid.Fragments.Dialog.Abstract;
using Talratix.Droid.Utils;
using Java.Lang;

namespace Talratix.Droid.Fragments.Dialog
{
    class MessageDialogFragment : BaseDialogFragment
    {
        private const string TitleKey = "title";
        private const string MessageKey = "message";
        private const string PositiveButtonKey = "positiveText";
        private const string NegativeButtonKey = "negativeText";
        private const string NeutralButtonKey = "neutralText";
        private const string TagKey = "tag";

        private IMessageDialogResultReceiver _receiver;

        /// <summary>
        /// Only the positive button is always added. A null message, negative label or neutral
        /// label leaves that part out of the dialog.
        /// </summary>
        public static MessageDialogFragment NewInstance(Fragment parent, string title, string message, string positiveButtonText, string negativeButtonText, string neutralButtonText, string tag)
        {
            var fragment = new MessageDialogFragment();

            var bundle = new Bundle();
            bundle.PutString(TitleKey, title);
            bundle.PutString(MessageKey, message);
            bundle.PutString(PositiveButtonKey, positiveButtonText);
            bundle.PutString(NegativeButtonKey, negativeButtonText);
            bundle.PutString(NeutralButtonKey, neutralButtonText);
            bundle.PutString(TagKey, tag);

            fragment.Arguments = bundle;
            // Request code 0 is passed because results go through the receiver interface, not
            // through a request code.
            fragment.SetTargetFragment(parent, 0);

            return fragment;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // If there is no target, or the target does not implement the receiver interface, this
            // is null and the buttons only dismiss.
            _receiver = TargetFragment as IMessageDialogResultReceiver;
        }

        public override global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var titleString = Arguments.GetString(TitleKey);
            var messageString = Arguments.GetString(MessageKey);
            var positiveButtonTextString = Arguments.GetString(PositiveButtonKey);
            var negativeButtonTextString = Arguments.GetString(NegativeButtonKey);
            var neutralButtonString = Arguments.GetString(NeutralButtonKey);
            var tag = Arguments.GetString(TagKey);

            var dialog = new AlertDialog.Builder(Context, Resource.Style.WardenAlertDialog)
                .SetTitle(titleString)
                .SetPositiveButton(positiveButtonTextString, (senderAlert, args) =>
                {
                    _receiver?.OnPositiveResult(tag);
                    Dismiss();
                });

            // The message is parsed as compact-mode HTML, so tags in the text are rendered as
            // formatting rather than shown.
            if (messageString != null)
                dialog.SetMessage(UiUtil.FromHtml(messageString, FromHtmlOptions.ModeCompact));

            if (negativeButtonTextString != null)
                dialog.SetNegativeButton(negativeButtonTextString, (senderAlert, args) =>
                {
                    _receiver?.OnNegativeResult(tag);
                    Dismiss();
                });

            if (neutralButtonString != null)
                dialog.SetNeutralButton(neutralButtonString, (senderAlert, args) =>
                {
                    _receiver?.OnNeutralResult(tag);
                    Dismiss();
                });

            return dialog.Create();
        }

        public override void OnStart()
        {
            base.OnStart();

            var alert = Dialog as AlertDialog;
            alert?.GetButton((int)DialogButtonType.Positive).SetTextAppearance(Resource.Style.Warden_AlertDialog_ButtonPositive);

            // With a neutral button present, the neutral button gets the negative style and the
            // negative button gets the positive style. With only a negative button, it gets the
            // negative style. The null-conditional on the negative button covers dialogs built
            // without a negative label.
            if (Arguments.GetString(NeutralButtonKey) != null)
            {
                alert?.GetButton((int)DialogButtonType.Neutral).SetTextAppearance(Resource.Style.Warden_AlertDialog_ButtonNegative);
                alert?.GetButton((int)DialogButtonType.Negative)?.SetTextAppearance(Resource.Style.Warden_AlertDialog_ButtonPositive);
            }
            else 
                if (Arguments.GetString(NegativeButtonKey) != null)
                    alert?.GetButton((int)DialogButtonType.Negative)?.SetTextAppearance(Resource.Style.Warden_AlertDialog_ButtonNegative);

            (alert?.Window.FindViewById(global::Android.Resource.Id.Message) as TextView)?.SetTextAppearance(Resource.Style.Warden_AlertDialog_Body);
        }
    }
}
