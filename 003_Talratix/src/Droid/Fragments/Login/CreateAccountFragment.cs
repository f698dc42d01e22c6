/*
 * First step of account creation. It takes the email chosen on the previous screen and collects
 * name, password with confirmation, and phone number through validated fields bound to a
 * ChangeAccountInfoViewModel. On Continue it creates the account through a LoginViewModel. A
 * successful creation returns a session, which is passed with the entered values to
 * NewAccountVerificationFragment; any failure keeps this screen and shows a snackbar. The email
 * travels in the fragment arguments and is copied into both view models in OnCreate, before
 * OnCreateView reads it.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Views;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Login
{
    class CreateAccountFragment : BaseLoginFragment
    {
        public const string TAG = "CreateAccountFragment";
        /// <summary>
        /// Bundle key shared by NewInstance and OnCreate; both must use the same key for the email
        /// to arrive.
        /// </summary>
        const string EmailKey = "Email";

        LoginViewModel _loginViewModel;
        ChangeAccountInfoViewModel _changeAccountInfoViewModel;

        TextView _emailTextView;
        ImageButton _editEmailButton;
        ValidatedEditText _name;
        ValidatedEditText _password;
        ValidatedEditText _confirmPassword;
        ValidatedEditText _phoneNumber;
        ProgressButton _continueButton;

        /// <summary>
        /// Passing the email through Arguments rather than a field lets Android restore it when it
        /// recreates the fragment.
        /// </summary>
        public static CreateAccountFragment NewInstance(string email)
        {
            var arguments = new Bundle();
            arguments.PutString(EmailKey, email);

            return new CreateAccountFragment
            {
                Arguments = arguments
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _loginViewModel = new LoginViewModel();
            _loginViewModel.EmailHolder.Value = Arguments.GetString(EmailKey);
            _changeAccountInfoViewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.CompleteAccount);
            // The account-info view model receives a copy of the same email, so both view models
            // start from the value in the arguments.
            _changeAccountInfoViewModel.EmailHolder.Value = _loginViewModel.EmailHolder.Value;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.NewAccountView, container, false);

            _emailTextView = view.FindViewById<TextView>(Resource.Id.new_account_email_text_view);
            _emailTextView.Text = _loginViewModel.EmailHolder.Value;
            _editEmailButton = view.FindViewById<ImageButton>(Resource.Id.new_account_edit_email_button);
            // Editing the email goes back by popping this fragment off the back stack, which also
            // drops what was typed here.
            _editEmailButton.Click += (sender, args) => FragmentController.PopBackStack();

            _name = view.FindViewById<ValidatedEditText>(Resource.Id.new_account_name_edit_layout);
            _name.SetUpBindings(_changeAccountInfoViewModel.FullNameHolder, Bindings);

            _password = view.FindViewById<ValidatedEditText>(Resource.Id.new_account_password_edit_layout);
            _password.SetUpBindings(_changeAccountInfoViewModel.PasswordHolder, Bindings);

            _confirmPassword = view.FindViewById<ValidatedEditText>(Resource.Id.new_account_password_confirm_edit_layout);
            // The confirm field binds to the confirmation holder nested inside the password
            // holder, not to a separate top-level holder.
            _confirmPassword.SetUpBindings(_changeAccountInfoViewModel.PasswordHolder.PasswordConfirmHolder, Bindings);

            _phoneNumber = view.FindViewById<ValidatedEditText>(Resource.Id.new_account_phone_edit_layout);
            _phoneNumber.SetUpBindings(_changeAccountInfoViewModel.PhoneNumberHolder, Bindings);

            _continueButton = view.FindViewById<ProgressButton>(Resource.Id.new_account_continue_button);
            _continueButton.SetOnClick(ContinueButton_Click);

            // The button's Enabled state follows CreateAccountButtonEnabledStepOne, so taps are
            // possible only while step one reports complete; the click handler still re-verifies.
            Bindings.Add(new Binding<bool, bool>(_changeAccountInfoViewModel, () => _changeAccountInfoViewModel.CreateAccountButtonEnabledStepOne,
                                                 _continueButton, () => _continueButton.Enabled));

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.LoginPageTitle);
        }

        /// <summary>
        /// Async void event handler. The spinner turns on at the start and off after whichever
        /// branch ran: local validation failing, creation failing, or creation succeeding and the
        /// next fragment launching.
        /// </summary>
        async void ContinueButton_Click(object sender, System.EventArgs e)
        {
            _continueButton.SetLoading(true);

            // Local validation comes first, so invalid input makes no network call; this failure
            // reports the account-info view model's error summary.
            if (_changeAccountInfoViewModel.VerifyAccountInfo())
            {
                // Create the new account - returning the session object if successful.
                Session session = await _loginViewModel.CreateNewAccountAsync(_changeAccountInfoViewModel.PhoneNumberHolder.GetE164Number(),
                    CancellationToken);

                // A null session means creation failed, and the error text then comes from the
                // login view model rather than the account-info one.
                if (session != null)
                {
                    // The phone number is passed in E.164 form, the same form sent to the create
                    // call. The session is handed over so the next screen can send codes and
                    // complete the account.
                    FragmentController.LaunchFragment(NewAccountVerificationFragment.NewInstance(_loginViewModel.EmailHolder.Value,
                                                               _changeAccountInfoViewModel.FullNameHolder.Value,
                                                               _changeAccountInfoViewModel.PasswordHolder.Value,
                                                               _changeAccountInfoViewModel.PhoneNumberHolder.GetE164Number(),
                                                               session),
                                                      NewAccountVerificationFragment.TAG);
                }
                else
                {
                    string errorString = I18N.Format(I18N.LoginCompleteAccountFailed, _loginViewModel.ErrorSummary);
                    BuildSnackbar(errorString).Show();
                }
            }
            else
            {
                string errorString = I18N.Format(I18N.LoginCompleteAccountFailed, _changeAccountInfoViewModel.ErrorSummary);
                BuildSnackbar(errorString).Show();
            }

            _continueButton.SetLoading(false);
        }
    }
}
