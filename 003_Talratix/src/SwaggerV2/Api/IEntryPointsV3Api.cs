using System;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IEntryPointsV3Api
    {
        /// <summary>
        /// Check Version (Unprotected Endpoint)
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userAgent">client user agent</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> CheckVersionAsyncWithHttpInfo(string userAgent, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Get edge server entry point details
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetEdgeEntryPointAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Get Session Entry Point Information
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetSessionEntryPointAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Get web server entry point details
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="type">web request type &#39;app&#39; or &#39;device&#39; (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetWebDomainEntryPointAsyncWithHttpInfo(string authorization = null, string type = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
