/*
 * Lets the user add a new share for one device. The device and owner names travel in the
 * fragment's argument bundle, so they are still there when Android recreates the fragment.
 * OnCreate reads them into a DeviceSharingViewModel, which the base sharing fragment then uses.
 */
using Android.OS;
using Talratix.Droid.Fragments.Common;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal class DeviceDetailSettingsAddShareFragment : BaseAddPermitSharingSubFragment
    {
        public const string TAG = nameof(DeviceDetailSettingsAddShareFragment);

        const string DeviceNameKey = "deviceName";
        const string OwnerNameKey = "ownerName";

        /// <summary>
        /// Use this instead of the constructor so the names are always stored under the keys that
        /// OnCreate reads back.
        /// </summary>
        public static DeviceDetailSettingsAddShareFragment NewInstance(string deviceName, string ownerName)
        {
            var fragment = new DeviceDetailSettingsAddShareFragment();
            var args = new Bundle();
            args.PutString(DeviceNameKey, deviceName);
            args.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The third constructor argument is passed as null here, the same as in the share list
            // fragment.
            ViewModel = new DeviceSharingViewModel(Arguments.GetString(DeviceNameKey), Arguments.GetString(OwnerNameKey), null);
        }

        public override void OnResume()
        {
            base.OnResume();
            // The title is set again on every resume, not just once at creation.
            ActionBarTitle = I18N.String(I18N.DdsAddShareTitle);
        }
    }
}
