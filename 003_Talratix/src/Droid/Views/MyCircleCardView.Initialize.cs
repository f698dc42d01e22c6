using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using static Talratix.Droid.BindingHelpers;

namespace Talratix.Droid.Views
{
    partial class MyCircleCardView
    {
        /// <summary>
        /// Binds the card to one person. A recycled card is bound again, so each handler is
        /// removed before it is added.
        /// </summary>
        public void Initialize(CoordinatorLayout coordinatorLayout, MyCircleListItemViewModel vm, BaseFragment hostFragment)
        {
            Initialize(hostFragment);
            _coordinatorLayout = coordinatorLayout;
            _viewModel = vm;

            // Every field is overwritten on each bind, so a recycled card keeps nothing from the
            // previous person.
            ApplyIconUrl(Context, _userImg, vm.IconUrl);
            _userFullNameTxt.Text = vm.Name;

            _appsLl.Visibility = ConvertBoolToViewState(vm.HasApps);
            _devicesLl.Visibility = ConvertBoolToViewState(vm.HasDevices);
            // Inverted: the no-share box shows only when the person has no shares.
            _noShareLl.Visibility = InverseConvertBoolToViewState(vm.HasShares);

            _appList.SetLayoutManager(new LinearLayoutManager(Context));
            // New adapters on every bind mean a recycled card never keeps the previous person's
            // apps or devices.
            _appList.SetAdapter(new ObservableRecyclerAdapter<MyCircleAppViewModel, CachingViewHolder>(vm.Apps, BindViewHolder)
                .SetViewHolderFactory(CreateItemHolder));
            _deviceList.SetLayoutManager(new LinearLayoutManager(Context));
            _deviceList.SetAdapter(new ObservableRecyclerAdapter<MyCircleDeviceViewModel, CachingViewHolder>(vm.Devices, BindViewHolder)
                .SetViewHolderFactory(CreateItemHolder));

            _moreImg.Click -= MoreClicked;
            _moreImg.Click += MoreClicked;
            _shareBtn.Click -= ShareClicked;
            _shareBtn.Click += ShareClicked;
        }

        /// <summary>
        /// Apps and devices share one row layout; viewType is ignored.
        /// </summary>
        CachingViewHolder CreateItemHolder(ViewGroup parent, int viewType)
        {
            return new CachingViewHolder(LayoutInflater.FromContext(Context).Inflate(Resource.Layout.my_circle_details_item, parent, false));
        }
    }
}
