using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The ActionItems endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class ActionItemsV3Api : IActionItemsV3Api
    {
        /// <summary>
        /// Every call in this class passes this name to CallAsync, so changing it changes the API
        /// name for all five endpoints at once.
        /// </summary>
        const string Api = "ActionItems";

        public Configuration Configuration { get; private set; }

        /// <summary>
        /// The configuration is stored as given, with no null check. ApiClient is read from it on
        /// each call rather than captured here, so a null configuration only fails when the first
        /// call runs.
        /// </summary>
        public ActionItemsV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// This method has no authorization parameter, so it always passes null in that slot.
        /// acceptToken is sent only as a named pair.
        /// </summary>
        public Task<ApiResponse<object>> AcceptActionItemAsyncWithHttpInfo(string acceptToken, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AcceptActionItemAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("acceptToken", acceptToken));

        /// <summary>
        /// timestamp is a nullable long with no default, so callers must supply it, but a null
        /// still goes through as a pair.
        /// </summary>
        public Task<ApiResponse<object>> DeleteActionItemAsyncWithHttpInfo(long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(DeleteActionItemAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("timestamp", timestamp));

        public Task<ApiResponse<object>> FindActionItemsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(FindActionItemsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// email is typed object and is sent as the body. In the Circles and Home calls, email is a
        /// string sent as a named pair instead.
        /// </summary>
        public Task<ApiResponse<object>> InviteUserAsyncWithHttpInfo(object email, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(InviteUserAsyncWithHttpInfo), authorization, email, cancellationToken, invalidate);

        public Task<ApiResponse<object>> SendDownloadLinkAsyncWithHttpInfo(string platform, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SendDownloadLinkAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("platform", platform));
    }
}
