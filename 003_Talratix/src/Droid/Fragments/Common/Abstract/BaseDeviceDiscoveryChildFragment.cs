/*
 * Section child base whose section root is a DeviceDiscoveryStartFragment created once per
 * fragment instance.
 */
using Talratix.Droid.Fragments.DeviceDiscovery;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseDeviceDiscoveryChildFragment : BaseSectionChildFragment
    {
        protected override BaseSectionRootFragment SectionRootFragmentInstance { get; } = new DeviceDiscoveryStartFragment();
    }
}
