/*
 * Shows the no-invite screen in the login flow, displaying the email passed through NewInstance so
 * the user sees which address it concerns.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Fragments.Login
{
    class NoBetaInviteFragment : BaseLoginFragment
    {
        public const string TAG = "NoBetaInviteFragment";
        const string EmailKey = "Email";

        TextView _emailTextView;

        public static NoBetaInviteFragment NewInstance(string email)
        {
            var arguments = new Bundle();
            arguments.PutString(EmailKey, email);

            return new NoBetaInviteFragment
            {
                Arguments = arguments
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NoupLoginView, container, false);

            _emailTextView = view.FindViewById<TextView>(Resource.Id.account_email_text_view);
            // The email is read from Arguments each time the view is built, so it survives
            // fragment recreation.
            _emailTextView.Text = Arguments.GetString(EmailKey);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.LoginNotInvitedTitle);
        }
    }
}
