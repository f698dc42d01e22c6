/*
 * Shows the user's devices as a home tab list. The view model is created once in OnCreate, and the
 * list is built only when it is both initialized and loaded. On the first resume InitViewModel
 * runs init, starts observing, and if data is not loaded yet waits on a TaskCompletionSource that
 * ViewModelPropertyChanged completes when Loaded turns true. After a successful load it builds the
 * list and, if there are non-default devices, may show the power optimization dialog. Later
 * resumes resubscribe and restart observing, and OnPause undoes both, so observation runs only
 * while resumed.
 */
using Android.OS;
using Android.Views;
using Talratix.Droid.Adapters;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Views;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Views;
using Java.Lang;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Object = Java.Lang.Object;
using String = System.String;

namespace Talratix.Droid.Fragments.Home
{
    internal partial class HomeDevicesFragment : BaseFragment, ITabFragment
    {
        private const int DeviceViewType = 1;
        private const int DeviceHeaderViewType = 2;

        private HomeDevicesViewModel _viewModel;
        /// <summary>
        /// Non-null only while InitViewModel waits for Loaded; the handler's ?. makes property
        /// changes outside that wait do nothing.
        /// </summary>
        private TaskCompletionSource<bool> _initTcs;
       
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _viewModel = new HomeDevicesViewModel();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = WrapView(inflater, container, Resource.Layout.fragment_home_devices_insets);

            // Both flags are checked because InitAsync can succeed before the devices have loaded.
            if (_viewModel.Initialized && _viewModel.Loaded)
            {
                CreateView(view);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
            else
            {
                // Once initialized, each resume resubscribes and restarts observing, since OnPause
                // removed the handler and stopped observing.
                _viewModel.PropertyChanged += ViewModelPropertyChanged;
                _viewModel.StartObservingAsync(CancellationToken).FireAndForget();
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            _viewModel.PropertyChanged -= ViewModelPropertyChanged;
            // Matches the subscription made in OnResume or InitViewModel and stops observing in
            // the background.
            _viewModel.StopObservingAsync(CancellationToken).FireAndForget();
        }
        #region ITabFragment

        public void NotifyIsVisible()
        {
            // Both keys receive the same view model.
            NumService.Handle(NewUserMessage.Key.HomeDevices3, _viewModel);
            NumService.Handle(NewUserMessage.Key.HomeDevices1, _viewModel);
        }

        
        #endregion
        #region UI initialization

        private async Task BeginLoadingAsync()
        {
            if (await InitializeFragmentWithTaskAsync(InitViewModel()))
            {
                // The view can be gone after the await, but the power check below still runs when
                // initialization succeeds.
                if (View != null)
                    CreateView(View);

                // The dialog helper is reached only when at least one non-default device exists;
                // ShowIfNeeded decides whether it actually appears.
                if (_viewModel.HasNonDefaultDevices)
                    RequestPowerOptimizationsDialogFragment.ShowIfNeeded(Context, FragmentManager);
            }
        }

        private async Task<bool> InitViewModel()
        {
            if (!await _viewModel.InitAsync(CancellationToken))
            {
                // Each failure shows the error summary with a retry button and returns false, so
                // nothing is built and no dialog is considered.
                SetError(_viewModel.ErrorSummary, retryButtonTextResource: Resource.String.CommonErrorRetryButton);
                return false;
            }

            if (!await _viewModel.StartObservingAsync(CancellationToken))
            {
                SetError(_viewModel.ErrorSummary, retryButtonTextResource: Resource.String.CommonErrorRetryButton);
                return false;
            }

            // While loading continues, wait for the handler to complete _initTcs when Loaded
            // becomes true; the handler stays attached until OnPause.
            if (!_viewModel.Loaded)
            {
                _initTcs = new TaskCompletionSource<bool>();

                _viewModel.PropertyChanged += ViewModelPropertyChanged;

                await _initTcs.Task;

                // Cleared so a later Loaded notification cannot call SetResult on a completed
                // source, which throws InvalidOperationException.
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
                        // _initTcs is null when the handler came from OnResume instead of the
                        // initial wait.
                        _initTcs?.SetResult(true);
                    }
                    break;

            }
        }

       #endregion
        
        #region Device View Pager

        private void BindDeviceViewHolder(CachingViewHolder holder, BaseObservable vm, int position)
        {
            // The item is cast with as, so a view model of another type reaches the card as null.
            holder.FindCachedViewById<HomeDeviceCardView>(Resource.Id.card_view)
                .Initialize(HostCoordinatorLayout, vm as DashboardDeviceViewModel, this);
        }

        private void SearchSoftDevicesClicked(object sender, EventArgs e)
        {
            ShowroomFragment fragment = ShowroomFragment.NewInstance("Devices", null);
            FragmentController.LaunchFragment(fragment, false);
        }

        protected CachingViewHolder CreateDeviceHolder(ViewGroup parent, int viewType)
        {
            LayoutInflater inflater = LayoutInflater.FromContext(Context);

            View v;

            switch (viewType)
            {
                case DeviceViewType:
                    v = inflater.Inflate(Resource.Layout.home_devices_item_row, parent, false);
                    break;
                case DeviceHeaderViewType:
                    v = inflater.Inflate(Resource.Layout.home_devices_header_item_row, parent, false);
                    break;
                default:
                    // Only the device and header view types are accepted; any other id throws.
                    throw new ArgumentOutOfRangeException();
            }

            return new CachingViewHolder(v);
        }

        
        protected int GetDeviceViewType(int position, BaseObservable device)
        {
            // Position 0 is always the header row; every other position is a device row.
            return position == 0 ? DeviceHeaderViewType : DeviceViewType;
        }

        #endregion
    }
}
