using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Sessions endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class SessionsV3Api : ISessionsV3Api
    {
        /// <summary>
        /// Every call in this class passes this as its first argument, so changing it moves all
        /// Sessions calls at once.
        /// </summary>
        const string Api = "Sessions";

        /// <summary>
        /// Only the constructor assigns this. ApiClient is read from it on each call rather than
        /// kept at construction.
        /// </summary>
        public Configuration Configuration { get; private set; }

        public SessionsV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// nameof passes this method's own name to CallAsync, so renaming the method changes the
        /// request. The result is typed as a list, unlike the other calls here.
        /// </summary>
        public Task<ApiResponse<List<object>>> FindSessionsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<List<object>>(Api, nameof(FindSessionsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// sessionId goes out as a named parameter. The trailing invalidate flag is a separate
        /// argument to CallAsync and does not pick the session.
        /// </summary>
        public Task<ApiResponse<object>> InvalidateSessionAsyncWithHttpInfo(long? sessionId, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(InvalidateSessionAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("sessionId", sessionId));
    }
}
