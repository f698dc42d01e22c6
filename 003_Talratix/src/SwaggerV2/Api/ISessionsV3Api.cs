/*
 * Declares the cloud's session calls, listing sessions and invalidating one by id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface ISessionsV3Api
    {
        /// <summary>
        /// Through ApiClient.CallAsync, a Find name with no body becomes a cached GET, so
        /// invalidate fetches a fresh list.
        /// </summary>
        Task<ApiResponse<List<object>>> FindSessionsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Not a read name under ApiClient's rule, so through CallAsync this is a POST, and the
        /// invalidate flag has no cached answer to skip.
        /// </summary>
        Task<ApiResponse<object>> InvalidateSessionAsyncWithHttpInfo(long? sessionId, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
