/*
 * Removes the account's phone number after checking a security code shown as emailed to the
 * current address. The view model is created in the same change-phone mode as the change-phone
 * screen. After initialization succeeds, the code request is started without waiting for it and
 * the layout is filled at once. The Remove menu item needs a valid security code, then calls
 * RemovePhoneNumberAsync behind a progress dialog and leaves the screen on success. The resend
 * button requests a fresh code.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Settings
{
    internal class RemovePhoneFragment : BaseSettingsChildFragment
    {
        public const string TAG = nameof(RemovePhoneFragment);

        private ChangeAccountInfoViewModel _viewModel;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Uses the ChangePhone mode, not a separate removal mode, but only the removal calls
            // are made on it.
            _viewModel = new ChangeAccountInfoViewModel(ChangeAccountInfoViewModel.Types.ChangePhone);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The generic code-entry layout is used, and its texts are set for removal in
            // CreateView.
            View view = WrapView(inflater, container, Resource.Layout.FlVCode);

            if (IsViewModelInitialized(_viewModel))
                CreateView(view);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.RemovePhoneTitle);

            if (!IsViewModelInitialized(_viewModel))
                BeginLoadingAsync().FireAndForget();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_remove, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_item_remove)
            {
                RemoveAsync().FireAndForget();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }


        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // Not awaited, so the view is built while the code request is still running; a
                // failure shows up later through SetError.
                SendInitialCodes().FireAndForget();
                
                // Sometimes the fragment gets dismissed while loading the Init. In that case, no point in recreating the view that will basically get vanished.
                if (View != null)
                    CreateView(View);
            }
        }

        private async Task SendInitialCodes()
        {
            // Reuses the password screen's fallback network error resource for a failed
            // removal-code request.
            if (!await _viewModel.SendRemovePhoneCodesAsync(CancellationToken))
                SetError(_viewModel.ErrorSummary, null, Resource.String.errorsHelper_changePassword_requestCodesUnknownFailedNetwork);
        }

        private void CreateView(View v)
        {
            // Top desc
            v.FindViewById<TextView>(Resource.Id.fccp_descTxt).Text = I18N.String(I18N.RemovePhoneSecurityCodePageTitle);
            // V code desc
            v.FindViewById<TextView>(Resource.Id.fccp_verificationCodeDescTxt).Text = I18N.Format(I18N.RemovePhoneSecurityCodeEmailedDesc, _viewModel.CurrentUserEmail);

            // The single code field is bound to SecurityCodeHolder, not VerificationCodeHolder,
            // which matches the emailed security code described above it.
            v.FindViewById<ValidatedEditText>(Resource.Id.fccp_v_vCodeTxt).SetUpBindings(_viewModel.SecurityCodeHolder, Bindings);

            v.FindViewById<Button>(Resource.Id.fccp_resendBtn).Click += ResendCodeClicked;
        }

        private async void ResendCodeClicked(object sender, System.EventArgs e)
        {
            var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

            bool success = await progress.Show(_viewModel.SendRemovePhoneCodesAsync(progress.CancellationToken));

            if (success)
                BuildSnackbar(I18N.String(I18N.RemovePhoneResendCodeSuccess), BaseTransientBottomBar.LengthLong).Show();
            else
                BuildSnackbar(_viewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
        }

        private async Task RemoveAsync()
        {
            // An invalid code makes the tap do nothing, without a message.
            if (_viewModel.SecurityCodeHolder.IsValid)
            {
                var progress = new FullscreenProgressDialog<bool>(Context, CancellationToken);

                bool success = await progress.Show(_viewModel.RemovePhoneNumberAsync(progress.CancellationToken));

                if (success)
                {
                    // Shows the success snackbar first and then pops the fragment off the back
                    // stack.
                    BuildSnackbar(I18N.String(I18N.RemovePhoneSuccess), BaseTransientBottomBar.LengthShort).Show();
                    FragmentController.PopBackStack();
                }
                else
                    BuildSnackbar(_viewModel.ErrorSummary, BaseTransientBottomBar.LengthLong).Show();
            }
        }
    }
}
