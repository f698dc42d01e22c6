/*
 * A host-executed operation whose menu id and title resource are fixed at construction, so no
 * subclass is needed for each such item.
 */
namespace Talratix.Droid.Fragments.Common.Operations.Abstract
{
    internal class ConfigurableHostExecutedOperation : BaseHostExecutedOperation
    {
        public override int Id { get; }
        public override int TitleResource { get; }

        public ConfigurableHostExecutedOperation(IOperationExecutor operationExecutor, int id, int titleResource) : base(operationExecutor)
        {
            Id = id;
            TitleResource = titleResource;
        }
    }
}
