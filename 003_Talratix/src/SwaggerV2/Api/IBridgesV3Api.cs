using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IBridgesV3Api
    {
        /// <summary>
        /// Add Bridge Pairing
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="bridge">bridge</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> AddBridgeAsyncWithHttpInfo(object bridge, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
