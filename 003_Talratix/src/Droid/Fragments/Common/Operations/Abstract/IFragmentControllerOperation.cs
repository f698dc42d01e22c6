/*
 * An IOperation that also exposes an IFragmentController to its callers.
 */
using Talratix.Droid.Interfaces;

namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
	internal interface IFragmentControllerOperation : IOperation
	{
		IFragmentController FragmentController { get; }
	}
}
