/*
 * Lets the user write a titled feedback message, attach images picked on the device and send it
 * together with the app's logs. Picked images go from OnActivityResult through AddImageAsync into
 * SelectedImages. The grid adapter shows that list, and DoSendFeedbackAsync turns it into
 * attachments. The save menu item sends the message under a progress dialog and closes the screen
 * on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

using Talratix.ViewModel;
using Talratix.Droid.Common;
using Talratix.Droid.Common.Logging;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;

using Extensions = Talratix.Extensions;
using Uri = Android.Net.Uri;

namespace Talratix.Droid.Fragments.Settings
{
    internal class FeedbackFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = nameof(FeedbackFragment);

        private const int GetImagesRequestCode = 1;

        /// <summary>
        /// The single list shared by the adapter, the add and remove paths and the send step. It is
        /// never replaced, so after each change it is handed to UpdateData again.
        /// </summary>
        protected readonly List<ImageViewModel> SelectedImages = new List<ImageViewModel>();

        private SettingsViewModel _viewModel;

        private EditText _titleEdit;

        private EditText _messageEdit;

        private NonScrollingGridView _attachFilesGrid;

        private GridViewAdapter _imageAdapter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _viewModel = new SettingsViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = WrapView(inflater, container, Resource.Layout.content_feedback);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            _viewModel.ClearError();
            ActionBarTitle = I18N.String(I18N.SettingsSendFeedbackTitle);

            // Loaded only once. Later resumes don't rerun CreateView, so typed text and chosen
            // images stay as they are.
            if (!IsViewModelInitialized(_viewModel))
            {
                Talratix.Extensions.FireAndForget(BeginLoadingAsync());
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_feedback, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.actionSave)
            {
                Talratix.Extensions.FireAndForget(SendFeedbackAsync());
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async Task BeginLoadingAsync()
        {
            bool success = await InitializeFragmentViewModelAsync(_viewModel);
            if (success && View != null)
            {
                CreateView(View);
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Other request codes, a cancelled pick or a missing Intent go to the base class.
            if (data != null && requestCode == GetImagesRequestCode && resultCode == (int)Result.Ok)
            {
                var uriList = new List<Uri>();

                // A single pick arrives in Data with no ClipData. A multi-select fills ClipData
                // instead: three images give ItemCount 3 and three URIs.
                if (data.ClipData == null)
                {
                    uriList.Add(data.Data);
                }
                else
                {
                    for (int i = 0; i < data.ClipData.ItemCount; i++)
                    {
                        uriList.Add(data.ClipData.GetItemAt(i).Uri);
                    }
                }

                var progressDialog = new FullscreenProgressDialog(Context, CancellationToken, null, I18N.String(I18N.UtilImageUploadingMessage));
                Talratix.Extensions.FireAndForget(progressDialog.Show(ProcessAndAddImagesAsync(uriList)));
            }
            else
            {
                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        private async Task ProcessAndAddImagesAsync(IEnumerable<Uri> uriList)
        {
            List<Task> processes = new List<Task>();
            // Select starts AddImageAsync for every URI right away, so the images load at the same
            // time. WhenAll waits for all of them and faults if any one fails.
            processes.AddRange(uriList.Select(AddImageAsync));
            await Task.WhenAll(processes);
        }

        private async Task AddImageAsync(Uri uri)
        {
            // A null stream means the URI could not be opened, and the user sees a snackbar
            // instead.
            Stream stream = await UiUtil.TryGetImageStream(Context, uri);
            if (stream != null)
            {
                try
                {
                    var postViewModel = new PostViewModel();
                    ImageViewModel imageViewModel = await postViewModel.GetImageAsync(stream, CancellationToken);

                    // A null conversion adds nothing, but the grid is refreshed anyway.
                    if (imageViewModel != null)
                    {
                        SelectedImages.Add(imageViewModel);
                    }

                    _imageAdapter.UpdateData(SelectedImages);
                    _attachFilesGrid.Visibility = SelectedImages.Count != 0 ? ViewStates.Visible : ViewStates.Gone;
                }
                finally
                {
                    // The finally block closes the stream even when the conversion throws.
                    stream.Dispose();
                }
            }
            else
            {
                this.BuildSnackbar(I18N.String(I18N.PdaFilesCouldNotBeAddedTitle)).Show();
            }
        }

        private void CreateView(View v)
        {
            _titleEdit = v.FindViewById<EditText>(Resource.Id.TitleText);
            _messageEdit = v.FindViewById<EditText>(Resource.Id.MessageEdit);
            Button addMediaButton = v.FindViewById<Button>(Resource.Id.AddMediaButton);
            _attachFilesGrid = v.FindViewById<NonScrollingGridView>(Resource.Id.AttachFilesGrid);

            addMediaButton.Click += (sender, args) => { StartActivityForResult(UiUtil.GetImageIntent(), GetImagesRequestCode); };

            _imageAdapter = new GridViewAdapter(Context, SelectedImages);
            _attachFilesGrid.Adapter = _imageAdapter;
            _attachFilesGrid.ItemClick += (sender, args) =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(Context);
                builder.SetMessage(I18N.String(I18N.UtilDeleteItemMessage))
                    .SetPositiveButton(I18N.String(I18N.UtilDeleteItemPositive), (o, eventArgs) =>
                    {
                        // The item is looked up through the adapter, so the tapped position maps
                        // to what the grid shows. Removing the last image hides the grid.
                        SelectedImages.Remove(_imageAdapter.GetItem(args.Position));
                        _imageAdapter.UpdateData(SelectedImages);
                        _attachFilesGrid.Visibility = SelectedImages.Count != 0 ? ViewStates.Visible : ViewStates.Gone;
                    })
                    .SetNegativeButton(I18N.String(I18N.UtilDeleteItemNegative), (o, eventArgs) => { })
                    .Show();
            };

            // Sets the starting visibility, so images kept across view re-creation show up again.
            _attachFilesGrid.Visibility = SelectedImages.Count != 0 ? ViewStates.Visible : ViewStates.Gone;
        }

        private async Task SendFeedbackAsync()
        {
            var progressDialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
            // DoSendFeedbackAsync gets the dialog's own token rather than the fragment's, and the
            // dialog returns its bool.
            if (await progressDialog.Show(DoSendFeedbackAsync(progressDialog.CancellationToken)))
            {
                this.BuildSnackbar(I18N.String(I18N.SettingsSendFeedbackSuccess), Snackbar.LengthShort).Show();
                // On success the fragment pops itself off the back stack, which closes the screen.
                FragmentManager.PopBackStack();
            }
            else
            {
                this.BuildSnackbar(_viewModel.ErrorSummary).Show();
            }
        }

        private async Task<bool> DoSendFeedbackAsync(CancellationToken ctoken)
        {
            var powerManager = PowerManager.FromContext(Context);

            var attachments = new List<Model.Attachment>();
            // Each image becomes an attachment of type "image" that points at its URL.
            attachments.AddRange(SelectedImages.Select(image => new Model.Attachment(null, "image", image.URL)));

            var logHolder = new PostViewModel();
            // Logs are collected into a scratch PostViewModel only so that its SelectedTextFiles
            // can be passed to the send call.
            await AndroidLogger.AttachAllLogsToReceiverAsync(logHolder, ctoken);

            // The power-optimization state is added below a separator line after the user's text;
            // an empty text is passed as is, so the view model's empty check sees it.
            string feedbackMessage = string.IsNullOrEmpty(_messageEdit.Text) ? _messageEdit.Text : string.Format(@"{0}

                --------------------------------
                Ignoring Android Power Optimizations: {1}",
                _messageEdit.Text, powerManager.IsIgnoringBatteryOptimizations(Context.PackageName));

            // Example: "App freezes", with the app exempt from battery optimizations, is sent as
            // that text, a blank line, the dashes and "Ignoring Android Power Optimizations:
            // True". The title goes in its own argument.
            return await _viewModel.SendFeedbackAsync(feedbackMessage, _titleEdit.Text, attachments, ctoken, logHolder.SelectedTextFiles.ToList());
        }
    }
}
