using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The MakerWanted endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class MakerWantedV3Api : IMakerWantedV3Api
    {
        const string Api = "MakerWanted";

        /// <summary>
        /// This is read on every call, so each call uses whatever ApiClient the configuration holds
        /// at that moment.
        /// </summary>
        public Configuration Configuration { get; private set; }

        /// <summary>
        /// configuration is stored without a null check. A null value surfaces as a
        /// NullReferenceException on the first call, not here.
        /// </summary>
        public MakerWantedV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The method name reaches CallAsync through nameof, so renaming a method changes what
        /// CallAsync receives. The parameter names sent are string literals and do not follow a C#
        /// rename.
        /// </summary>
        public Task<ApiResponse<object>> CancelMakerWantedAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CancelMakerWantedAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> CheckMakerWantedNameAsyncWithHttpInfo(string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CheckMakerWantedNameAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("newName", newName));

        /// <summary>
        /// The request object is the body, and no name-value pairs follow.
        /// </summary>
        public Task<ApiResponse<object>> CreateMakerWantedAsyncWithHttpInfo(object makerWanted, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CreateMakerWantedAsyncWithHttpInfo), authorization, makerWanted, cancellationToken, invalidate);

        public Task<ApiResponse<object>> EditMakerWantedAsyncWithHttpInfo(string name, object makerWanted, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(EditMakerWantedAsyncWithHttpInfo), authorization, makerWanted, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// Both names are required strings sent as two pairs, and swapping them positionally still
        /// compiles.
        /// </summary>
        public Task<ApiResponse<object>> FulfillMakerWantedRequestAsyncWithHttpInfo(string makerWantedName, string softDeviceName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(FulfillMakerWantedRequestAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("makerWantedName", makerWantedName), ("softDeviceName", softDeviceName));

        /// <summary>
        /// hwId is passed in the body position and url as a named parameter.
        /// </summary>
        public Task<ApiResponse<object>> MatchMakerWantedAsyncWithHttpInfo(string authorization = null, string url = null, object hwId = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(MatchMakerWantedAsyncWithHttpInfo), authorization, hwId, cancellationToken, invalidate,
                ("url", url));

        public Task<ApiResponse<object>> ReserveMakerWantedAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ReserveMakerWantedAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));
    }
}
