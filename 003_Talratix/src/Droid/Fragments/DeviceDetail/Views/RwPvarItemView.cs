/*
 * Edits a read-write variable on a device detail card and sends the edit. SetVariable picks a
 * holder by the variable's type, parses the current value into it and shows the one matching
 * editor: number, string, enum or object. Its bindings carry the variable's value into the editor,
 * the editor's value into the holder, the holder's error message back into the editor, and the
 * holder's validity into the Save button's enabled state. Save runs the view model's apply call
 * behind a progress dialog and shows a snackbar when it does not finish. Cancel resets the holder
 * and collapses the card.
 */
using Android.Content;
using Talratix.Model;
using Talratix.ViewModel;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common;
using GalaSoft.MvvmLight.Command;
using Talratix.Droid.Fragments.Common.Abstract;
using GalaSoft.MvvmLight.Helpers;
using Android.Support.Design.Widget;
using Android.Widget;
using Android.Views;
using System.Threading;
using Android.Support.V4.Content;
using Talratix.Droid;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    class RwPvarItemView : BasePvarItemView
    {
        private readonly SoftPanelNumberView _numberView;
        private readonly SoftPanelEnumView _enumView;
        private readonly SoftPanelStringView _stringView;
        private readonly SoftPanelObjectView _objectView;
        private readonly Button _saveButton;
        private readonly Button _cancelButton;
        /// <summary>
        /// Kept from construction because each SetVariable call builds a new Save listener that
        /// needs this token for its dialog.
        /// </summary>
        private readonly CancellationToken _cancellationToken;

        public RwPvarItemView(Context context, CancellationToken ctoken) : base(context)
        {
            _cancellationToken = ctoken;
            // Only the read-write stub is inflated, and this has to happen before the editor and
            // button lookups below.
            RwVariableViewStub.Inflate();
            CommandViewStub.Hide();
            RVariableViewStub.Hide();
            _numberView = FindViewById<SoftPanelNumberView>(Resource.Id.number_view);
            _enumView = FindViewById<SoftPanelEnumView>(Resource.Id.enum_view);
            _stringView = FindViewById<SoftPanelStringView>(Resource.Id.string_view);
            _objectView = FindViewById<SoftPanelObjectView>(Resource.Id.patch_value_object_view);
            _saveButton = FindViewById<Button>(Resource.Id.save_button);
            _cancelButton = FindViewById<Button>(Resource.Id.cancel_button);
        }

        public override void SetVariable(VariableViewModel pvar, BaseSoftPanelViewModel viewModel, BaseFragment hostFragment, int position)
        {
            base.SetVariable(pvar, viewModel, hostFragment, position);

            VariableHolder variableholder;

            // Object variables get the object holder; every other type gets the flat holder.
            if (pvar.VariableDef.Type == VarType.Object)
            {
                variableholder = new ObjectVariableHolder(pvar);
            }
            else
            {
                variableholder = new FlatVariableHolder(pvar);
            }

            // The holder is filled from the variable's value and timestamp before any editor is
            // set up, so it holds its own parsed copy from the start.
            variableholder.ParseObject(pvar.Value, pvar.Timestamp);

            // The editor kind is read from the holder's definition, while SetData below is given
            // the variable's own definition.
            var variableType = BaseSoftPanelParamView.GetItemVariableType(variableholder.VariableDef);

            BaseSoftPanelParamView paramView;
            // Each case shows one editor and hides the other three, so a reused card never shows
            // two editors at once. Any kind outside the four throws.
            switch (variableType)
            {
                case BaseSoftPanelParamView.ItemVariableType.Number:
                    paramView = _numberView;
                    new BaseSoftPanelParamView[] { _enumView, _stringView, _objectView }.ForEach(v => v.Hide());
                    break;
                case BaseSoftPanelParamView.ItemVariableType.String:
                    paramView = _stringView;
                    new BaseSoftPanelParamView[] { _enumView, _numberView, _objectView }.ForEach(v => v.Hide());
                    break;
                case BaseSoftPanelParamView.ItemVariableType.Enum:
                    paramView = _enumView;
                    new BaseSoftPanelParamView[] { _numberView, _stringView, _objectView }.ForEach(v => v.Hide());
                    break;
                case BaseSoftPanelParamView.ItemVariableType.Object:
                    paramView = _objectView;
                    new BaseSoftPanelParamView[] { _enumView, _stringView, _numberView }.ForEach(v => v.Hide());
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            paramView.Show();

            // The editor gets the variable's definition, its current value and the host fragment;
            // false is passed for shouldShowTitleAndDescription.
            paramView.SetData(pvar.VariableDef, false, pvar.Value, HostFragment);

            // bind the params view value to the variable holder
            Bindings.Add(new Binding<object, object>(paramView, () => paramView.Value,
                                                     variableholder, () => variableholder.Value)
                             .ConvertSourceToTarget(o => o));
            // bind the pvar value to the params view
            Bindings.Add(new Binding<object, object>(pvar, () => pvar.Value,
                                                     paramView, () => paramView.Value)
                             .ConvertSourceToTarget(o => o));


            // any time the parse-r changes the error message, make the params view show it.
            // Note that it's a one way bind, changes from the params view don't get propagated back to the virtual var.
            Bindings.Add(new Binding<object, object>(variableholder, () => variableholder.ErrorMessage)
                             .WhenSourceChanges(() => paramView.ErrorMessage = variableholder.ErrorMessage));


            // Sync the holder once with the value the params view currently shows.
            variableholder.Value = paramView.Value;


            // bind the save button to the parse-r so if the parse errors, it's disabled
            Bindings.Add(new Binding<bool, bool>(variableholder, () => variableholder.IsValid,
                                                 _saveButton, () => _saveButton.Enabled));


            // SetOnClickListener replaces the previous listener, so after each SetVariable call
            // Save sends this call's holder through this call's view model.
            _saveButton.SetOnClickListener(new SaveButtonOnCLickListener(viewModel, variableholder, HostFragment, _cancellationToken));
            _cancelButton.SetOnClickListener(new CancelButtonOnCLickListener(this, variableholder));
        }

        /// <summary>
        /// Sends the holder through the view model's apply call while a full-screen progress dialog
        /// is shown.
        /// </summary>
        class SaveButtonOnCLickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly BaseSoftPanelViewModel _viewModel;
            private readonly VariableHolder _variableHolder;
            private readonly BaseFragment _hostFragment;
            private readonly CancellationToken _cancellationToken;

            public SaveButtonOnCLickListener(BaseSoftPanelViewModel viewModel, VariableHolder variableHolder, BaseFragment hostFragment, CancellationToken ctoken)
            {
                _viewModel = viewModel;
                _variableHolder = variableHolder;
                _hostFragment = hostFragment;
                _cancellationToken = ctoken;
            }

            public void OnClick(View v)
            {
                // OnClick returns at once; the save continues as a task that nothing awaits.
                SavePvar().FireAndForget();
            }

            private async Task SavePvar()
            {
                // The dialog is given the card's cancellation token, and the apply call below is
                // given the dialog's own CancellationToken.
                var savePvarDialog = new FullscreenProgressDialog<bool>(_hostFragment.Context, _cancellationToken, I18N.String(I18N.SplSavingPvarLabel));

                // Show awaits HandleApplyAsync behind the dialog, with 500 as its second argument.
                // Its bool result decides whether the view model's ErrorSummary is shown in a
                // snackbar.
                var applyFinished = await savePvarDialog.Show(_viewModel.HandleApplyAsync(_variableHolder, savePvarDialog.CancellationToken), 500);
                if (!applyFinished)
                {
                    _hostFragment.BuildSnackbar(_viewModel.ErrorSummary).Show();
                }
            }
        }

        /// <summary>
        /// Drops the edit: the holder is reset and the card collapses, leaving Save's holder as it
        /// was before editing.
        /// </summary>
        class CancelButtonOnCLickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly RwPvarItemView _pvarItemView;
            private readonly VariableHolder _variableHolder;

            public CancelButtonOnCLickListener(RwPvarItemView pvarItemView, VariableHolder variableHolder)
            {
                _pvarItemView = pvarItemView;
                _variableHolder = variableHolder;
            }

            public void OnClick(View v)
            {
                _variableHolder.Reset();
                _pvarItemView.Expanded = false;
            }
        }
    }
}
