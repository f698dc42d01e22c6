/*
 * Shows a cancelable alert with no buttons. Its title is the localized built-in protocol name and
 * its message is the built-in info text. Callers open it through the static Show helper.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.App;

namespace Talratix.Droid.Fragments.Showroom.Dialogs
{
  internal class BuiltInInfoDialog : AlertDialog
  {
    public static void Show(Context context)
    {
      var dialog = new BuiltInInfoDialog(context);
      dialog.Show();
    }

    public BuiltInInfoDialog(Context context) : base(context)
    {
    }

    protected override void OnCreate(Bundle savedInstanceState)
    {
      SetTitle(I18N.String(I18N.ProtocolNameBuiltIn));
      SetMessage(I18N.String(I18N.DdeBuiltInInfoDialogContent));
      SetCancelable(true);
      base.OnCreate(savedInstanceState);
    }
  }
}
