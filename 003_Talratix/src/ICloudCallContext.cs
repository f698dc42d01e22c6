using System.Threading;

namespace Talratix
{
    /// <summary>
    /// What a step of a CloudBroker chain sees of its broker: the data model and the broker's token.
    /// </summary>
    internal interface ICloudCallContext
    {
        DataModel Model { get; }
        CancellationToken CancelToken { get; }
    }
}
