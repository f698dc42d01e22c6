/*
 * Reuses the settings password-change screen for a signed-out user who forgot a password. The
 * email comes from the fragment arguments into a forgot-password view model, and sending codes
 * requests a temporary password from that view model. Up navigation uses the login logo, and
 * tapping home finishes the activity as on the other login screens.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Talratix.Droid.Fragments.Settings;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Login
{
    class ForgotPasswordFragment : ChangePasswordFragment
    {
        public const string TAG = "ChangePasswordFragment";
        const string EmailKey = "Email";

        protected override string Email => ViewModel.EmailHolder.Value;

        public static ForgotPasswordFragment NewInstance(string email)
        {
            var arguments = new Bundle();
            arguments.PutString(EmailKey, email);

            return new ForgotPasswordFragment
            {
                Arguments = arguments
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The view model is created after base.OnCreate and filled with the argument email,
            // which the Email property then reads back.
            ViewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.ForgotPassword);
            ViewModel.EmailHolder.Value = Arguments.GetString(EmailKey);
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.LoginPasswordForgotPageTitle);
            ((IActionBarController)Context).SetHomeAsUpIcon(Resource.Drawable.talratix_logo_small);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Awaits the temporary-password request with the screen's cancellation token and returns
        /// its success flag unchanged.
        /// </summary>
        protected override async Task<bool> SendCodes(CancellationToken ctoken)
        {
            return await ViewModel.GenerateTempPasswordAsync(ctoken);
        }
    }
}
