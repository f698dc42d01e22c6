/*
 * Drives the sign-in screen: it binds the email and password inputs to a LoginViewModel, submits a
 * login when the button is tapped or Enter is pressed, and routes the outcome to the next screen.
 * The view model is created in OnCreate and loaded in OnResume. CreateView wires bindings and
 * handlers once that load has happened, either directly from OnCreateView or after
 * BeginLoadingAsync finishes. A successful login makes a permission request, and the permission
 * callback then continues to the main activity.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Internal;
using Android.Support.Transitions;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using System.Threading.Tasks;
using Android;
using Android.Content.PM;

namespace Talratix.Droid.Fragments.Login
{
    internal class LoginFragment : BaseLoginFragment
    {
        public const string TAG = "LoginFragment";

        private LoginViewModel _viewModel;
        private LinearLayout _rootLayout;
        private LinearLayout _passwordSection;
        private ValidatedEditText _email;
        private ValidatedEditText _password;
        private ProgressButton _loginButton;
        private TextView _errorView;
        private Button _resetPasswordButton;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new LoginViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Controls are looked up on every view creation, so the fields point at the current
            // view hierarchy even before CreateView has run.
            var view = WrapView(inflater, container, Resource.Layout.fragment_login);

            _rootLayout = view.FindViewById<LinearLayout>(Resource.Id.relativeLayout);
            _passwordSection = view.FindViewById<LinearLayout>(Resource.Id.passwordSection);
            _email = view.FindViewById<ValidatedEditText>(Resource.Id.editEmail);
            _password = view.FindViewById<ValidatedEditText>(Resource.Id.editPassword);
            _errorView = view.FindViewById<TextView>(Resource.Id.errorTextView);
            _loginButton = view.FindViewById<ProgressButton>(Resource.Id.loginButton);
            _resetPasswordButton = view.FindViewById<Button>(Resource.Id.resetPasswordButton);

            // A view recreated after the view model has loaded is wired at once; otherwise
            // OnResume starts the load and CreateView runs afterwards.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.LoginPageTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private void CreateView(View view)
        {
            _email.SetUpBindings(_viewModel.EmailHolder, Bindings);
            _password.SetUpBindings(_viewModel.Password, Bindings);

            _loginButton.SetOnClick(LoginButton_Click);

            // Removing the handler before adding it keeps a single subscription when CreateView
            // runs more than once on the same controls.
            _resetPasswordButton.Click -= ResetPasswordButton_Click;
            _resetPasswordButton.Click += ResetPasswordButton_Click;

            _email.RequestFocus();
            _email.EnterPressed -= LoginButton_Click;
            _email.EnterPressed += LoginButton_Click;

            _password.EnterPressed -= LoginButton_Click;
            _password.EnterPressed += LoginButton_Click;
        }

        private async Task BeginLoadingAsync()
        {
            await InitializeFragmentViewModelAsync(_viewModel, retryButtonEventHandler: null);

            // View is read after the await because the fragment's view may be gone by then;
            // CreateView is skipped when it is null.
            var localView = View;
            if (localView != null)
            {
                CreateView(localView);
            }
        }

        private async void LoginButton_Click(object sender, EventArgs e)
        {
            // The button shows progress and any earlier error is hidden before validation.
            // Progress is turned off again after the outcome is shown.
            _loginButton.SetLoading(true);
            ConfigureError(false);
            UiUtil.HideSoftKeyboard(Context, _email.WindowToken);

            bool emailIsValid = _viewModel.PerformEmailValidation();
            if (emailIsValid)
            {
                await DoLoginAsync();
            }
            else
            {
                ConfigureError(true, I18N.String(I18N.LoginVerifyEmailError));
            }

            // HasError is checked after either branch, so when both apply the view model's error
            // summary replaces the verify-email message.
            if (_viewModel.HasError)
            {
                ConfigureError(true, _viewModel.ErrorSummary);
            }

            _loginButton.SetLoading(false);
        }

        private void ResetPasswordButton_Click(object sender, EventArgs e)
        {
            FragmentController.LaunchFragment(ForgotPasswordFragment.NewInstance(_email.Text), "ChangePasswordFragment");
        }

        private async Task<bool> DoLoginAsync(bool tosAccepted = false)
        {
            // A null result yields false with no navigation. Otherwise the first matching flag
            // below picks the next step, and the method returns LoginSuccess.
            var loginResult = await _viewModel.TryLoginAsync(tosAccepted, CancellationToken);

            if (loginResult == null)
            {
                return false;
            }

            if (loginResult.LoginSuccess)
            {
                RequestLocationPermission(true);
            }
            else
            {
                if (loginResult.NeedPassword)
                {
                    // The password section is revealed so the user can enter a password and tap
                    // login again.
                    _passwordSection.Show();
                }
                else if (loginResult.NotInvited)
                {
                    FragmentController.LaunchFragment(NoBetaInviteFragment.NewInstance(_viewModel.EmailHolder.Value), "NoBetaInviteFragment");
                }
                else if (loginResult.AccountDisabled)
                {
                    FragmentController.LaunchFragment(new AccountDisabledFragment(), "AccountDisabledFragment");
                }
                else if (loginResult.NeedTOSAccepted)
                {
                    var view = LayoutInflater.FromContext(Context).Inflate(Resource.Layout.layout_tos, null);
                    WebView webView = view.FindViewById<WebView>(Resource.Id.webView);
                    // The terms page loads into a WebView inside a dialog. Accepting re-runs this
                    // method with tosAccepted set to true, and that second result goes through the
                    // same branches.
                    webView.LoadUrl(AppContext.LocalDataModel.TermsUri().ToString());

                    new AlertDialog.Builder(Context)
                        .SetView(view)
                        .SetPositiveButton(Resource.String.tos_dialog_okay, async (sender, args) =>
                        {
                            await DoLoginAsync(true);
                        }).SetNegativeButton(Resource.String.tos_dialog_cancel, (sender, args) =>
                        {
                            (sender as AlertDialog)?.Dismiss();
                        }).Show();
                }
                else if (loginResult.NeedCompleteAccount)
                {
                    FragmentController.LaunchFragment(CreateAccountFragment.NewInstance(_viewModel.EmailHolder.Value), "CreateAccountFragment");
                }
            }

            return loginResult.LoginSuccess;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Only the request code used for the permission request is handled. It continues to
            // the main activity without reading grantResults, so it proceeds even if permissions
            // are denied.
            if (requestCode == AllPermissionsRequest)
            {
                ContinueToMainActivity();
            }
        }
        
        private void ConfigureError(bool visible, string errorText = "")
        {
            // The delayed transition starts before the text and visibility change, so the layout
            // change inside the root layout is animated. The default empty text clears the message
            // when it is hidden.
            TransitionManager.BeginDelayedTransition(_rootLayout);
            _errorView.Text = errorText;
            _errorView.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
