/*
 * Share-step page listing devices to select. NewInstance stores the device ids in the arguments,
 * OnCreate builds an AppDeviceSelectorViewModel from those ids alone, and GetAdapter binds the
 * view model's DevicesList to rows inflated from the same item layout the app page uses.
 */
using Android.OS;
using Android.Views;
using GalaSoft.MvvmLight.Helpers;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Home
{
    internal class MyCircleShareDevicesFragment : BaseMyCircleShareSubFragment<SelectDeviceViewModel>
    {
        public const string TAG = nameof(MyCircleShareDevicesFragment);
        /// <summary>
        /// Bundle key written by NewInstance and read back in OnCreate.
        /// </summary>
        private const string deviceIdsKey = "deviceIds";

        public static MyCircleShareDevicesFragment NewInstance(string[] deviceIds)
        {
            var fragment = new MyCircleShareDevicesFragment();
            var args = new Bundle();
            args.PutStringArray(deviceIdsKey, deviceIds);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var deviceIds = Arguments.GetStringArray(deviceIdsKey);
            // Device ids only: the app-name argument is null, the mirror of the app page.
            ViewModel = new AppDeviceSelectorViewModel(deviceIds, null);
        }

        protected override ObservableRecyclerAdapter<SelectDeviceViewModel, CachingViewHolder> GetAdapter()
        {
            // Same row layout and inflation as the app list, bound to DevicesList instead of
            // AppsList.
            return new ObservableRecyclerAdapter<SelectDeviceViewModel, CachingViewHolder>(ViewModel.DevicesList, BindViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
                    LayoutInflater.FromContext(Context).Inflate(Resource.Layout.my_circle_share_item, parent, false)));
        }
    }
}
