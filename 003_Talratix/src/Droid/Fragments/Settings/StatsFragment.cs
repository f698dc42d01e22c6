/*
 * Shows statistics from a StatsViewModel: a review list with an empty-state message, an app stats
 * card, a device stats card, and a message when nothing is published. The view model loads in
 * OnResume. CreateView fills the controls after a successful load, or at once if the view is
 * recreated after loading. The review count is bound; the published counts are read once.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.Settings
{
    internal class StatsFragment : BaseSettingsChildFragment
    {
        private StatsViewModel _viewModel;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new StatsViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.fragment_stats);

            if (_viewModel.Initialized)
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            ActionBarTitle = I18N.String(I18N.SettingsLabelStats);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
        }

        private async System.Threading.Tasks.Task BeginLoadingAsync()
        {
            // CreateView runs only after a successful load and only while the view still exists
            // after the await.
            var success = await InitializeFragmentViewModelAsync(_viewModel, retryButtonEventHandler: null);

            var localView = View;
            if (localView != null && success)
            {
                CreateView(localView);
            }
        }

        private void CreateView(View view)
        {
            ReviewsView reviewsView = view.FindViewById<ReviewsView>(Resource.Id.reviews_view);

            reviewsView.SetReviews(_viewModel, CancellationToken);
            // Both visibilities follow Comments.Count, through the VisibleIfNotZero and
            // VisibleIfZero converters, so the reviews view and the no-reviews text react to the
            // same count.
            Bindings.Add(_viewModel.SetBinding(() => _viewModel.Comments.Count, () => reviewsView.Visibility).ConvertSourceToTarget(BindingHelpers.VisibleIfNotZero));

            TextView noReviewsTxt = view.FindViewById<TextView>(Resource.Id.no_reviews_text);
            Bindings.Add(_viewModel.SetBinding(() => _viewModel.Comments.Count, () => noReviewsTxt.Visibility).ConvertSourceToTarget(BindingHelpers.VisibleIfZero));

            var appStatsCardView = view.FindViewById<AppStatsCardView>(Resource.Id.app_stats_card_view);
            // Each card is filled only when its published count is positive and is hidden
            // otherwise. These counts are read once, not bound.
            if (_viewModel.PublishedAppCount > 0)
            {
                appStatsCardView.SetData(
                    publishedAppCount: _viewModel.PublishedAppCount,
                    pendingApplicationsCount: _viewModel.AppAddCount,
                    stats: _viewModel.AppStats);
            }
            else
            {
                appStatsCardView.Hide();
            }

            var deviceStatsCardView = view.FindViewById<DeviceStatsCardView>(Resource.Id.device_stats_card_view);
            if (_viewModel.PublishedDeviceCount > 0)
            {
                deviceStatsCardView.SetData(
                    publishedDeviceCount: _viewModel.PublishedDeviceCount,
                    wantedFulfilledCount: _viewModel.MakerWantedFulfilledCount,
                    pendingDeviceAppsCount: _viewModel.DeviceAddCount,
                    appsPublishedForDeviceCount: _viewModel.AppsPublishedForDevicesCount,
                    stats: _viewModel.DeviceStats);
            }
            else
            {
                deviceStatsCardView.Hide();
            }

            var noPublicationsMsg = view.FindViewById<TextView>(Resource.Id.no_publication_text);
            // The message appears only when both counts are zero. For example, 0 apps and 3
            // devices hides the app card, fills the device card and hides this message.
            if (_viewModel.PublishedAppCount == 0 && _viewModel.PublishedDeviceCount == 0)
            {
                noPublicationsMsg.Show();
            }
            else
            {
                noPublicationsMsg.Hide();
            }
        }
    }
}
