/*
 * Shows the result after a device has been added or a soft device generated. OnCreate rebuilds a
 * DdiSuccessViewModel from the state string in the arguments. OnCreateView picks the header
 * template from WasSoftDeviceGenerated and wires a button that opens the home Devices tab. When
 * the app is not exempt from battery optimizations, it also shows an extra panel and a button that
 * asks Android for that exemption.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Home;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    class DeviceDiscoveryLinkSuccessFragment : BaseFullScreenDialogFragment
    {
        public const string TAG = "DeviceDiscoveryLinkSuccessFragment";
        /// <summary>
        /// Argument key shared by NewInstance and OnCreate for the serialized state.
        /// </summary>
        private const string DdiStateKey = "DdiState";

        private DdiSuccessViewModel _viewModel;

        public static DeviceDiscoveryLinkSuccessFragment NewInstance(DdiState state)
        {
            var frag = new DeviceDiscoveryLinkSuccessFragment();
            var args = new Bundle();
            args.PutString(DdiStateKey, state.ToString());
            frag.Arguments = args;
            return frag;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var stateString = Arguments.GetString(DdiStateKey);
            // The success view model parses the same state string that the link fragments passed
            // along.
            _viewModel = new DdiSuccessViewModel(stateString);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.DeviceDiscoveryLinkSuccess);
            // Both templates get the same two arguments, the device name and then the soft device
            // name; only the template key changes.
            view.FindViewById<TextView>(Resource.Id.ddi_linked_header).Text =
                _viewModel.WasSoftDeviceGenerated
                    ? I18N.Format(I18N.DdiSuccessHeaderDeviceGenerated,
                        _viewModel.DeviceName, _viewModel.SoftDeviceName)
                    : I18N.Format(I18N.DdiSuccessHeaderDeviceAdded,
                        _viewModel.DeviceName, _viewModel.SoftDeviceName);
            view.FindViewById<Button>(Resource.Id.btn_devices).Click += DevicesTabClicked;

            var manufSettings = view.FindViewById<TextView>(Resource.Id.ddi_linked_manuf_panel);
            var batterySettings = view.FindViewById<Button>(Resource.Id.ddi_linked_battery_settings);
            // IsIgnoringBatteryOptimizations is true when this package is exempt, so the flag is
            // true only when the app is still under battery optimization.
            bool needBatteryOptSettings = !PowerManager.FromContext(Context).IsIgnoringBatteryOptimizations(Context.PackageName);
            if (needBatteryOptSettings)
            {
                manufSettings.Show();
                batterySettings.Show();

                // The battery handler is subscribed only in this branch, so the button does
                // nothing unless it was made visible here.
                batterySettings.Click += BatterySettingsClicked;
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdiSuccessDialogTitle);
        }

        private void DevicesTabClicked(object sender, System.EventArgs e)
        {
            // Opens the home screen on its Devices tab.
            var fragment = HomeFragment.NewInstance(HomeFragment.HomeTab.Devices);
            FragmentController.LaunchFragment(fragment, false);
        }

        private void BatterySettingsClicked(object sender, System.EventArgs e)
        {
            var i = new Intent();
            // Asks the system to exempt this package from battery optimizations. Android requires
            // the app to declare the REQUEST_IGNORE_BATTERY_OPTIMIZATIONS permission for this
            // action.
            i.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
            // The data URI has the form "package:" followed by the package name, which names the
            // app the request is for.
            i.SetData(Android.Net.Uri.Parse("package:" + Context.PackageName));
            StartActivity(i);
        }
    }
}
