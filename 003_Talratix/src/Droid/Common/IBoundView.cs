/*
 * Contract for views that hold bindings and report a unique integer id.
 */
namespace Talratix.Droid.Common
{
	internal interface IBoundView
	{
		void DisposeAndClearBindings();
		int GetUniqueId();
	}
}
