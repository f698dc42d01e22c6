/*
 * Second step of account creation. It rebuilds the entered account values and the login session
 * from its arguments, then asks for the emailed verification code and, when a phone number was
 * given, the texted security code. PIN text flows into the view model's code holders, and each PIN
 * change revalidates both codes, which governs whether Continue is enabled. Resend asks the view
 * model to send the codes again using the session. Continue completes the account and hands the
 * full name to LoginActivity for the welcome screen.
 */
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Activities;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Login
{
    class NewAccountVerificationFragment : BaseLoginFragment
    {
        public const string TAG = "NewAccountVerificationFragment";
        const string EmailKey = "Email";
        const string FullNameKey = "FullName";
        const string PasswordKey = "Password";
        const string PhoneNumberKey = "PhoneNumber";
        /// <summary>
        /// The session is kept in the Bundle as its JSON string, and OnCreate rebuilds it with the
        /// Session string constructor.
        /// </summary>
        const string SessionStringKey = "SessionString";

        ChangeAccountInfoViewModel _changeAccountInfoViewModel;

        LinearLayout _phoneNumberLayout;
        TextView _emailVerificationDetails;
        TextView _phoneVerificationDetails;
        TextView _resendCodesHeader;
        Button _resendCodesButton;

        PinCodeView _emailVerificationPin;
        PinCodeView _phoneVerificationPin;
        ProgressButton _continueButton;

        /// <summary>
        /// Session returned by account creation; both the resend call and the completion call take
        /// it.
        /// </summary>
        Session _loginSession;

        public static NewAccountVerificationFragment NewInstance(string email, string fullName, string password, string phoneNumber, Session session)
        {
            var arguments = new Bundle();
            arguments.PutString(EmailKey, email);
            arguments.PutString(FullNameKey, fullName);
            arguments.PutString(PasswordKey, password);
            arguments.PutString(PhoneNumberKey, phoneNumber);
            // A null session throws here, so callers pass only a successful creation result.
            arguments.PutString(SessionStringKey, session.ToJsonString());

            return new NewAccountVerificationFragment
            {
                Arguments = arguments
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string email = Arguments.GetString(EmailKey);
            string fullName = Arguments.GetString(FullNameKey);
            string password = Arguments.GetString(PasswordKey);
            string phoneNumber = Arguments.GetString(PhoneNumberKey);
            _loginSession = new Session(Arguments.GetString(SessionStringKey));

            // All step-one values go into a complete-account view model, so the verification calls
            // carry the same email, name, password and phone number.
            _changeAccountInfoViewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.CompleteAccount,
                                                                         email, fullName, password, phoneNumber);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ProfileCompletionView, container, false);

            _emailVerificationDetails = view.FindViewById<TextView>(Resource.Id.verification_sentence);
            _emailVerificationDetails.Text = I18N.Format(I18N.LoginProfileCompletionEmailVerifyDesc, _changeAccountInfoViewModel.EmailHolder.Value);
            _emailVerificationPin = view.FindViewById<PinCodeView>(Resource.Id.email_verification_pin);
            // A change in either PIN revalidates both codes. With no phone number the phone PIN is
            // never looked up and stays null, hence the null-conditional, and the security code is
            // then validated with null.
            _emailVerificationPin.PropertyChanged += delegate
            {
                _changeAccountInfoViewModel.VerificationCodeHolder.Validate(_emailVerificationPin.Text);
                _changeAccountInfoViewModel.SecurityCodeHolder.Validate(_phoneVerificationPin?.Text);
            };
            // MvvmLight bindings default to one way, so typed PIN text flows into
            // VerificationCodeHolder.Value and not back.
            Bindings.Add(new Binding<string, string>(_emailVerificationPin, () => _emailVerificationPin.Text,
                                                     _changeAccountInfoViewModel, () => _changeAccountInfoViewModel.VerificationCodeHolder.Value));

            #region Phone Number Verification
            // The phone section is shown only for a non-empty number. The same flag switches every
            // header, button label and snackbar message below between single-code and two-code
            // wording.
            bool hasPhoneNumber = !string.IsNullOrEmpty(_changeAccountInfoViewModel.PhoneNumberHolder.Value);
            if (hasPhoneNumber)
            {
                _phoneNumberLayout = view.FindViewById<LinearLayout>(Resource.Id.phone_verification);
                _phoneNumberLayout.Show();

                _phoneVerificationDetails = view.FindViewById<TextView>(Resource.Id.phone_verification_details);
                _phoneVerificationDetails.Text = I18N.Format(I18N.ChangeEmailSecurityCodeTextedDesc, _changeAccountInfoViewModel.PhoneNumberHolder.Value);
                _phoneVerificationPin = view.FindViewById<PinCodeView>(Resource.Id.phone_verification_pin);
                // Mirrors the email handler, so a change in either PIN updates both holders.
                _phoneVerificationPin.PropertyChanged += delegate
                {
                    _changeAccountInfoViewModel.VerificationCodeHolder.Validate(_emailVerificationPin.Text);
                    _changeAccountInfoViewModel.SecurityCodeHolder.Validate(_phoneVerificationPin.Text);
                };
                Bindings.Add(new Binding<string, string>(_phoneVerificationPin, () => _phoneVerificationPin.Text,
                                                         _changeAccountInfoViewModel, () => _changeAccountInfoViewModel.SecurityCodeHolder.Value));
            }
            #endregion

            _resendCodesHeader = view.FindViewById<TextView>(Resource.Id.verify_header);
            _resendCodesHeader.Text = I18N.String(!hasPhoneNumber ? I18N.LoginProfileCompletionVerifyHeaderSingle : I18N.LoginProfileCompletionVerifyHeaderMultiple);
            _resendCodesButton = view.FindViewById<Button>(Resource.Id.verify_resend_button);
            _resendCodesButton.Text = I18N.String(!hasPhoneNumber ? I18N.LoginProfileCompletionVerifyButtonSingle : I18N.LoginProfileCompletionVerifyButtonMultiple);
            // Resend reports its outcome only through a snackbar, with wording that matches one or
            // two codes; a failure appends the view model's error summary.
            _resendCodesButton.Click += async (sender, args) =>
            {
                if (await _changeAccountInfoViewModel.SendCompleteAccountCodesAsync(CancellationToken, _loginSession))
                {
                    BuildSnackbar(I18N.String(!hasPhoneNumber ? I18N.LoginVerificationCodeSent : I18N.LoginVerificationCodesSent)).Show();
                }
                else
                {
                    string errorString = I18N.Format(!hasPhoneNumber ? I18N.LoginVerificationCodeFailed : I18N.LoginVerificationCodesFailed,
                                                                  _changeAccountInfoViewModel.ErrorSummary);
                    BuildSnackbar(errorString).Show();
                }
            };

            _continueButton = view.FindViewById<ProgressButton>(Resource.Id.new_account_continue_button);
            // The spinner is set before the completion call and cleared after either outcome. The
            // LoginActivity cast requires this fragment to be hosted by that activity.
            _continueButton.SetOnClick(async (sender, args) =>
            {
                _continueButton.SetLoading(true);

                if (await _changeAccountInfoViewModel.CompleteAccountAsync(CancellationToken, _loginSession))
                {
                    ((LoginActivity)Activity).LaunchAccountCompleteFragment(_changeAccountInfoViewModel.FullNameHolder.Value);
                }
                else
                {
                    string errorString = I18N.Format(I18N.LoginCompleteAccountFailed, _changeAccountInfoViewModel.ErrorSummary);
                    BuildSnackbar(errorString).Show();
                }

                _continueButton.SetLoading(false);
            });
            // Continue is enabled only while the view model reports step two complete.
            Bindings.Add(new Binding<bool, bool>(_changeAccountInfoViewModel, () => _changeAccountInfoViewModel.CreateAccountButtonEnabledStepTwo,
                                                 _continueButton, () => _continueButton.Enabled));

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.LoginVerificationPageTitle);
        }
    }
}
