/*
 * Shows the account's email, phone number and time zone, with buttons that open the matching edit
 * screens, plus consent switches and buttons for requesting, erasing or terminating account data.
 * The view model is created once in OnCreate. Each OnResume either loads it or refreshes it, and
 * then CreateView rewrites every field and rewires every handler, so changes made on an edit
 * screen show up on return. Confirmation dialogs get this fragment as their result receiver and
 * carry one of the key constants as their tag, and OnPositiveResult picks its action from that
 * tag.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.OS;
using Android.Views;
using Android.Widget;

using Talratix.ViewModel;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Utils;
using GalaSoft.MvvmLight.Helpers;

using Extensions = Talratix.Extensions;

namespace Talratix.Droid.Fragments.Settings
{
    internal class AccountInfoFragment : BaseSettingsChildFragment, IMessageDialogResultReceiver
    {
        public const string TAG = "MyProfileAccountFragment";

        /// <summary>
        /// Dialog tags: the tag given to MessageDialogFragment.NewInstance comes back in the result
        /// callbacks and selects what happens next.
        /// </summary>
        public const string RemovePhoneKey = "removePhone";

        public const string TerminateAccountKey = "terminateAccount";

        public const string RequestDataKey = "requestData";

        /// <summary>
        /// Makes saves from quick repeated toggles of the consent switch run one at a time instead
        /// of overlapping.
        /// </summary>
        private readonly AsyncLock _toggleLock = new AsyncLock();

        /// <summary>
        /// Kept across view re-creation, so OnCreateView can fill a new view at once when data was
        /// loaded earlier.
        /// </summary>
        private AccountInfoViewModel _viewModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _viewModel = new AccountInfoViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = WrapView(inflater, container, Resource.Layout.content_account_info);
            // On the first creation the view model is not loaded yet, so the view stays empty
            // until BeginLoadingAsync finishes after OnResume.
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.SettingsAccountInfoPageTitle);
            Talratix.Extensions.FireAndForget(BeginLoadingAsync());
        }

        private async Task BeginLoadingAsync()
        {
            // The first resume loads the view model, and every later resume, for example on return
            // from ChangeEmailFragment, refreshes it. Both return false on failure, and the view
            // then keeps what it showed before.
            var success = IsViewModelInitialized(_viewModel) ? await _viewModel.RefreshAsync(CancellationToken) : await InitializeFragmentViewModelAsync(_viewModel);
            // View is null when the fragment's view was destroyed while loading ran, so there is
            // nothing left to fill.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        /// <summary>
        /// Can run several times on the same view, from OnCreateView and after each load, so each
        /// handler is removed before it is added. Without the -= every run would stack another
        /// handler, and one tap would open several screens.
        /// </summary>
        private void CreateView(View v)
        {
            v.FindViewById<TextView>(Resource.Id.EmailText).Text = _viewModel.EmailAddress;
            var changeEmailButton = v.FindViewById<Button>(Resource.Id.ChangeEmailButton);
            changeEmailButton.Click -= ChangeEmailClicked;
            changeEmailButton.Click += ChangeEmailClicked;

            // Only null shows the "none" text. The checks below use IsNullOrEmpty, so an empty
            // string shows blank text but still gets the add label and a hidden remove button.
            v.FindViewById<TextView>(Resource.Id.PhoneText).Text = _viewModel.PhoneNumber ?? I18N.String(I18N.SettingsAccountInfoPhoneNumberNone);
            var changePhoneButton = v.FindViewById<Button>(Resource.Id.ChangePhoneButton);
            changePhoneButton.Text = string.IsNullOrEmpty(_viewModel.PhoneNumber) ? I18N.String(I18N.SettingsAccountInfoPhoneAddButton) : I18N.String(I18N.SettingsAccountInfoPhoneChangeButton);
            changePhoneButton.Click -= ChangePhoneClicked;
            changePhoneButton.Click += ChangePhoneClicked;

            var removePhoneButton = v.FindViewById<Button>(Resource.Id.RemovePhoneButton);
            // Gone, rather than Invisible, also frees the button's layout space when there is no
            // number.
            removePhoneButton.Visibility = string.IsNullOrEmpty(_viewModel.PhoneNumber) ? ViewStates.Gone : ViewStates.Visible;
            removePhoneButton.Click -= RemovePhoneClicked;
            removePhoneButton.Click += RemovePhoneClicked;

            // timezona
            v.FindViewById<TextView>(Resource.Id.TimeZoneTextView).Text = _viewModel.TimeZone?.ToString();
            var changeTimeZoneButton = v.FindViewById<Button>(Resource.Id.TzChangeButton);
            changeTimeZoneButton.Click -= ChangeTimezoneClicked;
            changeTimeZoneButton.Click += ChangeTimezoneClicked;

            var changePwd = v.FindViewById<Button>(Resource.Id.ChangePasswordButton);
            changePwd.Click -= ChangePasswordClicked;
            changePwd.Click += ChangePasswordClicked;

            var promoSwitch = v.FindViewById<CloudSwitch>(Resource.Id.promo_consent_switch);
            // The two-way binding keeps MarketingConsent and the switch's Checked state in step.
            Bindings.Add(this.SetBinding(() => _viewModel.MarketingConsent, () => promoSwitch.Checked, BindingMode.TwoWay));
            // Assigned rather than added, so repeated CreateView runs still leave a single toggle
            // action.
            promoSwitch.ToggleAction = SaveSettings;

            // Souhlas s hostingem v USA
            Switch usHostingCheckBox = v.FindViewById<Switch>(Resource.Id.promo_consent_HostingUs_switch);
            usHostingCheckBox.Checked = true;
            usHostingCheckBox.Click -= USHostingClicked;
            usHostingCheckBox.Click += USHostingClicked;

            var requestData = v.FindViewById<Button>(Resource.Id.RequestUserDataButton);
            requestData.Click -= RequestDataClicked;
            requestData.Click += RequestDataClicked;

            // smazani dat
            var eraseUserData = v.FindViewById<Button>(Resource.Id.EraseUserDataButton);
            eraseUserData.Click -= DeleteDataClicked;
            eraseUserData.Click += DeleteDataClicked;

            // smazání účtu
            var terminateAccount = v.FindViewById<Button>(Resource.Id.TerminateAccountButton);
            terminateAccount.Click -= TerminateAccountClicked;
            terminateAccount.Click += TerminateAccountClicked;
        }

        private void ChangeEmailClicked(object sender, EventArgs e)
        {
            ChangeEmailFragment ChangeEmailFragment = new ChangeEmailFragment();
            FragmentController.LaunchFragment(ChangeEmailFragment, nameof(ChangeEmailFragment));
        }

        private void RemovePhoneClicked(object sender, EventArgs e)
        {
            // The phone is not removed here: a positive answer reaches OnPositiveResult under
            // RemovePhoneKey, which opens RemovePhoneFragment.
            MessageDialogFragment dialog = MessageDialogFragment.NewInstance(
                this,
                I18N.String(I18N.RemovePhoneHeading),
                I18N.String(I18N.RemovePhoneDesc),
                I18N.String(I18N.RemovePhoneSendVCode),
                I18N.String(I18N.RemovePhoneCancel),
                null,
                RemovePhoneKey);

            dialog.Show(FragmentManager, RemovePhoneKey);
        }

        private void ChangePhoneClicked(object sender, EventArgs e)
        {
            ChangePhoneFragment ChangePhoneFragment = new ChangePhoneFragment();
            FragmentController.LaunchFragment(ChangePhoneFragment, nameof(ChangePhoneFragment));
        }

        private void ChangeTimezoneClicked(object sender, EventArgs e)
        {
            ChangeTimezoneFragment fragment = new ChangeTimezoneFragment();
            FragmentController.LaunchFragment(fragment, nameof(ChangeTimezoneFragment));
        }

        private void ChangePasswordClicked(object sender, EventArgs e)
        {
            ChangePasswordFragment ChangePasswordFragment = new ChangePasswordFragment();
            FragmentController.LaunchFragment(ChangePasswordFragment, nameof(ChangePasswordFragment));
        }

        /// <summary>
        /// Wraps the view model's save result in an AsyncResult for the switch and shows the error
        /// summary on failure. The using block releases the lock even if the save throws.
        /// </summary>
        private async Task<AsyncResult> SaveSettings()
        {
            using (await _toggleLock.LockAsync())
            {
                var result = await _viewModel.SaveAccountSettingsAsync(CancellationToken);

                if (!result)
                {
                    this.BuildSnackbar(_viewModel.ErrorSummary).Show();
                }

                return new AsyncResult(result);
            }
        }

        private void USHostingClicked(object sender, EventArgs e)
        {
            // Only an accept label is given, and the tag is TerminateAccountKey, for which
            // OnPositiveResult has no case, so accepting just closes the dialog.
            MessageDialogFragment dialog = MessageDialogFragment.NewInstance(this,
                I18N.String(I18N.SettingsRetractDataConsentTitle),
                I18N.String(I18N.SettingsRetractDataConsentContent),
                I18N.String(I18N.SettingsAcceptDialogMessageButtonContent), null, null, TerminateAccountKey);

            dialog.Show(FragmentManager, TerminateAccountKey);

            var hostingSwitch = sender as Switch;
            // Turns the switch back on right after the tap, so it never stays off on this screen.
            hostingSwitch.Checked = true;
        }

        private void RequestDataClicked(object sender, EventArgs e)
        {
            MessageDialogFragment dialog = MessageDialogFragment.NewInstance(this,
                I18N.String(I18N.SettingsRequestPersonalDataDialogTitle),
                I18N.String(I18N.SettingsRequestPersonalDataDialogContent),
                I18N.String(I18N.SettingsRequestPersonalDataActionButton),
                I18N.String(I18N.SettingsRequestPersonalDataCancelButton), null, RequestDataKey);

            dialog.Show(FragmentManager, RequestDataKey);
        }

        private void DeleteDataClicked(object sender, EventArgs e)
        {
            // Shares TerminateAccountKey with the terminate and US-hosting dialogs, so the result
            // callbacks cannot tell the three apart.
            MessageDialogFragment dialog = MessageDialogFragment.NewInstance(this,
                I18N.String(I18N.SettingsEraseDataDialogTitle),
                I18N.String(I18N.SettingsEraseDataDialogContent),
                I18N.String(I18N.SettingsAcceptDialogMessageButtonContent), null, null, TerminateAccountKey);

            dialog.Show(FragmentManager, TerminateAccountKey);
        }

        private void TerminateAccountClicked(object sender, EventArgs e)
        {
            MessageDialogFragment dialog = MessageDialogFragment.NewInstance(this,
                I18N.String(I18N.SettingsTerminateAccountDialogTitle),
                I18N.String(I18N.SettingsTerminateAccountDialogContent),
                I18N.String(I18N.SettingsAcceptDialogMessageButtonContent), null, null, TerminateAccountKey);

            dialog.Show(FragmentManager, TerminateAccountKey);
        }

        /// <summary>
        /// As an async void method, its caller does not wait for the personal-data request to
        /// finish. Tags without a case are ignored.
        /// </summary>
        public async void OnPositiveResult(string tag)
        {
            switch (tag)
            {
                case RemovePhoneKey:
                    RemovePhoneFragment removePhoneFragment = new RemovePhoneFragment();
                    FragmentController.LaunchFragment(removePhoneFragment, nameof(RemovePhoneFragment));
                    break;

                case RequestDataKey:
                    // A false result puts the view model's ErrorSummary in a snackbar, and success
                    // shows nothing.
                    bool success = await _viewModel.RequestPersonalDataAsync(CancellationToken);
                    if (!success)
                    {
                        this.BuildSnackbar(_viewModel.ErrorSummary).Show();
                    }

                    break;
            }
        }

        /// <summary>
        /// Required by IMessageDialogResultReceiver. Cancel and neutral answers need no action
        /// here.
        /// </summary>
        public void OnNegativeResult(string tag)
        {
            ;
        }

        public void OnNeutralResult(string tag)
        {
            ;
        }
    }
}
