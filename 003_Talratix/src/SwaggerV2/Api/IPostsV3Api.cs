using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IPostsV3Api
    {
        /// <summary>
        /// username and timestamp together are the identifying pair in every member that takes
        /// both. timestamp is long? yet has no default, so callers must pass it, even if they pass
        /// null.
        /// </summary>
        Task<ApiResponse<object>> AddFavoriteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> CreatePostAsyncWithHttpInfo(object post, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> DeletePostAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> DeleteVoteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> DownVoteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// category is the only required argument. sort, count and from are optional and follow
        /// authorization.
        /// </summary>
        Task<ApiResponse<object>> GetCategoryPostsAsyncWithHttpInfo(string category, string authorization = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetPostAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, string requestor = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// All six trailing parameters default to null. Reordering them breaks callers that pass
        /// them positionally, and type and sort are adjacent-style strings that would still compile
        /// if swapped.
        /// </summary>
        Task<ApiResponse<object>> GetPostsForUserAsyncWithHttpInfo(string username, string authorization = null, string type = null, bool? includeBookmarked = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// timestamp is optional here but required on the other post members. There is no
        /// authorization parameter, and the implementation always passes null for it.
        /// </summary>
        Task<ApiResponse<object>> GetPublicPostAsyncWithHttpInfo(string username, long? timestamp = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// This is the public counterpart of GetRepliesToPost. It has no authorization parameter,
        /// and timestamp may be omitted.
        /// </summary>
        Task<ApiResponse<object>> GetPublicRepliesToPostAsyncWithHttpInfo(string username, long? timestamp = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetRepliesToPostAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RemoveFavoriteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> ReportContentAsyncWithHttpInfo(object report, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> SearchPostsAsyncWithHttpInfo(string query, string authorization = null, string category = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> UpdatePostAsyncWithHttpInfo(string username, long? timestamp, object post, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> UpVoteAsyncWithHttpInfo(string username, long? timestamp, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
