/*
 * Composes a review, a feature-request note or a reply, and posts it. One NewInstance stores a
 * post list's definition name, list type and preview count. The other stores a post author's
 * username and timestamp along with the replies type. OnCreate reads the type back and picks the
 * matching list view model, which the base compose fragment receives as ViewModel. SendReviewAsync
 * posts the text and the selected images behind a progress dialog and leaves the page on success.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Talratix.Droid.Fragments.Showroom
{
    class WriteReviewFragment : BaseReviewComposeFragment
    {
        public const string TAG = "WriteReviewFragment";
        const string DefNameKey = "DefName";
        const string PreviewCountKey = "PreviewCount";
        const string ReviewTypeKey = "ReviewType";
        const string UsernameKey = "Username";
        const string TimestampKey = "Timestamp";

        PostListViewModel _listViewModel;
        string _reviewType;


        public static WriteReviewFragment NewInstance(PostListViewModel listViewModel)
        {
            var bundle = new Bundle();

            bundle.PutString(DefNameKey, listViewModel.DefName);
            bundle.PutString(ReviewTypeKey, listViewModel.PostListType);
            bundle.PutInt(PreviewCountKey, listViewModel.PreviewCount);

            return new WriteReviewFragment
            {
                Arguments = bundle
            };
        }

        public static WriteReviewFragment NewInstance(PostViewModel postViewModel)
        {
            var bundle = new Bundle();

            bundle.PutString(UsernameKey, postViewModel.Author.Username);
            bundle.PutLong(TimestampKey, postViewModel.Timestamp);
            // Replies always carry TYPE_REPLIES, so OnCreate picks PostRepliesViewModel from the
            // username and timestamp.
            bundle.PutString(ReviewTypeKey, PostListViewModel.TYPE_REPLIES);

            return new WriteReviewFragment
            {
                Arguments = bundle
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            // Every key is read whichever factory was used. Absent keys give null, 0 or 0L, and
            // only the ones the chosen branch needs matter.
            var defName = Arguments.GetString(DefNameKey);
            _reviewType = Arguments.GetString(ReviewTypeKey);
            var previewCount = Arguments.GetInt(PreviewCountKey);

            var username = Arguments.GetString(UsernameKey);
            var timestamp = Arguments.GetLong(TimestampKey);

            // The type is compared against each known constant in turn. A type that matches none
            // leaves _listViewModel null.
            if (_reviewType == PostListViewModel.TYPE_DEVICE_REVIEWS)
            {
                _listViewModel = new DeviceReviewsViewModel(defName, previewCount);
            }
            else if (_reviewType == PostListViewModel.TYPE_APP_REVIEWS)
            {
                _listViewModel = new AppReviewsViewModel(defName, previewCount);
            }
            else if (_reviewType == PostListViewModel.TYPE_FEATURE_REQUEST_REVIEWS)
            {
                _listViewModel = new FeatureRequestReviewsViewModel(defName, previewCount);
            }
            else if (_reviewType == PostListViewModel.TYPE_EARLY_ACCESS_REVIEWS)
            {
                _listViewModel = new EarlyAccessReviewsViewModel(defName, previewCount);
            }
            else if (_reviewType == PostListViewModel.TYPE_REPLIES)
            {
                _listViewModel = new PostRepliesViewModel(username, timestamp);
            }

            ViewModel = _listViewModel;
        }

        public override void OnResume()
        {
            // Feature requests get the note title, and every other type gets the review title.
            ActionBarTitle = _reviewType == PostListViewModel.TYPE_FEATURE_REQUEST_REVIEWS ? I18N.String(I18N.RpcWriteNotePageTitle) : I18N.String(I18N.RpcWriteReviewPageTitle);
            base.OnResume();
        }

        protected override async Task SendReviewAsync()
        {
            // PostReview receives the dialog's own token, not the fragment's token.
            var dialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);

            var success = await dialog.Show(PostReview(TitleEdit.Text, MessageEdit.Text, dialog.CancellationToken));

            if (success)
            {
                BuildSnackbar(I18N.String(I18N.ShwReviewPostSuccess), Android.Support.Design.Widget.Snackbar.LengthShort).Show();
                // On success the page is popped, returning to the screen that opened it.
                FragmentManager.PopBackStack();
            }
            else
            {
                // On failure the page stays open with the text kept, and the list view model's
                // error summary is shown.
                BuildSnackbar(_listViewModel.ErrorSummary).Show();
            }
        }

        protected override void SetUpCustomViewFields(View view)
        {
            // Replies have no title, so the title field is hidden only for them.
            TitleEdit.Visibility = _reviewType != PostListViewModel.TYPE_REPLIES ? ViewStates.Visible : ViewStates.Gone;
        }
        
        protected override bool IsDeviceType => _reviewType == PostListViewModel.TYPE_DEVICE_REVIEWS;

        private async Task<bool> PostReview(string title, string message, System.Threading.CancellationToken ctoken)
        {
            var attachments = new List<Model.Attachment>();

            // Each selected image becomes one "image" attachment carrying its URL. For example,
            // two selected images give two attachments, and none gives an empty list.
            attachments.AddRange(SelectedImages.Select(it => new Model.Attachment(null, "image", it.URL)));

            // Category is always null here, and the hardware flag comes from the base class's
            // IsHardwareReview.
            return await _listViewModel.CreatePostAsync(
                attachments: attachments,
                message: message,
                title: title,
                isHardwareReview: IsHardwareReview,
                category: null,
                ctoken: ctoken);
        }
    }   
}
