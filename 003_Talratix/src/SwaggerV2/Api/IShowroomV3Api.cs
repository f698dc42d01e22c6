using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IShowroomV3Api
    {
        /// <summary>
        /// Only AddApp, GetBookmarksFeed and GetList take authorization in this interface; the
        /// other members have none.
        /// </summary>
        Task<ApiResponse<object>> AddAppAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetAppDetailAsyncWithHttpInfo(string name, int? listCount = null, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetAppPostsAsyncWithHttpInfo(string name, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// count is required and comes before authorization.
        /// </summary>
        Task<ApiResponse<object>> GetBookmarksFeedAsyncWithHttpInfo(int? count, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetDeviceDetailAsyncWithHttpInfo(string name, int? listCount = null, string releaseStatus = null, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetDevicePostsAsyncWithHttpInfo(string name, List<string> types = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// count has no default here, so callers must always pass it, even as null.
        /// </summary>
        Task<ApiResponse<object>> GetFeedAsyncWithHttpInfo(int? count, string sort = null, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// listName, sort and count have no defaults, although count may be null. They come before
        /// authorization, unlike most members, where authorization follows only the identifying
        /// arguments.
        /// </summary>
        Task<ApiResponse<object>> GetListAsyncWithHttpInfo(string listName, string sort, int? count, string authorization = null, string query = null, string forName = null, string forVersion = null, List<string> categories = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> SearchAsyncWithHttpInfo(string query, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// This shares its name with the IUsersV3Api member but has no authorization, and count is
        /// second rather than third.
        /// </summary>
        Task<ApiResponse<object>> GetUserPublicInfoAsyncWithHttpInfo(string username, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetMakerWantedDetailAsyncWithHttpInfo(string name, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetMakerWantedPostsAsyncWithHttpInfo(string name, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
