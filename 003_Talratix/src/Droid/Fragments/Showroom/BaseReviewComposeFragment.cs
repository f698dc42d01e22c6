/*
 * Base screen for composing a review. Subclasses supply the view model, the device-type flag and
 * the send logic, while this class builds the form, tracks the hardware/software choice and
 * manages attached images. The form is built right away when the view model is already
 * initialized; otherwise OnResume starts loading and the form is built once loading succeeds.
 * Picked images flow from OnActivityResult through ProcessAndAddImagesAsync into SelectedImages,
 * which the grid adapter shows and which subclasses read when sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using Java.Lang;
using Exception = System.Exception;
using Uri = Android.Net.Uri;

namespace Talratix.Droid.Fragments.Showroom
{
    internal abstract class BaseReviewComposeFragment : BaseShowroomChildFragment
    {
        /// <summary>
        /// Tags the image-picker request so OnActivityResult can tell its result apart from other
        /// activity results; results with any other code fall through to the base handler.
        /// </summary>
        private const int GetImagesRequestCode = 1;

        protected ConnectedViewModel ViewModel;
        protected EditText TitleEdit;
        protected EditText MessageEdit;

        /// <summary>
        /// Starts true, so a device review counts as hardware unless the user taps the software
        /// radio button.
        /// </summary>
        protected bool IsHardwareReview = true;
        /// <summary>
        /// Shared by the grid adapter, the delete dialog and subclasses. Each add or remove here is
        /// followed by UpdateData and a visibility refresh so the grid stays in step with the list.
        /// </summary>
        protected readonly List<ImageViewModel> SelectedImages = new List<ImageViewModel>();
        private NonScrollingGridView _attachFilesGrid;
        private GridViewAdapter _imageAdapter;

        /// <summary>
        /// Read in CreateView to decide whether the hardware/software selector and its info views
        /// are shown.
        /// </summary>
        protected abstract bool IsDeviceType { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.ComposeReview);

            if (IsViewModelInitialized(ViewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Cleared on every resume so an error from an earlier visit is not carried over.
            ViewModel.ClearError();

            if (!IsViewModelInitialized(ViewModel))
            {
                // Not awaited; BeginLoadingAsync builds the form itself when loading finishes.
                BeginLoadingAsync().FireAndForget();
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.write_review_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.sendReviewMenuItem)
            {
                SendReviewAsync().FireAndForget();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // A multi-select pick returns its URIs in ClipData, while a single pick has no
            // ClipData and puts the one URI in Data, so both shapes are folded into one list.
            if (data != null && requestCode == GetImagesRequestCode && resultCode == (int) Result.Ok)
            {
                var uris = new List<Uri>();
                if (data.ClipData == null)
                {
                    uris.Add(data.Data);
                }
                else
                {
                    for (var i = 0; i < data.ClipData.ItemCount; i++)
                        uris.Add(data.ClipData.GetItemAt(i).Uri);
                }

                // The dialog's own cancellation token is the one passed down to each GetImageAsync
                // call for the picked images.
                var dialog = new FullscreenProgressDialog(Context, CancellationToken, null,
                    I18N.String(I18N.UtilImageUploadingMessage));
                dialog.Show(ProcessAndAddImagesAsync(uris, dialog.CancellationToken), 500).FireAndForget();
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        private async Task ProcessAndAddImagesAsync(IEnumerable<Uri> uriList, CancellationToken ctoken)
        {
            // Starts one AddImageAsync per URI at once and waits for all of them; if any fails,
            // the awaited WhenAll rethrows after every task has finished.
            var tasks = new List<Task>();
            tasks.AddRange(uriList.Select(uri => AddImageAsync(uri, ctoken)));

            await Task.WhenAll(tasks);
        }

        private async Task AddImageAsync(Uri uri, CancellationToken ctoken)
        {
            // A null stream means the URI could not be read as an image, and that case shows a
            // snackbar instead of adding anything.
            var stream = await UiUtil.TryGetImageStream(Context, uri, compress: true);

            if (stream != null)
            {
                try
                {
                    var imageVM = await new PostViewModel().GetImageAsync(stream, ctoken);
                    if (imageVM != null)
                    {
                        // A null result from GetImageAsync is skipped, but the adapter and grid
                        // visibility are still refreshed.
                        SelectedImages.Add(imageVM);
                    }
                    _imageAdapter.UpdateData(SelectedImages);
                    _attachFilesGrid.Visibility = SelectedImages.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
                }
                finally
                {
                    // Disposed in finally so the stream is released even when GetImageAsync throws
                    // or is cancelled.
                    stream.Dispose();
                }
            }
            else
            {
                BuildSnackbar(I18N.String(I18N.PdaFilesCouldNotBeAddedTitle)).Show();
            }
        }

        private async Task BeginLoadingAsync()
        {
            var success = await InitializeFragmentViewModelAsync(ViewModel);

            // View is null if the fragment's view was torn down while loading, so the form is
            // built only when there is still a view to fill.
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        protected abstract Task SendReviewAsync();

        private void CreateView(View view)
        {
            TitleEdit = view.FindViewById<EditText>(Resource.Id.titleTextEdit);
            MessageEdit = view.FindViewById<EditText>(Resource.Id.messageEditText);

            // Runs before the adapter is created, so images a subclass adds to SelectedImages here
            // are part of the grid's initial data.
            SetUpCustomViewFields(view);

            var reviewTypeSelector = view.FindViewById<RadioGroup>(Resource.Id.deviceSelectorRadioGroup);
            var deviceReviewDescr = view.FindViewById<TextView>(Resource.Id.deviceDescrTextView);
            var infoLayout = view.FindViewById<LinearLayout>(Resource.Id.deviceInfoLayout);
            var reviewAttachments = view.FindViewById<Button>(Resource.Id.reviewAttachmentsButton);
            _attachFilesGrid = view.FindViewById<NonScrollingGridView>(Resource.Id.attachmentsImagesGridView);

            if (IsDeviceType)
            {
                reviewTypeSelector.Show();
                deviceReviewDescr.Show();
                infoLayout.Show();

                var hardwareReviewBtn = view.FindViewById<RadioButton>(Resource.Id.deviceReadioButton);
                var softwareReviewBtn = view.FindViewById<RadioButton>(Resource.Id.softDeviceReadioButton);
                var questionMarkBtn = view.FindViewById<Button>(Resource.Id.infoDeviceImageButton);
                var questionMark2Btn = view.FindViewById<Button>(Resource.Id.infoDefDeviceImageButton);

                // The radio buttons only flip IsHardwareReview; nothing is sent until
                // SendReviewAsync runs.
                hardwareReviewBtn.Click += DeviceReviewClicked;
                softwareReviewBtn.Click += DeviceDefReviewClicked;
                questionMarkBtn.Click +=
                    (sender, args) => { ShowReviewTypePopup(I18N.String(I18N.DefDeviceReviews)); };
                questionMark2Btn.Click +=
                    (sender, args) => { ShowReviewTypePopup(I18N.String(I18N.DefDeviceDefReviews)); };
            }
            else
            {
                reviewTypeSelector.Hide();
                deviceReviewDescr.Hide();
                infoLayout.Hide();
            }

            reviewAttachments.Click += (sender, args) =>
            {
                // The pick result comes back in OnActivityResult under GetImagesRequestCode.
                StartActivityForResult(UiUtil.GetImageIntent(true), GetImagesRequestCode);
            };


            _imageAdapter = new GridViewAdapter(Context, SelectedImages);
            _attachFilesGrid.Adapter = _imageAdapter;

            _attachFilesGrid.ItemClick += (sender, args) =>
            {
                var alert = new AlertDialog.Builder(Context);
                alert.SetMessage(I18N.String(I18N.UtilDeleteItemMessage))
                    .SetPositiveButton(I18N.String(I18N.UtilDeleteItemPositive), (o, eventArgs) =>
                    {
                        // The item is looked up by the tapped position only when the user
                        // confirms, then removed from SelectedImages.
                        var imageToDelete = _imageAdapter.GetItem(args.Position);
                        SelectedImages.Remove(imageToDelete);
                        _imageAdapter.UpdateData(SelectedImages);
                        _attachFilesGrid.Visibility = SelectedImages.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
                    })
                    .SetNegativeButton(I18N.String(I18N.UtilDeleteItemNegative), (o, eventArgs) => { })
                    .Show();
            };

            // Hides the grid when there are no images, as for a new review with nothing attached,
            // and shows it for images preloaded by a subclass.
            _attachFilesGrid.Visibility = SelectedImages.Count > 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Hook for subclasses to fill or hide fields; TitleEdit and MessageEdit are already found
        /// when it runs.
        /// </summary>
        protected virtual void SetUpCustomViewFields(View view)
        {
        }

        private void DeviceReviewClicked(object sender, EventArgs e)
        {
            IsHardwareReview = true;
        }

        private void DeviceDefReviewClicked(object sender, EventArgs e)
        {
            IsHardwareReview = false;
        }

        private void ShowReviewTypePopup(string message)
        {
            new AlertDialog.Builder(Context).SetMessage(UiUtil.FromHtml(message))
                .Show();
        }
    }
}
