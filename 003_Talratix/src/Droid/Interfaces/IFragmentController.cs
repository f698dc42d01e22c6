/*
 * Launches full-screen or section-root fragments, the latter optionally onto the back stack, and
 * pops the back stack one step or back to an ancestor fragment or tag.
 */
using Android.App;
using Talratix.Droid.Fragments.Common.Abstract;

namespace Talratix.Droid.Interfaces
{
	internal interface IFragmentController
	{
		void LaunchFragment(BaseFullScreenFragment fragment, string tag = null);
		void LaunchFragment(BaseSectionRootFragment fragment, bool addToBackstack = false);
		void PopBackStack();
		void PopBackStackHierarchical(BaseSectionRootFragment ancestorFragment, PopBackStackFlags flags = PopBackStackFlags.None);
		void PopBackStackHierarchical(string tag, PopBackStackFlags flags = PopBackStackFlags.None);
	}
}
