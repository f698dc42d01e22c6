/*
 * Welcome screen shown once a new account is complete. It greets the user by the full name from
 * its arguments and asks for the Bluetooth protocol permissions without navigating. It leaves for
 * the main activity only when Done is tapped.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Login
{
    class NewAccountConfirmationFragment : BaseLoginFragment
    {
        public const string TAG = "NewAccountConfirmationFragment";
        const string FullNameKey = "FullName";

        public static NewAccountConfirmationFragment NewInstance(string fullName)
        {
            var arguments = new Bundle();
            arguments.PutString(FullNameKey, fullName);

            return new NewAccountConfirmationFragment
            {
                Arguments = arguments
            };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NewAccountConfirmationView, container, false);
            view.FindViewById<TextView>(Resource.Id.welcome_title).Text = I18N.Format(I18N.LoginNewUserWelcomeTitle,
                                                                                Arguments.GetString(FullNameKey));

            var doneButton = view.FindViewById<Button>(Resource.Id.new_account_done_button);
            doneButton.Click += (sender, args) => ContinueToMainActivity();

            // Passing false keeps this screen up even when the permission is already granted, so
            // Done stays the only way forward.
            RequestLocationPermission(false);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The base resume enables up navigation; disabling it afterwards means this screen
            // offers no up arrow, so the order of these calls matters.
            ActionBarTitle = I18N.String(I18N.LoginNewUserWelcomePageTitle);
            ((IActionBarController)Context).SetHomeAsUpEnabled(false);
        }
    }
}
