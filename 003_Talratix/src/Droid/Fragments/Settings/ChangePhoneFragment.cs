/*
 * Changes the account's phone number in two stages on one layout. At first the phone-entry panel
 * is visible. The Next item asks for codes for a valid new number, and a binding on
 * VerificationCodesSent switches to the code panel once codes are sent. In the second stage, Next
 * needs a valid security code, shown as emailed to the current address, and a valid verification
 * code for the new number. It then calls ChangePhoneNumberAsync and leaves the screen on success.
 * Loading runs from OnResume until the view model is initialized, and OnCreateView fills the
 * layout directly when it already is.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Talratix.ViewModel;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Settings
{
    internal class ChangePhoneFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(ChangePhoneFragment);

        /// <summary>
        /// Created in OnCreate in change-phone mode; both the binding and the menu handler read
        /// VerificationCodesSent from it to tell which stage is active.
        /// </summary>
        private ChangeAccountInfoViewModel _viewModel;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.ChangePhone);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.FlChangePhone);

            if (IsViewModelInitialized(_viewModel))
                CreateView(view);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.ChangePhoneTitle);

            if (!IsViewModelInitialized(_viewModel))
                BeginLoadingAsync().FireAndForget();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_next, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_item_next)
            {
                NextStepAsync().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        private async Task BeginLoadingAsync()
        {
            // Unlike the password screen, loading only initialises the view model; no code is
            // requested until the user presses Next with a valid number.
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // Sometimes the fragment gets dismissed while loading the Init. In that case, no point in recreating the view that will basically get vanished.
                if (View != null)
                    CreateView(View);
            }
        }

        private void CreateView(View v)
        {
            LinearLayout phoneLl = v.FindViewById<LinearLayout>(Resource.Id.fccp_phoneLl);
            LinearLayout codeLl = v.FindViewById<LinearLayout>(Resource.Id.fccp_vCodeLl);

            // Each time the view is built it starts in the phone stage, with the code panel
            // hidden.
            phoneLl.Show();
            codeLl.Hide();

            // Code
            TextView securityCodeDescTxt = v.FindViewById<TextView>(Resource.Id.fccp_securityCodeDescTxt);
            TextView verificationCodeDescTxt = v.FindViewById<TextView>(Resource.Id.fccp_phoneVerificationCodeDescTxt);
            // The security-code text names the current user's email, while the verification-code
            // text is filled later, when the new number is known.
            securityCodeDescTxt.Text = I18N.Format(I18N.ChangePhoneSecurityCodeEmailedDesc, _viewModel.CurrentUserEmail);

            // Only the true case is handled: when VerificationCodesSent becomes true, the
            // description gets the number from PhoneNumberHolder and the panels swap. A later
            // false leaves the panels as they are.
            Bindings.Add(
                new Binding<bool, ViewStates>(_viewModel, () => _viewModel.VerificationCodesSent)
                    .WhenSourceChanges(() =>
                    {
                        if (_viewModel.VerificationCodesSent)
                        {
                            verificationCodeDescTxt.Text = I18N.Format(I18N.ChangePhoneVerificationCodeNewPhoneDesc, _viewModel.PhoneNumberHolder.Value);
                            phoneLl.Hide();
                            codeLl.Show();
                        }
                    })
            );

            // Three validated fields are bound through Bindings: the new number, the emailed
            // security code and the verification code for the new phone.
            v.FindViewById<ValidatedEditText>(Resource.Id.fccp_v_pTxt).SetUpBindings(_viewModel.PhoneNumberHolder, Bindings);
            v.FindViewById<ValidatedEditText>(Resource.Id.fccp_v_codeTxt).SetUpBindings(_viewModel.SecurityCodeHolder, Bindings);
            v.FindViewById<ValidatedEditText>(Resource.Id.fccp_v_phoneVCodeTxt).SetUpBindings(_viewModel.VerificationCodeHolder, Bindings);

            v.FindViewById<Button>(Resource.Id.fccp_resendBtn).Click += ResendCodeClicked;
        }

        /// <summary>
        /// Sends a fresh set of change-phone codes using the dialog's token. The snackbar shows
        /// either a success text or ErrorSummary.
        /// </summary>
        private async void ResendCodeClicked(object sender, System.EventArgs e)
        {
            var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

            bool success = await progress.Show(_viewModel.SendChangePhoneCodesAsync(progress.CancellationToken));

            if (success)
                BuildSnackbar(I18N.String(I18N.ChangePhoneResendVCodesSuccess), BaseTransientBottomBar.LengthLong).Show();
            else
                BuildSnackbar(_viewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
        }

        private async Task NextStepAsync()
        {
            // VerificationCodesSent selects the stage, so the same menu item first sends codes and
            // later submits the change.
            if (!_viewModel.VerificationCodesSent)
            {
                // An invalid number does nothing. After a successful send no UI work happens here;
                // the switch to the code panel is left to the binding set up in CreateView.
                if (_viewModel.PhoneNumberHolder.IsValid)
                {
                    var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

                    bool success = await progress.Show(_viewModel.SendChangePhoneCodesAsync(progress.CancellationToken));

                    if (!success)
                        BuildSnackbar(_viewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
                }
            }
            else
            {
                // Both codes must be valid; otherwise the tap is ignored without a message.
                if (_viewModel.SecurityCodeHolder.IsValid && _viewModel.VerificationCodeHolder.IsValid)
                {
                    var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

                    bool success = await progress.Show(_viewModel.ChangePhoneNumberAsync(progress.CancellationToken));

                    if (success)
                    {
                        // The fragment is popped first, and the success snackbar is built
                        // afterwards through the same fragment.
                        FragmentController.PopBackStack();
                        BuildSnackbar(I18N.String(I18N.ChangePhoneSuccess), BaseTransientBottomBar.LengthShort).Show();
                    }
                    else
                    {
                        BuildSnackbar(_viewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
                    }
                }
            }
        }
    }
}
