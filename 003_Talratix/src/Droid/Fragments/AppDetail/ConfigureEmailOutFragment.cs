/*
 * Edits the outgoing email of one mapping row in a full-screen dialog: its recipient, subject and
 * body. The fragment is created with the app name, owner and row id. It builds and loads its own
 * editor view model, then finds the row by MappingId before filling the form. The recipient
 * spinner lists the display names of the row's available message targets and writes the chosen
 * target back to the row. Subject and body are bound to the row's selected message, and Operations
 * offers one save operation on the same view model.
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
    internal class ConfigureEmailOutFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = "ConfigureEmailOutFragment";
        private const string AppNameKey = "appName";
        private const string OwnerNameKey = "ownerName";
        private const string RowIdKey = "rowId";

        private HomeMapperEditorVM _viewModel;
        private RowVM _rowVm;
        private int _rowId;

        /// <summary>
        /// Created lazily on the first read and reused afterwards.
        /// </summary>
        protected override ImmutableList<IOperation> Operations
            => _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
                new SaveMapperRowVmOperation(_viewModel, FragmentController)));

        public static ConfigureEmailOutFragment NewInstance(
            HomeMapperEditorVM ioMappingVm, RowVM rowVm)
        {
            var b = new Bundle();
            b.PutString(AppNameKey, ioMappingVm.AppName);
            b.PutString(OwnerNameKey, ioMappingVm.Username);
            b.PutInt(RowIdKey, rowVm.MappingId);

            return new ConfigureEmailOutFragment {Arguments = b};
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
            var v = WrapView(inflater, container, Resource.Layout.configure_email_out);
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.MprEditEmailOutTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel, null))
            {
                // Throws if the stored row id is not among the loaded mappings.
                _rowVm = _viewModel.Mappings.First(row => row.MappingId == _rowId);
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        private void CreateView(View view)
        {
            var recipientSpinner = view.FindViewById<Spinner>(Resource.Id.sp_recipient);
            var message = view.FindViewById<EditText>(Resource.Id.et_message);
            var subject = view.FindViewById<EditText>(Resource.Id.et_subject);

            // Spinner positions follow the order of AvailableMessageTargets, because the adapter
            // holds their display names in that same order.
            var spinnerAdapter = new ArrayAdapter<string>(Context, Resource.Layout.spinner_item,
                _rowVm.AvailableMessageTargets.Select(t => t.DisplayName).ToList());
            recipientSpinner.Adapter = spinnerAdapter;
            // With no current target, the first entry is selected; otherwise the entry with the
            // target's display name is chosen. Example: with targets A, B, C and B set, position 1
            // is selected. ArrayAdapter.GetPosition gives -1 for a name that is not in the list.
            recipientSpinner.SetSelection(_rowVm.SelectedMessage.EmailTarget?.DisplayName != null
                ? spinnerAdapter.GetPosition(_rowVm.SelectedMessage.EmailTarget?.DisplayName)
                : 0);

            // The selected display name is mapped back to a target; when two targets share a name,
            // FirstOrDefault picks the earlier one.
            recipientSpinner.ItemSelected += (sender, args) =>
            {
               _rowVm.SelectedMessage.EmailTarget = _rowVm.AvailableMessageTargets.FirstOrDefault(
                   t => t.DisplayName == recipientSpinner.SelectedItem.ToString());
            };

            // Each field is filled before its binding is added, so it opens with the stored
            // subject or body.
            subject.Text = _rowVm.SelectedMessage.EmailSubject;

            Bindings.Add(
                new Binding<string, string>(subject, () => subject.Text, _rowVm, () => _rowVm.SelectedMessage.EmailSubject));

            message.Text = _rowVm.SelectedMessage.EmailBody;

            Bindings.Add(
                new Binding<string, string>(message, () => message.Text, _rowVm, () => _rowVm.SelectedMessage.EmailBody));
        }
    }
}
