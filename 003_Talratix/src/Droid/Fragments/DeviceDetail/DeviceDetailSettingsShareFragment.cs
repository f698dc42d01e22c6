/*
 * Shows the people a device is shared with. It supplies the page texts and the view model, and
 * BasePermitSharingSubFragment renders the list. Tapping the add button hands navigation to the
 * device detail screen, which opens the add-share page.
 */
using System;
using Android.OS;
using Talratix.Droid.Fragments.Common;
using Talratix.ViewModel;
using static Talratix.I18N;

namespace Talratix.Droid.Fragments.DeviceDetail
{
    internal class DeviceDetailSettingsShareFragment : BasePermitSharingSubFragment
    {
        public const string TAG = nameof(DeviceDetailSettingsShareFragment);

        const string DeviceNameKey = "deviceName";
        const string OwnerNameKey = "ownerName";

        /// <summary>
        /// These three overrides give the base class its localized heading, subheading and
        /// current-share label.
        /// </summary>
        protected override string PageTitle => String(DdsSharePageTitle);

        protected override string PageSubtitle => String(DdsSharePageSubtitle);

        protected override string CurrentShareTitle => String(DdsCurrentShareTitle);

        public static DeviceDetailSettingsShareFragment NewInstance(string deviceName, string ownerName)
        {
            var fragment = new DeviceDetailSettingsShareFragment();
            var args = new Bundle();
            args.PutString(DeviceNameKey, deviceName);
            args.PutString(OwnerNameKey, ownerName);
            fragment.Arguments = args;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel = new DeviceSharingViewModel(Arguments.GetString(DeviceNameKey), Arguments.GetString(OwnerNameKey), null);
        }

        /// <summary>
        /// The button goes two levels up, to the grandparent fragment, and requires that fragment
        /// to implement IDeviceDetailManager. If it does not, the as cast yields null and the call
        /// throws.
        /// </summary>
        protected override void AddShareClicked(object sender, EventArgs e)
            => (ParentFragment.ParentFragment as IDeviceDetailManager).ShowSettingsAddShareFragment();
    }
}
