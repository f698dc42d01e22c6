using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IBlobsV3Api
    {
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="text">text to build the icon from</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<byte[]>> GenerateAcronymIconAsyncWithHttpInfo(string text, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="blob">blob to be stored</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="scale">scale factor to apply to soft panel blob (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<byte[]>> GenerateSoftDeviceIconAsyncWithHttpInfo(System.IO.Stream blob, string authorization = null, double? scale = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eTag">primary key of the blob to fetch</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<byte[]>> GetBlobAsyncWithHttpInfo(string eTag, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetIconMapAsyncWithHttpInfo(CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="blob">blob to be stored</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> PutBlobAsyncWithHttpInfo(System.IO.Stream blob, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="blob">blob to be stored</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> PutImageAsyncWithHttpInfo(System.IO.Stream blob, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="eTag">primary key of the blob to fetch</param>
        /// <param name="width">outer bounding box width</param>
        /// <param name="height">outer bounding box height</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<byte[]>> ResizeBlobImageAsyncWithHttpInfo(string eTag, long? width, long? height, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
