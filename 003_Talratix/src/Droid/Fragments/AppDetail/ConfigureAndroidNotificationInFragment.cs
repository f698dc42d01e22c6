/*
 * Edits the Android notification fields of one mapping row in a full-screen dialog: the app name,
 * plus a title and a body that are each optional. The fragment gets only the app name, owner and
 * row id as arguments. It builds its own editor view model in OnCreate, loads it from OnResume
 * and, once loaded, picks the row whose MappingId equals the stored id. CreateView then fills the
 * fields from the row's selected message and binds each EditText to the matching property.
 * Operations offers a save operation built on the same view model.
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
    internal class ConfigureAndroidNotificationInFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = "ConfigureSMSOutFragment";
        private const string AppNameKey = "appName";
        private const string OwnerNameKey = "ownerName";
        private const string RowIdKey = "rowId";

        private HomeMapperEditorVM _viewModel;
        private RowVM _rowVm;
        private int _rowId;

        /// <summary>
        /// Built on the first read and cached in _operationList, so every later read returns the
        /// same save operation for this view model.
        /// </summary>
        protected override ImmutableList<IOperation> Operations
            => _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
                new SaveMapperRowVmOperation(_viewModel, FragmentController)));

        /// <summary>
        /// Only the names and the row id are stored, not the passed view models; the fragment later
        /// reloads the data and finds the row by id.
        /// </summary>
        public static ConfigureAndroidNotificationInFragment NewInstance(
            HomeMapperEditorVM ioMappingVm, RowVM rowVm)
        {
            var b = new Bundle();
            b.PutString(AppNameKey, ioMappingVm.AppName);
            b.PutString(OwnerNameKey, ioMappingVm.Username);
            b.PutInt(RowIdKey, rowVm.MappingId);

            return new ConfigureAndroidNotificationInFragment {Arguments = b};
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
            var v = WrapView(inflater, container, Resource.Layout.configure_android_notification_in);
            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.MprEditAndroidNotificationInTitleShort);

            // Loading happens only while the view model is uninitialized; later resumes skip it.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel, null))
            {
                // First throws when no loaded row has the stored id, so the id must belong to one
                // of this app's mappings.
                _rowVm = _viewModel.Mappings.First(row => row.MappingId == _rowId);
                if (View != null)
                {
                    CreateView(View);
                }
            }
        }

        private void CreateView(View view)
        {
            var appNameEditText = view.FindViewById<EditText>(Resource.Id.et_appName);
            var useTitleCheckBox = view.FindViewById<CheckBox>(Resource.Id.cb_use_title);
            var titleEditText = view.FindViewById<EditText>(Resource.Id.et_title);
            var useBodyCheckBox = view.FindViewById<CheckBox>(Resource.Id.cb_use_body);
            var bodyEditText = view.FindViewById<EditText>(Resource.Id.et_body);

            // Text is set before the binding is added so the field opens with the stored app name.
            appNameEditText.Text = _rowVm.SelectedMessage.AppName;

            Bindings.Add(
                new Binding<string, string>(appNameEditText, () => appNameEditText.Text, _rowVm, () => _rowVm.SelectedMessage.AppName));

            // Checked is set before the handler is attached, so this first assignment does not
            // show or hide anything; the field's visibility is set explicitly further down.
            useTitleCheckBox.Checked = !string.IsNullOrEmpty(_rowVm.SelectedMessage.NotifTitle);
            useTitleCheckBox.CheckedChange += (sender, args) =>
            {
                if (args.IsChecked)
                {
                    titleEditText.Show();
                }
                else
                {
                    // Unchecking also clears the text, so a title the user turned off is not left
                    // in the field.
                    titleEditText.Hide();
                    titleEditText.Text = null;
                }
            };

            titleEditText.Text = _rowVm.SelectedMessage.NotifTitle;
            // The field starts visible only when a title exists, matching the checkbox: a null or
            // empty title gives an unchecked box and a hidden field.
            titleEditText.SetVisibilityToBool(!string.IsNullOrEmpty(_rowVm.SelectedMessage.NotifTitle));

            Bindings.Add(
                new Binding<string, string>(titleEditText, () => titleEditText.Text, _rowVm, () => _rowVm.SelectedMessage.NotifTitle));

            useBodyCheckBox.Checked = !string.IsNullOrEmpty(_rowVm.SelectedMessage.NotifBody);
            useBodyCheckBox.CheckedChange += (sender, args) =>
            {
                if (args.IsChecked)
                {
                     bodyEditText.Show();
                }
                else
                {
                    bodyEditText.Hide();
                    bodyEditText.Text = null;
                }
            };
            // Same rule as for the title: the body field is shown only when a body already exists,
            // in step with its checkbox.
            bodyEditText.SetVisibilityToBool(!string.IsNullOrEmpty(_rowVm.SelectedMessage.NotifBody));
            bodyEditText.Text = _rowVm.SelectedMessage.NotifBody;

            Bindings.Add(
                new Binding<string, string>(bodyEditText, () => bodyEditText.Text, _rowVm, () => _rowVm.SelectedMessage.NotifBody));
        }
    }
}
