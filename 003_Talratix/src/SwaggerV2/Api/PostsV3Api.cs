using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Posts endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class PostsV3Api : IPostsV3Api
    {
        /// <summary>
        /// This is passed as the API name on every call, so changing it affects all members of this
        /// class at once.
        /// </summary>
        const string Api = "Posts";

        public Configuration Configuration { get; private set; }

        /// <summary>
        /// configuration is stored without a null check. A null value fails with
        /// NullReferenceException on the first call rather than here.
        /// </summary>
        public PostsV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// CallAsync receives each pair's string literal, not the C# parameter name. Renaming a
        /// parameter alone changes nothing CallAsync sees, and the compiler does not catch a typo
        /// in a literal.
        /// </summary>
        public Task<ApiResponse<object>> AddFavoriteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AddFavoriteAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));

        /// <summary>
        /// The post object is the whole request body, and no name-value pairs follow.
        /// </summary>
        public Task<ApiResponse<object>> CreatePostAsyncWithHttpInfo(object post, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CreatePostAsyncWithHttpInfo), authorization, post, cancellationToken, invalidate);

        public Task<ApiResponse<object>> DeletePostAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(DeletePostAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));

        public Task<ApiResponse<object>> DeleteVoteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(DeleteVoteAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));

        public Task<ApiResponse<object>> DownVoteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(DownVoteAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));

        /// <summary>
        /// These methods return CallAsync's task directly without await, so an exception thrown
        /// synchronously by CallAsync reaches the caller at call time rather than through the task.
        /// </summary>
        public Task<ApiResponse<object>> GetCategoryPostsAsyncWithHttpInfo(string category, string authorization = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetCategoryPostsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("category", category), ("sort", sort), ("count", count), ("from", from));

        /// <summary>
        /// requestor is sent as a pair alongside the authorization argument, and either may be
        /// null.
        /// </summary>
        public Task<ApiResponse<object>> GetPostAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, string requestor = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetPostAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp), ("requestor", requestor));

        /// <summary>
        /// The six pairs follow the interface order, and includeBookmarked is passed through as
        /// bool?, null included.
        /// </summary>
        public Task<ApiResponse<object>> GetPostsForUserAsyncWithHttpInfo(string username, string authorization = null, string type = null, bool? includeBookmarked = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetPostsForUserAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("type", type), ("includeBookmarked", includeBookmarked), ("sort", sort), ("count", count), ("from", from));

        /// <summary>
        /// This always passes null for authorization, because this public variant has no
        /// authorization parameter.
        /// </summary>
        public Task<ApiResponse<object>> GetPublicPostAsyncWithHttpInfo(string username, long? timestamp = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetPublicPostAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));

        /// <summary>
        /// As in GetPublicPost, authorization is always null. sort, count and from are passed even
        /// when null, which leaves their handling to CallAsync.
        /// </summary>
        public Task<ApiResponse<object>> GetPublicRepliesToPostAsyncWithHttpInfo(string username, long? timestamp = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetPublicRepliesToPostAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp), ("sort", sort), ("count", count), ("from", from));

        public Task<ApiResponse<object>> GetRepliesToPostAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetRepliesToPostAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp), ("sort", sort), ("count", count), ("from", from));

        public Task<ApiResponse<object>> RemoveFavoriteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveFavoriteAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));

        public Task<ApiResponse<object>> ReportContentAsyncWithHttpInfo(object report, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ReportContentAsyncWithHttpInfo), authorization, report, cancellationToken, invalidate);

        public Task<ApiResponse<object>> SearchPostsAsyncWithHttpInfo(string query, string authorization = null, string category = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SearchPostsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("query", query), ("category", category), ("sort", sort), ("count", count), ("from", from));

        /// <summary>
        /// This is the only post member with both a body and name-value pairs: post goes in the
        /// body position, and username and timestamp go as pairs.
        /// </summary>
        public Task<ApiResponse<object>> UpdatePostAsyncWithHttpInfo(string username, long? timestamp, object post, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UpdatePostAsyncWithHttpInfo), authorization, post, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));

        public Task<ApiResponse<object>> UpVoteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UpVoteAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("timestamp", timestamp));
    }
}
