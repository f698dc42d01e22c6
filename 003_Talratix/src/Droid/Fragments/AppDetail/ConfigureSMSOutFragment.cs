/*
 * Edits the outgoing SMS of one mapping row in a full-screen dialog: its recipient and message
 * text. NewInstance passes the app name, owner and row id. OnCreate builds a fresh editor view
 * model and OnResume starts loading it. Once it is loaded, the row with that MappingId is taken
 * and the form is built. The recipient spinner shows the display names of the row's available
 * targets and stores the chosen one as the SMS target, while the message field is bound to the SMS
 * body.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.AppDetail.Operations;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.ViewModel;
using Talratix.ViewModel.AppInterface.Editor;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.AppDetail
{
    internal class ConfigureSMSOutFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = "ConfigureSMSOutFragment";
        private const string AppNameKey = "appName";
        private const string OwnerNameKey = "ownerName";
        private const string RowIdKey = "rowId";

        private HomeMapperEditorVM _viewModel;
        private RowVM _rowVm;
        private int _rowId;

        /// <summary>
        /// The save operation is created on first access and kept in _operationList.
        /// </summary>
        protected override ImmutableList<IOperation> Operations
            => _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
                new SaveMapperRowVmOperation(_viewModel, FragmentController)));

        public static ConfigureSMSOutFragment NewInstance(
            HomeMapperEditorVM ioMappingVm, RowVM rowVm)
        {
            var b = new Bundle();
            b.PutString(AppNameKey, ioMappingVm.AppName);
            b.PutString(OwnerNameKey, ioMappingVm.Username);
            // Only the row id travels in the arguments; the row itself is looked up again after
            // loading.
            b.PutInt(RowIdKey, rowVm.MappingId);

            return new ConfigureSMSOutFragment {Arguments = b};
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var appName = Arguments.GetString(AppNameKey);
            var ownerName = Arguments.GetString(OwnerNameKey);
            _rowId = Arguments.GetInt(RowIdKey);
            _viewModel = new HomeMapperEditorVM(appName, ownerName);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.configure_sms_out);
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.MprEditSMSOutTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel, null))
            {
                // First requires that a row with the stored id exists and throws otherwise.
                _rowVm = _viewModel.Mappings.First(row => row.MappingId == _rowId);
                if (View != null)
                {
                    // Skipped when the view is already gone; in that case OnCreateView builds the
                    // form later if the view model is loaded by then.
                    CreateView(View);
                }
            }
        }

        private void CreateView(View view)
        {
            var recipientSpinner = view.FindViewById<Spinner>(Resource.Id.sp_recipient);
            var message = view.FindViewById<EditText>(Resource.Id.et_message);

            var spinnerAdapter = new ArrayAdapter<string>(Context, Resource.Layout.spinner_item,
                _rowVm.AvailableMessageTargets.Select(t => t.DisplayName).ToList());
            recipientSpinner.Adapter = spinnerAdapter;
            // Falls back to position 0 when the row has no SMS target or its target has no display
            // name.
            recipientSpinner.SetSelection(_rowVm.SelectedMessage.SMSTarget?.DisplayName != null
                ? spinnerAdapter.GetPosition(_rowVm.SelectedMessage.SMSTarget?.DisplayName)
                : 0);

            // The selection is stored by display name, so the first target with the selected name
            // becomes the SMS target.
            recipientSpinner.ItemSelected += (sender, args) =>
            {
                _rowVm.SelectedMessage.SMSTarget = _rowVm.AvailableMessageTargets.FirstOrDefault(
                    t => t.DisplayName == recipientSpinner.SelectedItem.ToString());
            };

            // The body is written into the field before the binding is added, so editing starts
            // from the saved text.
            message.Text = _rowVm.SelectedMessage.SMSBody;

            Bindings.Add(
                new Binding<string, string>(message, () => message.Text, _rowVm, () => _rowVm.SelectedMessage.SMSBody));
        }
    }
}
