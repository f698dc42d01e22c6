/*
 * Edits an existing review. It locates the post by its author's username and timestamp, fills the
 * shared compose form with the post's title, message and images, and on send rebuilds the
 * attachment list and updates the post through PostViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    internal class EditReviewFragment : BaseReviewComposeFragment
    {
        public new const string TAG = nameof(EditReviewFragment);

        private const string UsernameKey = "username";
        private const string TimestampKey = "timestamp";

        private PostViewModel _postViewModel;

        /// <summary>
        /// Only the username and timestamp go into the arguments, so the fragment can be recreated
        /// from its Bundle and rebuild the same PostViewModel in OnCreate.
        /// </summary>
        public static EditReviewFragment NewInstance(PostViewModel postViewModel)
        {
            var bundle = new Bundle();
            bundle.PutString(UsernameKey, postViewModel.Author.Username);
            bundle.PutLong(TimestampKey, postViewModel.Timestamp);
            return new EditReviewFragment
            {
                Arguments = bundle
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var username = Arguments.GetString(UsernameKey);
            var timestamp = Arguments.GetLong(TimestampKey);

            _postViewModel = new PostViewModel(username, timestamp);

            // Hands the model to the base class, which uses it to decide whether to build the form
            // now or load first.
            ViewModel = _postViewModel;
        }

        public override void OnResume()
        {
            ActionBarTitle = I18N.String(I18N.RpcEditReviewPageTitle);
            base.OnResume();
        }

        protected override void SetUpCustomViewFields(View view)
        {
            if (_postViewModel.ShouldHaveTitle)
            {
                TitleEdit.Text = _postViewModel.Title;
                TitleEdit.Show();
            }
            else
            {
                TitleEdit.Hide();
            }

            MessageEdit.Text = _postViewModel.Message;

            // Existing images are appended here, before the base creates the grid adapter, so they
            // appear in the grid from the start.
            SelectedImages.AddRange(_postViewModel.SelectedImages);
        }

        protected override bool IsDeviceType => _postViewModel.ShouldShowReviewTypeSelection;

        protected override async Task SendReviewAsync()
        {
            var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
            var success = await dialog.Show(UpdateReview(TitleEdit.Text,
                MessageEdit.Text, dialog.CancellationToken), 500);
            // On success the screen is popped after a confirmation; otherwise the model's
            // ErrorSummary is shown and the edits stay on screen.
            if (success)
            {
                BuildSnackbar(I18N.String(I18N.PdtPostEdited), Snackbar.LengthShort).Show();
                FragmentManager.PopBackStack();
            }
            else
            {
                BuildSnackbar(_postViewModel.ErrorSummary).Show();
            }
        }

        private async Task<bool> UpdateReview(string title, string message, System.Threading.CancellationToken ctoken)
        {
            // The post's existing text files are kept as they are, and each selected image is sent
            // as an image attachment pointing at its URL.
            var attached = new List<Attachment>(_postViewModel.SelectedTextFiles);
            attached.AddRange(SelectedImages.Select(image => new Attachment(null, "image", image.URL)));

            // Stays null for non-device posts; for device posts it becomes device or softDevice
            // from the radio choice.
            string reviewType = null;
            if (IsDeviceType)
            {
                reviewType = IsHardwareReview ? "device" : "softDevice";
            }

            return await _postViewModel.UpdatePostAsync(title, message, attached, reviewType, ctoken);
        }
    }
}
