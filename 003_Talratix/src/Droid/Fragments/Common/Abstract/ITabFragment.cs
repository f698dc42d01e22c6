/*
 * Lets a tab fragment be told it has become visible.
 */
namespace Talratix.Droid.Fragments.Common.Abstract
{
	internal interface ITabFragment
	{
		void NotifyIsVisible();
	}
}
