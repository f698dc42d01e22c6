/*
 * Provides the screen for creating a "maker wanted" request, either pre-filled from a discovered
 * device or blank for manual entry. The two factory methods store the device fields in the
 * argument bundle, and OnCreate turns them into the MakerWantedArgs that seed the view model. The
 * form is built only after the view model is initialized: at once in OnCreateView if it already
 * is, otherwise after the loading that OnResume starts. CreateView binds the form fields to the
 * view model. A tapped cover-image button opens the image picker, and OnActivityResult uploads the
 * chosen image through AddImageAsync under a progress dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.ViewModel;

using Android.Net;
using Talratix.Droid.Common;

using System.Threading.Tasks;

using System.Collections.Immutable;
using Android.Support.V4.Widget;

using Newtonsoft.Json.Linq;

namespace Talratix.Droid.Fragments.Showroom
{
    internal class MakerWantedRequestCreateFragment : BaseShowroomChildFragment
    {
        public const string TAG = "MakerWantedRequestCreateFragment";

        public const string RootFragmentTagKey = "RootFragmentTag";

        public const string DiscoveredDeviceKey = "DiscoveredDevice";
        public const string ManufacturerKey = "Manufacturer";
        public const string ModelKey = "Model";
        public const string ModelNumberKey = "ModelNumber";
        public const string DescKey = "Desc";
        public const string ProtocolIdKey = "ProtocolId";
        public const string HwIdKey = "HwId";

        private const int GetImagesRequestCode = 1;

        private bool _discoveredDevice;

        private string _rootFragmentTag;

        private string _manufacturer;
        private string _model;
        private string _modelNumber;
        private string _desc;
        private string _protocolId;
        private JObject _hwId;

        private MakerWantedViewModel _viewModel;

        /// <summary>
        /// Built lazily once and then cached, capturing _viewModel and _rootFragmentTag as they are
        /// at first access. It must not be read before OnCreate has set both, or the cached
        /// operation keeps nulls.
        /// </summary>
        protected override ImmutableList<IOperation> Operations => _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
            new RequestMakerWantedOperation(_viewModel, FragmentController, _rootFragmentTag)));

        public static MakerWantedRequestCreateFragment NewInstance(string rootFragmentTag, string manufacturer, string model, string modelNumber, string desc, string protocolId, string hwId)
        {
            var bundle = new Bundle();
            // True tells OnCreate to read the six device fields back out of the bundle.
            bundle.PutBoolean(DiscoveredDeviceKey, true);
            bundle.PutString(RootFragmentTagKey, rootFragmentTag);

            bundle.PutString(ManufacturerKey, manufacturer);
            bundle.PutString(ModelKey, model);
            bundle.PutString(ModelNumberKey, modelNumber);
            bundle.PutString(DescKey, desc);
            bundle.PutString(ProtocolIdKey, protocolId);
            // The hardware id travels as JSON text because the bundle stores strings, and OnCreate
            // parses it back into a JObject.
            bundle.PutString(HwIdKey, hwId);

            return new MakerWantedRequestCreateFragment { Arguments = bundle };
        }
        public static MakerWantedRequestCreateFragment NewInstance(string rootFragmentTag)
        {
            var bundle = new Bundle();
            // False makes OnCreate skip the device fields, so every field of MakerWantedArgs stays
            // null and the form starts empty.
            bundle.PutBoolean(DiscoveredDeviceKey, false);
            bundle.PutString(RootFragmentTagKey, rootFragmentTag);
            return new MakerWantedRequestCreateFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A missing key reads as false, which is treated the same as the manual-entry path.
            _discoveredDevice = Arguments.GetBoolean(DiscoveredDeviceKey, false);
            if (_discoveredDevice)
            {
                _manufacturer = Arguments.GetString(ManufacturerKey);
                _model = Arguments.GetString(ModelKey);
                _modelNumber = Arguments.GetString(ModelNumberKey);
                _desc = Arguments.GetString(DescKey);
                _protocolId = Arguments.GetString(ProtocolIdKey);
                _hwId = JObject.Parse(Arguments.GetString(HwIdKey));
            }

            // Built on both paths: with the discovered values when present, otherwise with six
            // nulls.
            var args = new MakerWantedArgs
            {
                Manufacturer = _manufacturer,
                Model = _model,
                ModelNumber = _modelNumber,
                Desc = _desc,
                ProtocolId = _protocolId,
                HwId = _hwId
            };
            _rootFragmentTag = Arguments.GetString(RootFragmentTagKey);
            _viewModel = new MakerWantedViewModel(args);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.view_spr_new_request);
            // When the view is recreated with an already-initialized view model, the form is built
            // here. Otherwise BeginLoadingAsync builds it once loading finishes.
            if (_viewModel.Initialized)
            {
                CreateView(view);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Set on every resume, because another fragment may have changed the shared action bar
            // title meanwhile.
            ActionBarTitle = I18N.String(I18N.MwNewRequestTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                // Not awaited, so OnResume returns at once while initialization runs.
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(_viewModel);
            // The fragment's view can be destroyed while the await is pending, so the form is
            // built only if a view still exists and initialization succeeded.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only a successful image-picker result that carries data is handled here.
            // Cancellation, other request codes and null data go to the base implementation.
            if (data != null && requestCode == GetImagesRequestCode && resultCode == (int)Result.Ok)
            {
                var dialog = new FullscreenProgressDialog(Context, CancellationToken, null, I18N.String(I18N.UtilImageUploadingMessage));
                // The dialog stays up while AddImageAsync runs and is tied to the fragment's
                // cancellation token.
                dialog.Show(AddImageAsync(data.Data), 500).FireAndForget();
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        private void CreateView(View v)
        {
            TextView nameText = v.FindViewById<TextView>(Resource.Id.nameText);
            TextView nameError = v.FindViewById<TextView>(Resource.Id.nameErrorText);
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.Name, nameText, () => nameText.Text));
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.NameError, nameError, () => nameError.Text));
            // The inverse converter shows the name error text only while NameValid is false.
            Bindings.Add(new Binding<bool, ViewStates>(_viewModel, () => _viewModel.NameValid, nameError, () => nameError.Visibility).ConvertSourceToTarget(BindingHelpers.InverseConvertBoolToViewState));

            v.FindViewById<ValidatedEditText>(Resource.Id.manufacturerEdit).SetUpBindings(_viewModel.DeviceManufacturer, Bindings);
            v.FindViewById<ValidatedEditText>(Resource.Id.modelEdit).SetUpBindings(_viewModel.DeviceModel, Bindings);

            ValidatedEditText descEdit = v.FindViewById<ValidatedEditText>(Resource.Id.descEdit);
            descEdit.Validator = _viewModel.ValidateDesc;
            // Two-way, so typing in the field writes back to Description, while DescError and
            // DescValid flow only from view model to view.
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.Description, descEdit, () => descEdit.Text, GalaSoft.MvvmLight.Helpers.BindingMode.TwoWay));
            Bindings.Add(new Binding<string, string>(_viewModel, () => _viewModel.DescError, descEdit, () => descEdit.ErrorText));
            Bindings.Add(new Binding<bool, bool>(_viewModel, () => _viewModel.DescValid, descEdit, () => descEdit.IsValid));

            FrameLayout coverImageContainer = v.FindViewById<FrameLayout>(Resource.Id.coverImageContainer);
            // Tapping the shown cover image asks for confirmation. Confirming clears
            // CoverImageUrl, and the negative button does nothing.
            coverImageContainer.Click += (sender, args) =>
            {
                var builder = new Android.App.AlertDialog.Builder(Context);
                builder
                    .SetMessage(I18N.String(I18N.UtilDeleteItemMessage))
                    .SetPositiveButton(I18N.String(I18N.UtilDeleteItemPositive), (o, eventArgs) => _viewModel.CoverImageUrl = null)
                    .SetNegativeButton(I18N.String(I18N.UtilDeleteItemNegative), (o, eventArgs) => { })
                    .Show();
            };
            // This binding and the one for coverImageInvalidBtn use opposite converters on
            // CoverImageValid. So exactly one of the image container and the add-image button is
            // visible.
            Bindings.Add(new Binding<bool, ViewStates>(_viewModel, () => _viewModel.CoverImageValid, coverImageContainer, () => coverImageContainer.Visibility).ConvertSourceToTarget(BindingHelpers.ConvertBoolToViewState));

            Button coverImageInvalidBtn = v.FindViewById<Button>(Resource.Id.coverImageInvalidButton);
            coverImageInvalidBtn.Click += (sender, args) =>
            {
                // Uses GetImagesRequestCode so that OnActivityResult can recognise this picker's
                // result.
                StartActivityForResult(UiUtil.GetImageIntent(false), GetImagesRequestCode);
            };
            Bindings.Add(new Binding<bool, ViewStates>(_viewModel, () => _viewModel.CoverImageValid, coverImageInvalidBtn, () => coverImageInvalidBtn.Visibility).ConvertSourceToTarget(BindingHelpers.InverseConvertBoolToViewState));

            v.FindViewById<ValidatedEditText>(Resource.Id.noteTitle).SetUpBindings(_viewModel.NoteTitle, Bindings);
            v.FindViewById<ValidatedEditText>(Resource.Id.noteMessage).SetUpBindings(_viewModel.NoteMessage, Bindings);
        }

        /// <summary>
        /// A null stream from TryGetImageStream produces the "could not be added" snackbar.
        /// Otherwise the stream is uploaded: on failure the save-failure snackbar appears, and on
        /// success the new URL is loaded into the cover image view.
        /// </summary>
        private async Task AddImageAsync(Uri uri)
        {
            var stream = await UiUtil.TryGetImageStream(Context, uri, true);
            if (stream != null)
            {
                try
                {
                    if (!await _viewModel.AddCoverImageAsync(stream, CancellationToken))
                    {
                        BuildSnackbar(I18N.String(I18N.UtilSaveImageFailureDesc), Snackbar.LengthLong).Show();
                    }
                    else
                    {
                        var coverImageView = View.FindViewById<ImageView>(Resource.Id.coverImageView);
                        BindingHelpers.ApplyIconUrl(Context, coverImageView, _viewModel.CoverImageUrl, null, 0);
                        coverImageView.Visibility = ViewStates.Visible;
                    }
                }
                finally
                {
                    // In finally, so the stream is disposed even when AddCoverImageAsync throws or
                    // returns false.
                    stream.Dispose();
                }

            }
            else
            {
                BuildSnackbar(I18N.String(I18N.PdaFilesCouldNotBeAddedTitle), Snackbar.LengthLong).Show();
            }
        }
    }
}
