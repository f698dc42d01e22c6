/*
 * Runs a host-executed operation and returns a bool result.
 */
namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
	internal interface IOperationExecutor
	{
		bool ExecuteOperation(BaseHostExecutedOperation operation);
	}
}
