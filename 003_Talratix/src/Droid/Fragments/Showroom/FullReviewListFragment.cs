/*
 * Shows the complete list of reviews of one kind in a showroom screen, with sort and filter menu
 * entries. NewInstance packs the item name, preview count, review type and title flag into the
 * fragment arguments, and OnCreate reads them back to pick a view-model class from the review
 * type. The view is built straight away in OnCreateView when the view model is already
 * initialized, or otherwise after the load that OnResume starts. Sort menu taps come back through
 * ExecuteOperation, which refetches in the chosen order and rebinds the list view that CreateView
 * picked.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Talratix.Droid.Common;
using static Talratix.Droid.Extensions;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom.Operations;
using Talratix.Droid.Views;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    class FullReviewListFragment : BaseShowroomChildFragment,
        IOperationExecutor
    {
        public const string TAG = @"FullReviewListFragment";
        public const string DefNameKey = @"DefName";
        public const string PreviewCountKey = @"PreviewCount";
        public const string ReviewTypeKey = @"ReviewType";
        const string ShowItemTitleKey = @"ShowItemTitle";

        PostListViewModel _viewModel;


        ReviewsView _reviewsView;



        string _reviewType;
        string _defName;
        int _previewCount;
        bool _showItemTitle;


        /// <summary>
        /// Built on first read and then reused from _operationList, so it holds the view model that
        /// OnCreate assigned. The two sort entries take this fragment as host, which is why their
        /// ids reappear in ExecuteOperation.
        /// </summary>
        protected override ImmutableList<IOperation> Operations
        {
            get
            {
                return _operationList ?? (_operationList = ImmutableList.Create<IOperation>(
                           new CustomSortOperation(_viewModel, new List<BaseOperation>
                           {
                               new ConfigurableHostExecutedOperation(this,
                                   Resource.Id.menu_sort_recent, Resource.Drawable.menu_icon_sort_recent),
                               new ConfigurableHostExecutedOperation(this,
                                   Resource.Id.menu_sort_popular, Resource.Drawable.menu_icon_sort_popular)
                           }),
                           new FilterMenuOperation(_viewModel, _viewModel)
                       ));
            }
        }

        protected override bool ShyHeaderEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Values go into the argument bundle, not into fields, and OnCreate reads them back from
        /// there. ShowItemTitleKey is private, so only this method can set the title flag.
        /// </summary>
        public static FullReviewListFragment NewInstance(string defName, int previewCount, string reviewType, bool showItemTitle = false)
        {
            var ret = new FullReviewListFragment();

            var args = new Bundle();
            args.PutString(ReviewTypeKey, reviewType);
            args.PutString(DefNameKey, defName);
            args.PutInt(PreviewCountKey, previewCount);
            args.PutBoolean(ShowItemTitleKey, showItemTitle);

            ret.Arguments = args;

            return ret;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBarTitle = I18N.String(I18N.PostAllReviewsGenericTitle);
            HasOptionsMenu = true;

            _defName = Arguments.GetString(DefNameKey);
            _previewCount = Arguments.GetInt(PreviewCountKey);
            _reviewType = Arguments.GetString(ReviewTypeKey);
            _showItemTitle = Arguments.GetBoolean(ShowItemTitleKey);

            // Each review-type constant maps to one view-model class. Only the user's own reviews
            // ignore the item name and preview count.
            if(PostListViewModel.TYPE_DEVICE_REVIEWS == _reviewType)
            {
                _viewModel = new DeviceReviewsViewModel(_defName, _previewCount);
            }
            else if(PostListViewModel.TYPE_EARLY_ACCESS_REVIEWS == _reviewType)
            {
                _viewModel = new EarlyAccessReviewsViewModel(_defName, _previewCount);
            }
            else if(PostListViewModel.TYPE_APP_REVIEWS == _reviewType)
            {
                _viewModel = new AppReviewsViewModel(_defName, _previewCount);
            }
            else if(PostListViewModel.TYPE_FEATURE_REQUEST_REVIEWS == _reviewType)
            {
                _viewModel = new FeatureRequestReviewsViewModel(_defName, _previewCount);
            }
            else if(PostListViewModel.TYPE_USER_REVIEWS == _reviewType)
            {
                _viewModel = new MyReviewsViewModel();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = WrapView(inflater, container, Resource.Layout.FullReviewListFragment);

            // When the view model already reports itself initialized, the list is bound at once.
            // Otherwise BeginLoadingAsync binds it after loading.
            if(IsViewModelInitialized(_viewModel))
            {
                CreateView(v);
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Runs on every resume, so an error left by an earlier fetch does not carry over into
            // this visit.
            _viewModel.ClearError();

            // Set again each time the fragment resumes: the user's own reviews get the my-reviews
            // title, every other review type the generic one.
            ActionBarTitle = I18N.String(_reviewType == PostListViewModel.TYPE_USER_REVIEWS ? I18N.MrpTitle : I18N.PostAllReviewsGenericTitle);

            if(!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        /// <summary>
        /// The two sort ids it handles return true and start the refetch without awaiting it. Any
        /// other id returns false.
        /// </summary>
        public bool ExecuteOperation(BaseHostExecutedOperation operation)
        {
            switch(operation.Id)
            {
                case Resource.Id.menu_sort_recent:
                    UpdateWithSortOrderAsync(PostListViewModel.SORT_ORDER_RECENT).FireAndForget();
                    return true;

                case Resource.Id.menu_sort_popular:
                    UpdateWithSortOrderAsync(PostListViewModel.SORT_ORDER_POPULAR).FireAndForget();
                    return true;
            }

            return false;
        }

        async Task BeginLoadingAsync()
        {
            // The view can be destroyed during the await, and then View is null and nothing is
            // bound. OnCreateView binds the list again if the view is later recreated with the
            // view model initialized.
            if(await InitializeFragmentViewModelAsync(_viewModel) && View != null)
            {
                CreateView(View);
            }
        }

        private void CreateView(View v)
        {
            var reviewsView = v.FindViewById<ReviewsView>(Resource.Id.reviewsView);
            var myReviewsView = v.FindViewById<MyReviewsView>(Resource.Id.myreviewsView);

            // The layout holds both list views. The one that matches the review type is kept in
            // _reviewsView and the other is hidden, so later re-sorts update the visible one.
            // MyReviewsView is stored in a ReviewsView field, so it must derive from it.
            if(_reviewType == PostListViewModel.TYPE_USER_REVIEWS)
            {
                _reviewsView = myReviewsView;
                reviewsView.Hide();
            }
            else
            {
                _reviewsView = reviewsView;
                myReviewsView.Hide();
            }

            _reviewsView.SetReviews(_viewModel, CancellationToken, showItemTitleAboveReview: _showItemTitle);
        }

        async Task UpdateWithSortOrderAsync(string sortOrder)
        {
            // The order is set on the view model before fetching, because FetchPostsAsync receives
            // only the token and the invalidate flag.
            _viewModel.CurrentSortOrder = sortOrder;

            var progressDialog = new FullscreenProgressDialog<bool>(Context,
                CancellationToken);

            // The fetch runs behind a fullscreen progress dialog that supplies its own
            // cancellation token. A false result shows the view model's ErrorSummary in a snackbar
            // and leaves the list unchanged, while a true one rebinds the list. _reviewsView is
            // set only by CreateView, so re-sorting relies on the view having been built first.
            if(!await progressDialog.Show(_viewModel.FetchPostsAsync(progressDialog.CancellationToken, invalidate: false), 500))
            {
                this.BuildSnackbar(_viewModel.ErrorSummary).Show();
            }
            else
            {
                _reviewsView.SetReviews(_viewModel, CancellationToken, showItemTitleAboveReview: _showItemTitle);
            }
        }
    }
}
