using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The EntryPoints endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class EntryPointsV3Api : IEntryPointsV3Api
    {
        /// <summary>
        /// Every call in this class passes this name to CallAsync, with the method name taken
        /// through nameof.
        /// </summary>
        const string Api = "EntryPoints";

        public Configuration Configuration { get; private set; }

        public EntryPointsV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// This call always passes null authorization. userAgent is sent only as a named pair.
        /// </summary>
        public Task<ApiResponse<object>> CheckVersionAsyncWithHttpInfo(string userAgent, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CheckVersionAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("userAgent", userAgent));

        /// <summary>
        /// GetEdgeEntryPoint and GetSessionEntryPoint send identical arguments and differ only in
        /// the method name.
        /// </summary>
        public Task<ApiResponse<object>> GetEdgeEntryPointAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetEdgeEntryPointAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        public Task<ApiResponse<object>> GetSessionEntryPointAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetSessionEntryPointAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// type is optional and is passed as a pair even when null.
        /// </summary>
        public Task<ApiResponse<object>> GetWebDomainEntryPointAsyncWithHttpInfo(string authorization = null, string type = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetWebDomainEntryPointAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("type", type));
    }
}
