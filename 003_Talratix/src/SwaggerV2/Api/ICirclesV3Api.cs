using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface ICirclesV3Api
    {
        /// <summary>
        /// Get All Circles Users Details
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="username">target username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetCircleUserDetailsAsyncWithHttpInfo(string authorization = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Get Circle Users
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="username">target username</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetCircleUsersAsyncWithHttpInfo(string authorization = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Remove Circle
        /// </summary>
        /// <remarks>
        /// Remove a user from someone else&#39;s circle
        /// </remarks>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="username">target username</param>
        /// <param name="email">user email</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> RemoveCircleAsyncWithHttpInfo(string authorization = null, string username = null, string email = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Add Circle User
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="names">names of devices to add</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="email">user email to add</param>
        /// <param name="username">target username</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ShareToCircleAsyncWithHttpInfo(List<string> names, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Remove Circle User
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="unshareInfo">unshare info</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="email">user email to remove</param>
        /// <param name="username">target username</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> UnshareFromCircleAsyncWithHttpInfo(object unshareInfo, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
