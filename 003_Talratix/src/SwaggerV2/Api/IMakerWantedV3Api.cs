using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IMakerWantedV3Api
    {
        Task<ApiResponse<object>> CancelMakerWantedAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> CheckMakerWantedNameAsyncWithHttpInfo(string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// makerWanted is typed object, so the compiler does not check its shape.
        /// </summary>
        Task<ApiResponse<object>> CreateMakerWantedAsyncWithHttpInfo(object makerWanted, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> EditMakerWantedAsyncWithHttpInfo(string name, object makerWanted, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> FulfillMakerWantedRequestAsyncWithHttpInfo(string makerWantedName, string softDeviceName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Every parameter here is optional and authorization comes first, so positional callers
        /// must pass it before url and hwId. The implementation sends hwId as the body and url as a
        /// named parameter.
        /// </summary>
        Task<ApiResponse<object>> MatchMakerWantedAsyncWithHttpInfo(string authorization = null, string url = null, object hwId = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> ReserveMakerWantedAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
