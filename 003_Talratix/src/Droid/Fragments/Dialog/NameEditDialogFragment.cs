/*
 * Runs a dialog for renaming either an app or a device, chosen by ItemType and backed by an
 * AppNameViewModel or DeviceNameViewModel built in OnCreate from the arguments bundle. It starts
 * on a loading spinner. Once the view model is initialized, apps go straight to the name editor,
 * while devices first show a warning the user must confirm. Saving first asks the view model for a
 * normal save; returned name-change errors switch the dialog to a forced-save screen, and any
 * failure shows an error screen. Every screen reuses the same header, message, edit box and two
 * buttons, and a successful save raises NameChanged and dismisses.
 */
using System;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.ViewModel;
using Serilog;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Talratix.Droid.Fragments.Dialog
{
    class NameEditDialogFragment : Abstract.BaseDialogFragment
    {
        public const string TAG = "NameEditDialogFragment";
        private const string NameKey = "name";
        private const string OwnerNameKey = "ownerName";
        private const string TypeKey = "type";

        private string _name;
        private string _ownerName;
        private ItemType _type;
        private NameEditViewModel _viewModel;

        /// <summary>
        /// These views are shared by every screen state. Each Show method sets their text,
        /// visibility and click handlers afresh.
        /// </summary>
        private ProgressBar _loadingSection;
        private LinearLayout _contentSection;
        private TextView _hdrText;
        private TextView _messageText;
        private ValidatedEditText _nameEdit;
        private Button _cancelBtn;
        private Button _actionBtn;

        public delegate void NameChangedHandler(string newName);
        /// <summary>
        /// Raised with the edited name after a successful normal or forced save, just before the
        /// dialog dismisses.
        /// </summary>
        public event NameChangedHandler NameChanged;

        public static NameEditDialogFragment NewInstance(ItemType type, string name, string ownerName)
        {
            var fragment = new NameEditDialogFragment();
            var bundle = new Bundle();
            bundle.PutString(NameKey, name);
            bundle.PutString(OwnerNameKey, ownerName);
            bundle.PutInt(TypeKey, (int)type);
            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _name = Arguments.GetString(NameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);
            _type = (ItemType)Arguments.GetInt(TypeKey);

            // Any type other than App, including an out-of-range int, gets the device view model.
            // CreateView makes the same test, so the screen shown matches the view model.
            if (_type == ItemType.App)
                _viewModel = new AppNameViewModel(_name, _ownerName);
            else
                _viewModel = new DeviceNameViewModel(_name, _ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.dialog_name_edit, container);
            _loadingSection = view.FindViewById<ProgressBar>(Resource.Id.edit_loading_section);
            _contentSection = view.FindViewById<LinearLayout>(Resource.Id.edit_content_layout);
            _hdrText = view.FindViewById<TextView>(Resource.Id.hdr_text);
            _messageText = view.FindViewById<TextView>(Resource.Id.message_text);
            _cancelBtn = view.FindViewById<Button>(Resource.Id.cancel_btn);
            _actionBtn = view.FindViewById<Button>(Resource.Id.action_btn);
            _nameEdit = view.FindViewById<ValidatedEditText>(Resource.Id.event_title_entry);

            // Taps outside the dialog do not close it, so a stray touch cannot abandon an edit or
            // a save in progress.
            Dialog.SetCanceledOnTouchOutside(false);

            // The spinner shows until a screen is chosen. If the view model is already
            // initialized, the screen is built at once instead of waiting for loading.
            _loadingSection.Show();
            _contentSection.Invisible();
            if(_viewModel.Initialized)
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Loading starts only while the view model is not initialized. Otherwise only
            // observation is restarted, which pairs with the StopObservingAsync call in OnPause.
            if (!_viewModel.Initialized)
            {
                BeginLoadingAsync().FireAndForget();
            }
            else
                _viewModel.StartObservingAsync(CancellationToken).FireAndForget();
        }

        public override void OnPause()
        {
            base.OnPause();
            _viewModel.StopObservingAsync(CancellationToken).FireAndForget();
            // The dialog is dismissed on every pause, so a rename cannot be continued after the
            // user leaves the screen.
            Dismiss();
        }

        private async Task BeginLoadingAsync()
        {
            // A false result shows the error screen with only a close button. Observation starts
            // only after a successful init.
            if (!await _viewModel.InitAsync(CancellationToken))
            {
                ShowError(_viewModel.ErrorSummary);
                return;
            }

            _viewModel.StartObservingAsync(CancellationToken).FireAndForget();
            CreateView(View);
        }

        private void CreateView(View v)
        {
            if(_type == ItemType.App)
                ShowNameEdit();
            else
                ShowDeviceRenameWarning();
        }

        private void ShowError(string errorSummary)
        {
            _messageText.Text = errorSummary;
            _cancelBtn.Text = I18N.String(I18N.CommonNameChangeErrorPrimaryAction);

            // A handler is removed before it is added, so repeated switches between screens never
            // stack duplicate subscriptions. A button with two copies of a handler would run it
            // twice on one tap.
            _cancelBtn.Click -= CancelClicked;
            _cancelBtn.Click += CancelClicked;

            _messageText.Show();
            _nameEdit.Hide();
            _cancelBtn.Show();
            _actionBtn.Hide();

            _loadingSection.Hide();
            _contentSection.Show();
        }

        private void ShowDeviceRenameWarning()
        {
            _hdrText.Text = I18N.String(I18N.DeviceNameChangeRepercussionTitle);
            _messageText.Text = I18N.String(I18N.DeviceNameChangeRepercussionContent);
            _cancelBtn.Text = I18N.String(I18N.DshChangeNameDialogCancelActionLabel);
            _actionBtn.Text = I18N.String(I18N.DeviceNameChangeRepercussionPrimaryLabel);

            // All three action handlers are removed before one is added because the same action
            // button moves between the warning, save and force-save roles.
            _cancelBtn.Click -= CancelClicked;
            _cancelBtn.Click += CancelClicked;
            _actionBtn.Click -= WarningConfirmClicked;
            _actionBtn.Click -= SaveClicked;
            _actionBtn.Click -= ForceSaveClicked;
            _actionBtn.Click += WarningConfirmClicked;

            _messageText.Show();
            _nameEdit.Hide();
            _cancelBtn.Show();
            _actionBtn.Show();

            _loadingSection.Hide();
            _contentSection.Show();
        }

        private void ShowNameEdit()
        {
            _hdrText.Text = I18N.String(I18N.DshChangeNameDialogTitle);
            _cancelBtn.Text = I18N.String(I18N.DshChangeNameDialogCancelActionLabel);
            _actionBtn.Text = I18N.String(I18N.DshChangeNameDialogPrimaryActionLabel);

            // The edit box is bound to the view model through the fragment's Bindings. This runs
            // each time the editor is shown, including after the device warning is confirmed.
            _nameEdit.SetUpBindings(_viewModel, Bindings);

            _cancelBtn.Click -= CancelClicked;
            _cancelBtn.Click += CancelClicked;
            _actionBtn.Click -= WarningConfirmClicked;
            _actionBtn.Click -= SaveClicked;
            _actionBtn.Click -= ForceSaveClicked;
            _actionBtn.Click += SaveClicked;

            _messageText.Hide();
            _nameEdit.Show();
            _cancelBtn.Show();
            _actionBtn.Show();

            _loadingSection.Hide();
            _contentSection.Show();
        }

        private void ShowForce(List<NameChangeError> errors)
        {
            // Item1 of the alert content decides whether a forced save is offered, and Item2 is
            // extra text added below the can't-change line. When Item1 is false, the action button
            // is hidden and the cancel button takes the error-screen label.
            var response = NameChangeUtil.GetAlertContent(errors, _viewModel.EditedName, _viewModel.Name, false);
            _hdrText.Text = I18N.String(I18N.DshChangeNameDialogTitle);
            _messageText.Text = $"{I18N.Format(I18N.DshChangeNameDialogCantChangeMessage, _viewModel.EditedName)}\n" +
                                $"{response.Item2}";
            _cancelBtn.Text = I18N.String(I18N.DshChangeNameDialogCancelActionLabel);
            _actionBtn.Text = I18N.String(I18N.DshChangeNameDialogSecondaryActionLabel);

            _cancelBtn.Click -= CancelClicked;
            _cancelBtn.Click += CancelClicked;
            _actionBtn.Click -= WarningConfirmClicked;
            _actionBtn.Click -= SaveClicked;
            _actionBtn.Click -= ForceSaveClicked;
            _actionBtn.Click += ForceSaveClicked;

            _messageText.Show();
            _nameEdit.Hide();
            if (response.Item1) _actionBtn.Show();
            else
            {
                _actionBtn.Hide();
                _cancelBtn.Text = I18N.String(I18N.CommonNameChangeErrorPrimaryAction);
            }
            _cancelBtn.Show();

            _loadingSection.Hide();
            _contentSection.Show();
        }

        private void WarningConfirmClicked(object sender, EventArgs e)
        {
            ShowNameEdit();
        }

        private async void SaveClicked(object sender, EventArgs e)
        {
            // An invalid edited name makes the tap do nothing.
            if (_viewModel.EditedNameIsValid)
            {
                _loadingSection.Show();
                _contentSection.Invisible();
                // The first attempt passes false, so name-change errors come back in the result
                // instead of the name being saved regardless.
                var result = await _viewModel.SaveEditedNameAsync(false, AppContext.LogoutToken);

                _loadingSection.Hide();
                _contentSection.Show();
                // There are three outcomes. Success with a non-empty error list, for example one
                // reported error, goes to the force screen. Failure shows the error summary.
                // Success with an empty list completes the rename.
                if (result.Success && result.Data.Count > 0)
                    ShowForce(result.Data);
                else if (!result.Success)
                    ShowError(_viewModel.ErrorSummary);
                else
                {
                    NameChanged?.Invoke(_viewModel.EditedName);
                    Dismiss();
                }
            }
        }

        /// <summary>
        /// Subscribed only by ShowForce. Passing true asks the view model to save despite the
        /// listed errors, and any failure goes to the error screen rather than back to the force
        /// screen.
        /// </summary>
        private async void ForceSaveClicked(object sender, EventArgs e)
        {
            _loadingSection.Show();
            _contentSection.Invisible();
            var result = await _viewModel.SaveEditedNameAsync(true, AppContext.LogoutToken);

            _loadingSection.Hide();
            _contentSection.Show();
            if (!result.Success)
                ShowError(_viewModel.ErrorSummary);
            else
            {
                NameChanged?.Invoke(_viewModel.EditedName);
                Dismiss();
            }
        }

        private void CancelClicked(object sender, EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// Stored in the arguments as its int value, with App as 0 and Device as 1.
        /// </summary>
        public enum ItemType
        {
            App,
            Device
        }
    }
}
