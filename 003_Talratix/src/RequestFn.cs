using System.Threading.Tasks;

namespace Talratix
{
    /// <summary>
    /// One step of a CloudBroker chain: gets the previous step's result, returns its own.
    /// </summary>
    internal delegate Task<object> RequestFn(ICloudCallContext ctx, object data);
}
