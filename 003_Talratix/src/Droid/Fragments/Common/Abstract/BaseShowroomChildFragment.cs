/*
 * Section child base whose section root is a ShowroomFragment created once per instance.
 */
using Talratix.Droid.Fragments.Showroom;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseShowroomChildFragment : BaseSectionChildFragment
    {
        protected override BaseSectionRootFragment SectionRootFragmentInstance { get; } = new ShowroomFragment();
    }
}
