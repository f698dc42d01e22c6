/*
 * Runs a password change that needs a verification code. OnCreate creates the view model. OnResume
 * starts loading on each resume while the base helper reports the view model as not initialized:
 * the view model is initialised, codes are requested, and the layout is then filled. OnCreateView
 * fills the layout right away when the view model is already initialized. The Save menu item
 * checks the three fields, runs the change behind a full-screen progress dialog, shows a snackbar
 * and leaves the screen on success. ViewModel, Email and SendCodes are protected or virtual, so a
 * derived fragment can change the address shown and how codes are requested.
 */
using Android.Widget;
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using Talratix.Droid.Common;
using System.Threading;

namespace Talratix.Droid.Fragments.Settings
{
    internal class ChangePasswordFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(ChangePasswordFragment);

        /// <summary>
        /// Created in OnCreate in change-password mode and read by every later step, so it is
        /// non-null from OnCreateView onward.
        /// </summary>
        protected ChangeAccountInfoViewModel ViewModel;

        /// <summary>
        /// Appears in the description when the code was emailed rather than texted.
        /// </summary>
        protected virtual string Email => ViewModel.CurrentUserEmail;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // This runs before OnCreateView and OnResume, so those callbacks can pass the view
            // model to IsViewModelInitialized without a null check.
            ViewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.ChangePassword);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The layout is always inflated, but its texts and bindings are set up here only when
            // loading has already finished; otherwise BeginLoadingAsync fills the same view later.
            View view = WrapView(inflater, container, Resource.Layout.FlChangePassword);

            if (IsViewModelInitialized(ViewModel))
                CreateView(view);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.ChangePasswordTitle);

            // The returned task is not awaited, so OnResume returns at once while loading
            // continues.
            if (!IsViewModelInitialized(ViewModel))
                BeginLoadingAsync().FireAndForget();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_save, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Returns true without waiting for SaveAsync, so the save runs in the background and
            // reports its result through a snackbar.
            if (item.ItemId == Resource.Id.menu_item_save)
            {
                SaveAsync().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        private async Task BeginLoadingAsync()
        {
            // The combined init-and-send task is handed to the base helper, and the view is built
            // only when that helper returns true.
            if (await InitializeFragmentWithTaskAsync(InitViewModelAndSendVerificationCode()))
            {
                // Sometimes the fragment gets dismissed while loading the Init. In that case, no point in recreating the view that will basically get vanished.
                if (View != null)
                    CreateView(View);
            }
        }

        /// <summary>
        /// Runs two steps in order, init and then the code request, so codes are never requested if
        /// init fails. Either failure passes ErrorSummary and the same fallback string resource to
        /// SetError and returns false.
        /// </summary>
        private async Task<bool> InitViewModelAndSendVerificationCode()
        {
            if (!await ViewModel.InitAsync(CancellationToken))
            {
                SetError(ViewModel.ErrorSummary, null, Resource.String.errorsHelper_changePassword_requestCodesUnknownFailedNetwork);
                return false;
            }

            // SendCodes is virtual, so an override changes both this first request and the one
            // made by the resend button.
            if (!await SendCodes(CancellationToken))
            {
                SetError(ViewModel.ErrorSummary, null, Resource.String.errorsHelper_changePassword_requestCodesUnknownFailedNetwork);
                return false;
            }

            return true;
        }

        /// <summary>
        /// SecurityCodeSentToPhone decides both texts: when true they mention the number in
        /// PhoneNumberHolder, otherwise Email. The three validated fields are then bound to their
        /// holders through Bindings, and the resend button is hooked up.
        /// </summary>
        private void CreateView(View v)
        {
            // Top desc
            v.FindViewById<TextView>(Resource.Id.fccp_descTxt).Text = ViewModel.SecurityCodeSentToPhone ?
                I18N.String(I18N.ChangePasswordVerificationCodeTextedPageTitle) :
                I18N.Format(I18N.ChangePasswordVerificationCodeEmailedPageTitle);
            // V code desc
            v.FindViewById<TextView>(Resource.Id.fccp_verificationCodeDescTxt).Text = ViewModel.SecurityCodeSentToPhone ?
                I18N.Format(I18N.ChangePasswordVerificationCodeTextedDesc, ViewModel.PhoneNumberHolder.Value) :
                I18N.Format(I18N.ChangePasswordVerificationCodeEmailedDesc, Email);

            v.FindViewById<ValidatedEditText>(Resource.Id.fccp_v_vCodeTxt).SetUpBindings(ViewModel.VerificationCodeHolder, Bindings);
            v.FindViewById<ValidatedEditText>(Resource.Id.fccp_v_passTxt).SetUpBindings(ViewModel.PasswordHolder, Bindings);
            v.FindViewById<ValidatedEditText>(Resource.Id.fccp_v_passConfirmTxt).SetUpBindings(ViewModel.PasswordHolder.PasswordConfirmHolder, Bindings);

            v.FindViewById<Button>(Resource.Id.fccp_resendBtn).Click += ResendCodeClicked;
        }

        /// <summary>
        /// Builds the dialog from the fragment's token and gives SendCodes the dialog's own token,
        /// so the request is tied to that dialog.
        /// </summary>
        private async void ResendCodeClicked(object sender, EventArgs e)
        {
            var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

            bool success = await progress.Show(SendCodes(progress.CancellationToken));

            if (success)
                BuildSnackbar(I18N.String(I18N.ChangePasswordResendCodeSuccess), BaseTransientBottomBar.LengthLong).Show();
            else
                BuildSnackbar(ViewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
        }

        protected virtual async Task<bool> SendCodes(CancellationToken ctoken)
        {
            return await ViewModel.SendChangePasswordCodesAsync(ctoken);
        }

        private async Task SaveAsync()
        {
            // When any of the three fields is invalid, the method returns without a request and
            // without a message.
            if (ViewModel.VerificationCodeHolder.IsValid && ViewModel.PasswordHolder.IsValid && ViewModel.PasswordHolder.PasswordConfirmHolder.IsValid)
            {
                var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

                bool changePasswordSuccess = await progress.Show(ViewModel.ChangePasswordAsync(progress.CancellationToken));

                if (changePasswordSuccess)
                {
                    BuildSnackbar(I18N.String(I18N.ChangePasswordSuccess), BaseTransientBottomBar.LengthShort).Show();
                    // The snackbar is built and shown before the fragment is popped off the back
                    // stack.
                    FragmentController.PopBackStack();
                }
                else
                    BuildSnackbar(ViewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
            }
        }
    }
}
