/*
 * Section child base whose section root is a HomeFragment created per instance.
 */
using Talratix.Droid.Fragments.Home;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseHomeChildFragment : BaseSectionChildFragment
    {
        protected override BaseSectionRootFragment SectionRootFragmentInstance { get; } = new HomeFragment();
    }
}
