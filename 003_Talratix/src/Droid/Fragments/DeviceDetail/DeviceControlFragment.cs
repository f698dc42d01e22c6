/*
 * Hosts the soft panel for one device. NewInstance stores the device and owner names in the
 * fragment arguments, and OnCreate reads them back and builds a DeviceDetailSoftPanelViewModel.
 * The overridden layout, container and empty-state ids and the ViewModel property then hand that
 * layout and view model to SoftPanelControlFragment for display.
 */
using Android.OS;
using Android.Views;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;


namespace Talratix.Droid.Fragments.DeviceDetail
{
    class DeviceControlFragment : SoftPanelControlFragment
    {
        public const string TAG = "DeviceControlFragment";

        private const string DeviceNameKey = "DeviceName";
        private const string OwnerNameKey = "OwnerName";

        public string DeviceName { get; set; }

        private string _ownerName;
        DeviceDetailSoftPanelViewModel vm;

        protected override int LayoutId => Resource.Layout.layout_device_detail_softpanel;
        protected override int SoftPanelContainerId => Resource.Id.controls_parent;
        protected override int EmptyStateId => Resource.Id.empty_state;
        protected override BaseSoftPanelViewModel ViewModel => vm;

        public static DeviceControlFragment NewInstance(string deviceName, string ownerName)
        {
            var args = new Bundle();
            args.PutString(DeviceNameKey, deviceName);
            args.PutString(OwnerNameKey, ownerName);

            // Passing the names through Arguments rather than plain fields lets Android rebuild
            // the fragment with the same device after it is recreated.
            var fragment = new DeviceControlFragment { Arguments = args };
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Create viewmodels
            DeviceName = Arguments.GetString(DeviceNameKey);
            _ownerName = Arguments.GetString(OwnerNameKey);

            // ViewModel returns this field, so the base class gets null if it reads ViewModel
            // before OnCreate has run.
            vm = new DeviceDetailSoftPanelViewModel(DeviceName, _ownerName);

        }
    }
}
