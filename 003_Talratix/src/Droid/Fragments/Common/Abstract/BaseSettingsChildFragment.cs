/*
 * Section child base whose section root is a SettingsFragment created once per instance.
 */
using Talratix.Droid.Fragments.Settings;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseSettingsChildFragment : BaseSectionChildFragment
    {
        protected override BaseSectionRootFragment SectionRootFragmentInstance { get; } = new SettingsFragment();
    }
}
