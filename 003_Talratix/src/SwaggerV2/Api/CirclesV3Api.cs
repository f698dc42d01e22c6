using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Circles endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class CirclesV3Api : ICirclesV3Api
    {
        /// <summary>
        /// Every call in this class passes this name to CallAsync, with the method name taken
        /// through nameof.
        /// </summary>
        const string Api = "Circles";

        public Configuration Configuration { get; private set; }

        public CirclesV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// username is optional and is passed as a pair even when null. GetCircleUsers sends the
        /// same arguments under a different method name.
        /// </summary>
        public Task<ApiResponse<object>> GetCircleUserDetailsAsyncWithHttpInfo(string authorization = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetCircleUserDetailsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username));

        public Task<ApiResponse<object>> GetCircleUsersAsyncWithHttpInfo(string authorization = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetCircleUsersAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username));

        /// <summary>
        /// email and username are both optional, so a call may send neither, and CallAsync receives
        /// two null pairs.
        /// </summary>
        public Task<ApiResponse<object>> RemoveCircleAsyncWithHttpInfo(string authorization = null, string username = null, string email = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveCircleAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("email", email));

        /// <summary>
        /// The names list is passed as a pair value rather than as the body, so how a list is
        /// encoded is left to CallAsync.
        /// </summary>
        public Task<ApiResponse<object>> ShareToCircleAsyncWithHttpInfo(List<string> names, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ShareToCircleAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("names", names), ("email", email), ("username", username));

        /// <summary>
        /// unshareInfo goes as the body while email and username stay pairs. ShareToCircle, by
        /// contrast, sends no body.
        /// </summary>
        public Task<ApiResponse<object>> UnshareFromCircleAsyncWithHttpInfo(object unshareInfo, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UnshareFromCircleAsyncWithHttpInfo), authorization, unshareInfo, cancellationToken, invalidate,
                ("email", email), ("username", username));
    }
}
