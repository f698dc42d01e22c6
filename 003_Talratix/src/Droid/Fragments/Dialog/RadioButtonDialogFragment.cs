/*
 * Alert dialog that lets the user pick one option from a list of radio buttons and reports the
 * choice to a target fragment. NewInstance stores the texts, the item names and ids as parallel
 * arrays, the caller's tag and an optional default id in the arguments, and sets the parent as
 * target fragment. OnAttach looks up the receiver on that target. OnCreateDialog builds the dialog
 * around an empty radio group and wires the buttons. The first OnStart fills the group from the
 * arrays, checks the default and styles the buttons. Each button handler reports to the receiver
 * with the tag and then dismisses.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Widget;
using Talratix.Droid.Fragments.Dialog.Abstract;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Talratix.Droid.Fragments.Dialog
{
    internal class RadioButtonDialogFragment : BaseDialogFragment
    {
        /// <summary>
        /// Radio buttons are added only on the first OnStart; later starts would otherwise add a
        /// second set to the group.
        /// </summary>
        private bool firstStart = true;

        private const string TitleKey = "title";
        private const string MessageKey = "message";
        private const string NameListKey = "nameList";
        private const string IdListKey = "idList";
        private const string PositiveButtonKey = "positiveText";
        private const string NegativeButtonKey = "negativeText";
        private const string TagKey = "tag";
        private const string NeutralButtonKey = "neutralText";
        private const string DefaultSelectedKey = "default";

        private IRadioButtonDialogResultReceiver _receiver;

        public static RadioButtonDialogFragment NewInstance(Fragment parent, string title, string message,
            List<RadioButtonItem> radioButtonitems, string positiveButtonText, string negativeButtonText, string tag,
            string neutralButtonText = null, string defaultSelectedItemId = null)
        {
            var fragment = new RadioButtonDialogFragment();
            var args = new Bundle();
            args.PutString(TitleKey, title);
            args.PutString(MessageKey, message);
            args.PutString(PositiveButtonKey, positiveButtonText);
            args.PutString(NegativeButtonKey, negativeButtonText);
            args.PutString(NeutralButtonKey, neutralButtonText);
            args.PutString(TagKey, tag);
            // Names and ids are written in the same list order, so index i refers to the same item
            // in both arrays; the positive handler depends on this.
            args.PutStringArray(NameListKey, radioButtonitems.Select(x => x.Name).ToArray());
            args.PutStringArray(IdListKey, radioButtonitems.Select(x => x.Id).ToArray());
            args.PutString(DefaultSelectedKey, defaultSelectedItemId);
            fragment.Arguments = args;
            fragment.SetTargetFragment(parent, 0);
            return fragment;
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
            // If the target does not implement the interface, _receiver stays null and every
            // result is dropped by the ?. calls below.
            _receiver = TargetFragment as IRadioButtonDialogResultReceiver;
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            string title = Arguments.GetString(TitleKey);
            string message = Arguments.GetString(MessageKey);
            string positiveButtonText = Arguments.GetString(PositiveButtonKey);
            string negativeButtonText = Arguments.GetString(NegativeButtonKey);
            string neutralButtonText = Arguments.GetString(NeutralButtonKey);
            string tag = Arguments.GetString(TagKey);

            var builder = new AlertDialog.Builder(Context, Resource.Style.DialogStyle)
                .SetTitle(title)
                .SetView(Resource.Layout.radiobutton_dialog)
                .SetPositiveButton(positiveButtonText, (senderAlert, args) =>
                {
                    var radioGroup = (RadioGroup)((AlertDialog)Dialog).FindViewById(Resource.Id.radiobutton_dialog_radiogroup);
                    // Position of the checked button among the group's children, which equals its
                    // index in both arrays because buttons are added in list order. With nothing
                    // checked this is -1 and no result is reported.
                    int length = radioGroup.IndexOfChild(radioGroup.FindViewById(radioGroup.CheckedRadioButtonId));
                    if (length < 0)
                    {
                        Dismiss();
                        return;
                    }
                    // Both arrays are read from the arguments at click time, in the same order the
                    // buttons were added.
                    string[] nameList = Arguments.GetStringArray(NameListKey);
                    string[] idList = Arguments.GetStringArray(IdListKey);

                    // Example: with items A, B and C and C checked, the index is 2, giving Name
                    // "C", Index 2 and Id idList[2].
                    var item = new RadioButtonItem
                    {
                        Name = nameList[length],
                        Index = length,
                        Id = idList[length],
                    };

                    _receiver?.OnPositiveResult(item, tag);
                    Dismiss();
                });

            // Message, negative and neutral buttons are optional; a null text means that part is
            // left out.
            if (message != null)
            {
                builder.SetMessage(message);
            }

            if (negativeButtonText != null)
            {
                builder.SetNegativeButton(negativeButtonText, (senderAlert, args) =>
                {
                    _receiver?.OnNegativeResult(tag);
                    Dismiss();
                });
            }

            if (neutralButtonText != null)
            {
                builder.SetNeutralButton(neutralButtonText, (senderAlert, args) =>
                {
                    _receiver?.OnNeutralResult(tag);
                    Dismiss();
                });
            }

            return builder.Create();
        }

        public override void OnStart()
        {
            base.OnStart();

            if (firstStart)
            {
                firstStart = false;

                var d = Dialog as AlertDialog;
                string[] nameList = Arguments.GetStringArray(NameListKey);
                string[] idList = Arguments.GetStringArray(IdListKey);
                string defaultId = Arguments.GetString(DefaultSelectedKey);

                // The radio group exists only in the created dialog, which is why it is filled
                // here in OnStart rather than in OnCreateDialog.
                var radioGroup = d?.FindViewById(Resource.Id.radiobutton_dialog_radiogroup) as RadioGroup;

                for (int i = 0; i < nameList.Length; i++)
                {
                    var rb = new RadioButton(Context) { Text = nameList[i] };
                    rb.SetTextAppearance(Resource.Style.TextAppearance_AppCompat_Medium);
                    radioGroup?.AddView(rb);

                    // With a null default nothing is checked. If several ids match, the last
                    // matching button stays checked, because a radio group keeps only one checked
                    // button.
                    if (defaultId != null && defaultId.Equals(idList[i]) && radioGroup != null)
                    {
                        radioGroup.Check(rb.Id);
                    }
                }

                d?.GetButton((int)DialogButtonType.Positive)
                    .SetTextAppearance(Resource.Style.DialogPositiveButtonTheme);

                // With a neutral button present, the neutral button takes the assertive style and
                // the negative the positive style; without one, the negative button takes the
                // assertive style.
                if (Arguments.GetString(NeutralButtonKey) != null)
                {
                    d?.GetButton((int)DialogButtonType.Neutral)
                        .SetTextAppearance(Resource.Style.DialogAssertiveButtonTheme);

                    d?.GetButton((int)DialogButtonType.Negative)?.SetTextAppearance(
                        Resource.Style.DialogPositiveButtonTheme);
                }
                else if (Arguments.GetString(NegativeButtonKey) != null)
                {
                    d?.GetButton((int)DialogButtonType.Negative)?.SetTextAppearance(
                        Resource.Style.DialogAssertiveButtonTheme);
                }

                // get the view containing the message
                TextView titleTextView = d?.Window.FindViewById<TextView>(Android.Resource.Id.Message);
                // The ?. calls skip styling when no message view is found.
                titleTextView?.SetTextAppearance(Resource.Style.TextAppearance_AppCompat_Large);
            }
        }

    }

    /// <summary>
    /// Carries the chosen option to the receiver: its display name, its position in the original
    /// list and its id.
    /// </summary>
    internal class RadioButtonItem
    {
        public string Name { get; set; }

        public int Index { get; set; }

        public string Id { get; set; }
    }
}
