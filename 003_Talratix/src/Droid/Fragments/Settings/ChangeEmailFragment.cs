/*
 * Runs a two-step email change backed by ChangeAccountInfoViewModel in change-email mode. The
 * first step shows the new-email input, and the Next menu item sends the security and verification
 * codes. A binding on VerificationCodesSent then swaps to the code-entry section and fills its
 * explanatory texts. In the second step Next submits both codes, and success pops the fragment.
 * The view model loads in OnResume, and the controls are wired only after that load succeeds.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using System;
using System.Threading.Tasks;
using Talratix.Droid.Fragments.Login;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Settings
{
    internal class ChangeEmailFragment : BaseSettingsChildFragment
    {
        public const string TAG = "ChangeEmailFragment";

        private ChangeAccountInfoViewModel _viewModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.ChangeEmail);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_change_email);
                        
            // A view recreated after the view model has loaded is wired at once; otherwise
            // BeginLoadingAsync wires it after loading.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.ChangeEmailTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Adds the Next item, which OnOptionsItemSelected turns into a call to NextStepAsync.
            inflater.Inflate(Resource.Menu.next_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.next_miitem)
            {
                // Returning true marks the item as handled; the async step runs without being
                // awaited.
                NextStepAsync().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel, retryButtonEventHandler: null);

            var localView = View;
            // CreateView runs only when the load succeeded and the view still exists after the
            // await.
            if (localView != null && success)
            {
                CreateView(localView);
            }
        }

        private void CreateView(View v)
        {
            var emailLl = v.FindViewById<LinearLayout>(Resource.Id.emailLl);
            var codeLl = v.FindViewById<LinearLayout>(Resource.Id.codeLl);

            // The screen always opens in the email step; only the VerificationCodesSent binding
            // switches it to the code step.
            emailLl.Show();
            codeLl.Hide();

            var securityCodeHdrTxt = v.FindViewById<TextView>(Resource.Id.securityCodeHdrTxt);
            var securityCodeDescTxt = v.FindViewById<TextView>(Resource.Id.securityCodeDescTxt);
            var verificationCodeDescTxt = v.FindViewById<TextView>(Resource.Id.verificationCodeDescTxt);

            Bindings.Add(_viewModel.SetBinding(() => _viewModel.VerificationCodesSent)
                .WhenSourceChanges(() =>
                {
                    // The heading and description depend on where the security code went: texted
                    // to the phone number or emailed to the current address. The verification-code
                    // description names the new email.
                    if (_viewModel.VerificationCodesSent)
                    {
                        securityCodeHdrTxt.Text = _viewModel.SecurityCodeSentToPhone
                            ? I18N.String(I18N.ChangeEmailSecurityCodeTextedHeading)
                            : I18N.String(I18N.ChangeEmailSecurityCodeEmailedHeading);

                        securityCodeDescTxt.Text = _viewModel.SecurityCodeSentToPhone
                            ? I18N.Format(I18N.ChangeEmailSecurityCodeTextedDesc, _viewModel.PhoneNumberHolder.Value)
                            : I18N.Format(I18N.ChangeEmailSecurityCodeEmailedDesc, _viewModel.CurrentUserEmail);

                        verificationCodeDescTxt.Text = I18N.Format(I18N.ChangeEmailVerificationCodeNewEmailDesc, _viewModel.EmailHolder.Value);

                        // Sections swap only when VerificationCodesSent is true; a false value
                        // leaves the current section as it is.
                        emailLl.Hide();
                        codeLl.Show();
                    }
                }));


            var emailEdit = v.FindViewById<ValidatedEditText>(Resource.Id.emailEt);
            emailEdit.SetUpBindings(_viewModel.EmailHolder, Bindings);

            var securityCodeEdit = v.FindViewById<ValidatedEditText>(Resource.Id.securityCodeEdit);
            securityCodeEdit.SetUpBindings(_viewModel.SecurityCodeHolder, Bindings);

            var verificationCodeEdit = v.FindViewById<ValidatedEditText>(Resource.Id.verificationCodeEdit);
            verificationCodeEdit.SetUpBindings(_viewModel.VerificationCodeHolder, Bindings);

            var resendCodeButton = v.FindViewById<Button>(Resource.Id.resendCodeBtn);
            resendCodeButton.Click += ResendCodeClicked;
        }

        private async void ResendCodeClicked(object sender, EventArgs e)
        {
            // The dialog runs the send task with its own token and returns the task's result.
            // Success and failure are both reported by snackbar, and failure shows the view
            // model's error summary.
            var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);

            if (await dialog.Show(_viewModel.SendChangeEmailCodesAsync(dialog.CancellationToken)))
            {
                this.BuildSnackbar(I18N.String(I18N.ChangeEmailResendVCodesSuccess), Snackbar.LengthLong).Show();
            }
            else
            {
                this.BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
            }
        }

        private async Task NextStepAsync()
        {
            // VerificationCodesSent decides the step: before the codes are sent, Next sends them;
            // afterwards, Next submits the change.
            if (!_viewModel.VerificationCodesSent)
            {
                // With an invalid email Next does nothing here. A successful send shows no
                // message, because the section switch comes from the binding.
                if (_viewModel.EmailHolder.IsValid)
                {
                    var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
                    if (!await dialog.Show(_viewModel.SendChangeEmailCodesAsync(dialog.CancellationToken)))
                    {
                        this.BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
                    }
                }
            }
            else
            {
                // Both codes must be valid before the change request is sent; otherwise Next does
                // nothing.
                if (_viewModel.SecurityCodeHolder.IsValid && _viewModel.VerificationCodeHolder.IsValid)
                {
                    var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
                    if (await dialog.Show(_viewModel.ChangeEmailAsync(dialog.CancellationToken)))
                    {
                        // The fragment is popped before the success snackbar is built and shown.
                        FragmentController.PopBackStack();

                        this.BuildSnackbar(I18N.String(I18N.ChangeEmailSuccess), Snackbar.LengthShort).Show();
                    }
                    else
                    {
                        this.BuildSnackbar(_viewModel.ErrorSummary, Snackbar.LengthLong).Show();
                    }
                }
            }
        }
    }
}
