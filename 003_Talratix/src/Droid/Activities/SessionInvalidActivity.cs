using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Talratix.Droid.Activities
{
    /// <summary>
    /// Shown when the cloud rejects the session; the app logs out meanwhile, and the user goes on
    /// to log in again.
    /// </summary>
    [Activity]
    internal class SessionInvalidActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.session_invalid_activity);

            FindViewById<TextView>(Resource.Id.message_text).Text = I18N.String(I18N.ErrorSessionInvalid);

            var loginButton = FindViewById<Button>(Resource.Id.button_login);
            loginButton.Text = I18N.String(I18N.LoginLoginButtonText);
            loginButton.Click += (sender, args) =>
            {
                var intent = new Intent(this, typeof(LoginActivity));
                // Nothing of the old session stays on the back stack.
                intent.AddFlags(ActivityFlags.NewTask);
                intent.AddFlags(ActivityFlags.ClearTask);
                StartActivity(intent);
                Finish();
            };
        }
    }
}
