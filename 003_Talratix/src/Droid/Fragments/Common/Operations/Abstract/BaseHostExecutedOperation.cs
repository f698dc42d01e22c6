/*
 * An operation whose Execute passes itself to the IOperationExecutor given at construction instead
 * of acting on its own; the context and cancellation token passed to Execute are not used.
 */
using System.Threading;
using Android.Content;

namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
    internal abstract class BaseHostExecutedOperation : BaseOperation
    {
        private readonly IOperationExecutor _operationExecutor;

        protected BaseHostExecutedOperation(IOperationExecutor operationExecutor)
        {
            _operationExecutor = operationExecutor;
        }

        public override void Execute(Context context, CancellationToken ctoken)
        {
            _operationExecutor.ExecuteOperation(this);
        }
    }
}
