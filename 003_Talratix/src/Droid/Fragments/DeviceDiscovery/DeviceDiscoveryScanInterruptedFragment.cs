/*
 * Screen shown when a device-discovery scan stops early. It shows the reason as text and offers a
 * way to the connectivity settings. The reason enum is stored as an int in the arguments and cast
 * back when the view is built. The only operation it exposes is the device-discovery exit
 * operation.
 */
using System.Collections.Immutable;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.DeviceDiscovery.Operations;
using Talratix.Droid.Fragments.Home;

namespace Talratix.Droid.Fragments.DeviceDiscovery
{
    internal class DeviceDiscoveryScanInterruptedFragment : BaseDeviceDiscoveryChildFragment
    {
        public const string TAG = nameof(DeviceDiscoveryScanInterruptedFragment);

        private const string ScanInterruptedReasonKey = "reason";

        /// <summary>
        /// Built on first access and cached in _operationList, so later reads return the same list.
        /// </summary>
        protected override ImmutableList<IOperation> Operations => _operationList ??= ImmutableList.Create<IOperation>(new DeviceDiscoveryExitOperation(FragmentController));

        public static DeviceDiscoveryScanInterruptedFragment NewInstance(ScanInterruptedReason reason)
        {
            var args = new Bundle();
            // Stores the enum's integer value; the cast in OnCreateView depends on the same
            // numbering.
            args.PutInt(ScanInterruptedReasonKey, (int)reason);
            var fragment = new DeviceDiscoveryScanInterruptedFragment { Arguments = args };

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = WrapView(inflater, container, Resource.Layout.device_discovery_scan_interrupted);

            var subTitle = view.FindViewById<TextView>(Resource.Id.ddsi_subtitle);

            var reason = (ScanInterruptedReason)Arguments.GetInt(ScanInterruptedReasonKey);
            // ScanUtil turns the reason into the text shown under the title.
            subTitle.Text = ScanUtil.MapToString(reason);
            var settingsButton = view.FindViewById<Button>(Resource.Id.ddsi_settings_button);
            // Remove-then-add keeps exactly one click handler on the button.
            settingsButton.Click -= SettingsButtonClicked;
            settingsButton.Click += SettingsButtonClicked;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            ActionBarTitle = I18N.String(I18N.DdiScanInterruptedTitle);
        }

        private void SettingsButtonClicked(object sender, System.EventArgs e)
        {
            // Pops the back stack up to and including the DeviceDiscoveryStartFragment entry, so
            // the discovery screens are removed before the home screen opens on its connectivity
            // tab.
            FragmentController.PopBackStackHierarchical("DeviceDiscoveryStartFragment", PopBackStackFlags.Inclusive);
            FragmentController.LaunchFragment(HomeFragment.NewInstance(HomeFragment.HomeTab.Connectivity), false);
        }
    }
}
