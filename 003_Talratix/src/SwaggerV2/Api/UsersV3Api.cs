using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Users endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class UsersV3Api : IUsersV3Api
    {
        /// <summary>
        /// Every call in this class passes this first, so changing it changes every Users request
        /// together.
        /// </summary>
        const string Api = "Users";

        /// <summary>
        /// Set only by the constructor. ApiClient is fetched through it on each call.
        /// </summary>
        public Configuration Configuration { get; private set; }

        /// <summary>
        /// The configuration is stored unchecked. A null one surfaces only when a method reads
        /// ApiClient.
        /// </summary>
        public UsersV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Add and remove calls take identical arguments, so nameof alone decides which one is
        /// made. Renaming either changes its request.
        /// </summary>
        public Task<ApiResponse<object>> AddBookmarkAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AddBookmarkAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> RemoveBookmarkAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveBookmarkAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> AddLikeAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AddLikeAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> RemoveLikeAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveLikeAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// vote defaults to null, so a call without it passes null as the body.
        /// </summary>
        public Task<ApiResponse<object>> UpVoteVettingAsyncWithHttpInfo(string name, string authorization = null, object vote = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UpVoteVettingAsyncWithHttpInfo), authorization, vote, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// This has the same shape as the up-vote call. Only the method name differs.
        /// </summary>
        public Task<ApiResponse<object>> DownVoteVettingAsyncWithHttpInfo(string name, string authorization = null, object vote = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(DownVoteVettingAsyncWithHttpInfo), authorization, vote, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> CanVoteVettingAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CanVoteVettingAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// email and username are both optional, and each is forwarded even when null.
        /// </summary>
        public Task<ApiResponse<object>> GetAccountStatusAsyncWithHttpInfo(string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetAccountStatusAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("email", email), ("username", username));

        /// <summary>
        /// No named parameters and no body. Only authorization varies.
        /// </summary>
        public Task<ApiResponse<object>> GetUserMiscAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetUserMiscAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        public Task<ApiResponse<object>> GetUsernameStatusAsyncWithHttpInfo(string username, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetUsernameStatusAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username));

        /// <summary>
        /// username is a named parameter, while publicInfo is sent as the body.
        /// </summary>
        public Task<ApiResponse<object>> UpdateUserPublicInfoAsyncWithHttpInfo(string username, object publicInfo, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UpdateUserPublicInfoAsyncWithHttpInfo), authorization, publicInfo, cancellationToken, invalidate,
                ("username", username));

        /// <summary>
        /// authorization comes before count here, the reverse of the Showroom method of the same
        /// name. Positional callers moving between the two must reorder. The Api constant is what
        /// separates the two requests.
        /// </summary>
        public Task<ApiResponse<object>> GetUserPublicInfoAsyncWithHttpInfo(string username, string authorization = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetUserPublicInfoAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("count", count));

        /// <summary>
        /// username is optional. When omitted, null is still forwarded as the username parameter.
        /// </summary>
        public Task<ApiResponse<object>> GetUserAppProfileAsyncWithHttpInfo(string authorization = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetUserAppProfileAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username));

        /// <summary>
        /// profile is the body. There are no named parameters.
        /// </summary>
        public Task<ApiResponse<object>> UpdateUserAppProfileAsyncWithHttpInfo(object profile, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UpdateUserAppProfileAsyncWithHttpInfo), authorization, profile, cancellationToken, invalidate);
    }
}
