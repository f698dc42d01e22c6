using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Talratix.Droid.NewUserMessages
{
  /// <summary>
  /// The full text of a new-user tip, opened from the tip bar's "more" button: title, text and,
  /// when the tip has one, its suggestion.
  /// </summary>
  internal class NewUserMessageDialog : AlertDialog
  {
    private readonly NewUserMessage.MessageContent _content;

    public static void Show(Context context, NewUserMessage.MessageContent content)
    {
      var dialog = new NewUserMessageDialog(context, content);
      dialog.Show();
    }

    public NewUserMessageDialog(Context context, NewUserMessage.MessageContent content) : base(context)
    {
      _content = content;
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      // No parent exists yet, because the view is handed to the dialog by SetView below.
      var view = LayoutInflater.From(Context).Inflate(Resource.Layout.new_user_message_dialog_layout, null);
      view.FindViewById<TextView>(Resource.Id.new_user_message_dialog_title).Text = _content.Title;
      // The mobile-specific text wins whenever the content has one. The suggestion below follows
      // the same rule.
      view.FindViewById<TextView>(Resource.Id.new_user_message_dialog_text).Text = _content.HasMobileText ? _content.MobileText : _content.Text;

      var suggestion = _content.HasMobileSuggestion ? _content.MobileSuggestion : _content.Suggestion;
      view.FindViewById<TextView>(Resource.Id.new_user_message_dialog_suggestion).SetTextOrHide(suggestion);
      // The icon hides under the same condition as the text: a null or empty suggestion.
      view.FindViewById<ImageView>(Resource.Id.new_user_message_suggest_icon).SetVisibilityToBool(!string.IsNullOrEmpty(suggestion));

      SetView(view);
      SetCancelable(true);
      // The handler is empty because an AlertDialog button already dismisses the dialog. OK only
      // closes it.
      SetButton((int)DialogButtonType.Positive, I18N.String(I18N.CommonDialogOkButtonText), (sender, args) =>
      {
      });
      // Runs last because AlertDialog builds its layout from the view and buttons set above when
      // OnCreate runs.
      base.OnCreate(savedInstanceState);
    }
  }
}
