/*
 * Shows the user's apps as a home tab list. The view model is created once in OnCreate, and the
 * list is built only when the view model is both initialized and loaded. On the first resume
 * InitViewModel runs init, starts observing, and if data is not loaded yet waits on a
 * TaskCompletionSource that ViewModelPropertyChanged completes when Loaded turns true. On later
 * resumes the fragment resubscribes and restarts observing, and OnPause undoes both, so
 * observation runs only while the fragment is resumed. The holder helpers give position 0 a header
 * layout and every other position an item layout.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Showroom;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Views;
using System;
using System.ComponentModel;
using Talratix.Droid.Adapters;
using Talratix.Droid.Views;
using Object = Java.Lang.Object;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeAppsFragment : BaseFragment, ITabFragment
    {
        /// <summary>
        /// View type ids returned by GetAppViewType and matched in CreateAppHolder; the two must
        /// stay in step or CreateAppHolder throws.
        /// </summary>
        private const int AppViewType = 1;
        private const int AppHeaderViewType = 2;

        private HomeAppsViewModel _viewModel;
        /// <summary>
        /// Non-null only while InitViewModel is waiting for Loaded; the handler uses ?. so property
        /// changes outside that wait do nothing.
        /// </summary>
        private TaskCompletionSource<bool> _initTcs;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new HomeAppsViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.fragment_home_apps_insets);

            // Both flags are needed because InitAsync can succeed before the data has loaded;
            // InitViewModel returns only once Loaded is true.
            if (_viewModel.Initialized && _viewModel.Loaded)
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Once initialized, each resume resubscribes and restarts observing, because OnPause
            // removed the handler and stopped observing.
            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
            else
            {
                _viewModel.PropertyChanged += ViewModelPropertyChanged;
                _viewModel.StartObservingAsync(CancellationToken).FireAndForget();
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            // Undoes the subscription made in OnResume or InitViewModel, and stops observing while
            // the fragment is not in the foreground.
            _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            _viewModel.StopObservingAsync(CancellationToken).FireAndForget();
        }

        public void NotifyIsVisible()
        {  
            NumService.Handle(NewUserMessage.Key.HomeDApps1, null);
            NumService.Handle(NewUserMessage.Key.DApps2, _viewModel);
            NumService.Handle(NewUserMessage.Key.Publish1, _viewModel);
        }

        #region UI initialization

        private async Task BeginLoadingAsync()
        {
            // The view can be destroyed during the await, so the list is built only if a view
            // still exists.
            if (await InitializeFragmentWithTaskAsync(InitViewModel()) &&
                View != null)
            {
                CreateView(View);
            }
        }

        private async Task<bool> InitViewModel()
        {
            // Each failure shows the error summary with a retry button and returns false, so the
            // base initialization reports failure and CreateView is skipped.
            if (!await _viewModel.InitAsync(CancellationToken))
            {
                SetError(_viewModel.ErrorSummary, retryButtonTextResource: Resource.String.CommonErrorRetryButton);
                return false;
            }

            // Update app usage info even if no apps were loaded
            if (!await _viewModel.StartObservingAsync(CancellationToken))
            {
                SetError(_viewModel.ErrorSummary, retryButtonTextResource: Resource.String.CommonErrorRetryButton);
                return false;
            }

            // If loading is still running, wait until ViewModelPropertyChanged completes _initTcs
            // when Loaded becomes true; the handler stays subscribed afterwards until OnPause
            // removes it.
            if (!_viewModel.Loaded)
            {
                _initTcs = new TaskCompletionSource<bool>();

                _viewModel.PropertyChanged += ViewModelPropertyChanged;

                await _initTcs.Task;

                // Cleared so later Loaded notifications do not call SetResult on a completed
                // source, which would throw InvalidOperationException.
                _initTcs = null;
            }

            return true;
        }

        #endregion
      
        #region View model callbacks

        private void ViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(_viewModel.Loaded):
                    if (_viewModel.Loaded)
                    {
                        // _initTcs is null when the handler was attached in OnResume rather than
                        // during the initial wait.
                        _initTcs?.SetResult(true);
                    }
                    break;

            }
        }

       #endregion

        #region App View Pager

        private void BindAppViewHolder(CachingViewHolder holder, BaseObservable vm, int position)
        {
            holder.FindCachedViewById<HomeAppCardView>(Resource.Id.card_view)
                .Initialize(HostCoordinatorLayout, vm as DashboardAppViewModel, this);
        }

        private void SearchClicked(object sender, EventArgs e)
        {
            var fragment = new ShowroomFragment();
            FragmentController.LaunchFragment(fragment, false);
        }

        protected CachingViewHolder CreateAppHolder(ViewGroup parent, int viewType)
        {
            LayoutInflater inflater = LayoutInflater.FromContext(Context);

            View v;

            switch (viewType)
            {
                case AppViewType:
                    v = inflater.Inflate(Resource.Layout.home_apps_item_row, parent, false);
                    break;
                case AppHeaderViewType:
                    v = inflater.Inflate(Resource.Layout.home_apps_header_item_row, parent, false);
                    break;
                default:
                    // Only the two known view types are accepted; any other id throws.
                    throw new ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(v);
        }

        protected int GetAppViewType(int position, BaseObservable app)
        {
            // Position 0 is always the header row; every other position is an app row.
            return position == 0 ? AppHeaderViewType : AppViewType;
        }

        #endregion

    }
}
