/*
 * Shows a cancelable alert saying an action needs a login, with one button that opens
 * LoginActivity and one that only closes the dialog. Buttons are registered before base.OnCreate
 * and styled after it, because the base dialog creates the button views during that call.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using Talratix.Droid.Activities;

namespace Talratix.Droid.Fragments.Showroom.Dialogs
{
  internal class ActionDisabledUntilLoginDialog : AlertDialog
  {
    /// <summary>
    /// Creates and shows a new instance on every call. The showroom operations call it when
    /// AppContext.UserLoggedIn is false.
    /// </summary>
    public static void Show(Context context)
    {
      var dialog = new ActionDisabledUntilLoginDialog(context);
      dialog.Show();
    }

    public ActionDisabledUntilLoginDialog(Context context) : base(context)
    {
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      SetTitle(Resource.String.acc_login_required);
      SetMessage(I18N.String(I18N.LoginShowroomProhibitedActionText));
      SetCancelable(true);
      SetButton((int)DialogButtonType.Positive, I18N.String(I18N.LoginLoginButtonText), (sender, args) =>
      {
        Context.StartActivity(new Intent(Context, typeof(LoginActivity)));
      });
      SetButton((int)DialogButtonType.Negative, I18N.String(I18N.LoginLoginButtonCancelText), (sender, args) =>
      {
      });
      // Must stay after the SetButton calls and before GetButton, since the button views do not
      // exist until this runs.
      base.OnCreate(savedInstanceState);
      GetButton((int)DialogButtonType.Positive).SetTextAppearance(Resource.Style.PositiveDialogButtonFlat);
      GetButton((int)DialogButtonType.Negative)?.SetTextAppearance(Resource.Style.NegativeDialogButtonFlat);
    }
  }
}
