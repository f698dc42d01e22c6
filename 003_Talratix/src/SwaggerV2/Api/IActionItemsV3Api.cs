using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IActionItemsV3Api
    {
        /// <summary>
        /// Accept Bridge Pairing
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="acceptToken">bridge pairing acceptance token</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> AcceptActionItemAsyncWithHttpInfo(string acceptToken, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Delete Bridge Pairing
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="timestamp">timestamp id from bridge pairing request</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> DeleteActionItemAsyncWithHttpInfo(long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Find Bridge Pairings
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> FindActionItemsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Invite User
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="email">destination email address for the invitation</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> InviteUserAsyncWithHttpInfo(object email, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Send Download Links
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="platform">destination platform for the download link</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> SendDownloadLinkAsyncWithHttpInfo(string platform, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
