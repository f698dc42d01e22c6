/*
 * Shows one post with its replies and lets the user delete the post. The post is identified by its
 * author's username and timestamp, which pass through the arguments together with a
 * show-item-title flag. Every resume starts a fresh load, and after a successful load CreateView
 * binds the post header and the replies list. A delete button on the header opens a confirmation
 * dialog, which calls DeleteReview. DeleteReview runs the deletion behind a progress dialog and
 * leaves the page if it succeeds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.Droid.Views;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    internal class ShowroomPostDetailFragment : BaseShowroomChildFragment
    {
        public const string TAG = "StoreDeviceDetailFragment";
        private const string UsernameKey = "username";
        private const string TimestampKey = "timestamp";
        private const string ShowItemTitleKey = "showItemTitle";

        private PostViewModel _viewModel;
        private bool _showItemTitle;
        /// <summary>
        /// One guard per fragment instance, shared by every DeleteReview call that goes through
        /// Util.WithoutReentrancyAsync.
        /// </summary>
        private readonly ReentrancyGuard _deleteGuard = new ReentrancyGuard();

        protected override bool ShyHeaderEnabled => true;

        public static ShowroomPostDetailFragment NewInstance(PostViewModel post, bool showItemTitle = false)
        {
            var arguments = new Bundle();
            arguments.PutString(UsernameKey, post.Author.Username);
            arguments.PutLong(TimestampKey, post.Timestamp);
            arguments.PutBoolean(ShowItemTitleKey, showItemTitle);
            var fragment = new ShowroomPostDetailFragment {Arguments = arguments};
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var username = Arguments.GetString(UsernameKey);
            var timestamp = Arguments.GetLong(TimestampKey);
            _showItemTitle = Arguments.GetBoolean(ShowItemTitleKey);
            // IsOnOwnPage is set to true because this model backs the post's own detail page.
            _viewModel = new PostViewModel(username, timestamp) {IsOnOwnPage = true};
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_post_detail);

            if (IsViewModelInitialized(_viewModel))
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            _viewModel.ClearError();
            ActionBarTitle = I18N.String(I18N.AllCommentsPageTitle);
            // Unlike the sibling fragments, this runs on every resume, without checking
            // IsViewModelInitialized first.
            BeginLoadingAsync().FireAndForget();
        }

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentViewModelAsync(_viewModel).ConfigureAwait(true) && View != null)
            {
                CreateView(View);
            }
        }

        protected void CreateView(View view)
        {
            // Binds the post itself, with the delete listener wired to the same view model the
            // page shows.
            ReviewsView.BindView(view, _viewModel,
                new DeleteReviewClickListener(this, _viewModel), CancellationToken, false, _showItemTitle);

            var reviewsView = (ReviewsView) view.FindViewById(Resource.Id.ReviewsList);
            // The replies are bound into the ReviewsList view inside the same layout.
            reviewsView.SetReviews(_viewModel.Replies, CancellationToken, true);
        }

        private async Task DeleteReview(PostViewModel review)
        {
            await Util.WithoutReentrancyAsync(_deleteGuard, async () =>
            {
                var progressDialog = new FullscreenProgressDialog<bool>(Context, CancellationToken);
                // The delete call uses the progress dialog's own cancellation token, and the
                // dialog resolves to the call's true or false result.
                if (await progressDialog.Show(review.DeletePostAsync(progressDialog.CancellationToken)))
                {
                    BuildSnackbar(I18N.String(I18N.PdtPostDeleted)).Show();
                    // Once the post is deleted, its detail page has nothing left to show, so the
                    // fragment pops itself off the back stack.
                    FragmentManager.PopBackStack();
                }
                else
                {
                    // On failure the page stays open, and the view model's ErrorSummary is shown
                    // instead.
                    BuildSnackbar(review.ErrorSummary).Show();
                }
            });
        }

        /// <summary>
        /// Derives from Java.Lang.Object because Xamarin requires it for a C# class to implement an
        /// Android listener interface.
        /// </summary>
        private class DeleteReviewClickListener : Java.Lang.Object, View.IOnClickListener
        {
            private readonly ShowroomPostDetailFragment _reviewDetailFragment;
            private readonly PostViewModel _review;

            public DeleteReviewClickListener(ShowroomPostDetailFragment reviewDetailFragment, PostViewModel review)
            {
                _reviewDetailFragment = reviewDetailFragment;
                _review = review;
            }

            public void OnClick(View v)
            {
                // The confirmation dialog deletes only on the positive button. The negative button
                // just dismisses the dialog.
                new AlertDialog.Builder(_reviewDetailFragment.Context)
                    .SetTitle(I18N.String(I18N.PvmDeleteThisPost))
                    .SetMessage(_review.DeletePostMessage)
                    .SetPositiveButton(I18N.String(I18N.PdRemove), async (obj, e) =>
                    {
                        await _reviewDetailFragment.DeleteReview(_review);
                    })
                    .SetNegativeButton(I18N.String(I18N.PdCancel), (obj, e) => { })
                    .Show();
            }
        }
    }
}
