using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Bridges endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class BridgesV3Api : IBridgesV3Api
    {
        const string Api = "Bridges";

        public Configuration Configuration { get; private set; }

        public BridgesV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Task<ApiResponse<object>> AddBridgeAsyncWithHttpInfo(object bridge, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AddBridgeAsyncWithHttpInfo), authorization, bridge, cancellationToken, invalidate);
    }
}
