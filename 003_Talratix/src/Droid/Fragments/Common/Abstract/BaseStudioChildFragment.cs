/*
 * Section child base whose section root is a StudioFragment created per instance.
 */
using Talratix.Droid.Fragments.Studio;

namespace Talratix.Droid.Fragments.Common.Abstract
{
    internal abstract class BaseStudioChildFragment : BaseSectionChildFragment
    {
        protected override BaseSectionRootFragment SectionRootFragmentInstance { get; } = new StudioFragment();
    }
}
