using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Showroom endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class ShowroomV3Api : IShowroomV3Api
    {
        /// <summary>
        /// This is the first argument of every call below, so changing it changes the request of
        /// all of them.
        /// </summary>
        const string Api = "Showroom";

        /// <summary>
        /// Set only in the constructor. ApiClient is read from it on every call, so nothing is
        /// cached per instance.
        /// </summary>
        public Configuration Configuration { get; private set; }

        /// <summary>
        /// The configuration is stored unchecked. A null one shows up only when a call reads
        /// ApiClient.
        /// </summary>
        public ShowroomV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// This is one of only three calls here that forward an authorization value. The others
        /// pass null in its place.
        /// </summary>
        public Task<ApiResponse<object>> AddAppAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AddAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("newName", newName));

        /// <summary>
        /// No authorization parameter, so null is always passed for it. The name reaches CallAsync
        /// through nameof, so renaming changes the request.
        /// </summary>
        public Task<ApiResponse<object>> GetAppDetailAsyncWithHttpInfo(string name, int? listCount = null, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetAppDetailAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("name", name), ("listCount", listCount), ("tag", tag));

        public Task<ApiResponse<object>> GetAppPostsAsyncWithHttpInfo(string name, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetAppPostsAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("name", name), ("sort", sort), ("count", count), ("from", from));

        /// <summary>
        /// count is required by position, but as an int? it may still be null, and it is forwarded
        /// as given.
        /// </summary>
        public Task<ApiResponse<object>> GetBookmarksFeedAsyncWithHttpInfo(int? count, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetBookmarksFeedAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("count", count));

        public Task<ApiResponse<object>> GetDeviceDetailAsyncWithHttpInfo(string name, int? listCount = null, string releaseStatus = null, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetDeviceDetailAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("name", name), ("listCount", listCount), ("releaseStatus", releaseStatus), ("tag", tag));

        /// <summary>
        /// types is a list passed as one named value. How a list is written out is left to
        /// CallAsync.
        /// </summary>
        public Task<ApiResponse<object>> GetDevicePostsAsyncWithHttpInfo(string name, List<string> types = null, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetDevicePostsAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("name", name), ("types", types), ("sort", sort), ("count", count), ("from", from));

        public Task<ApiResponse<object>> GetFeedAsyncWithHttpInfo(int? count, string sort = null, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetFeedAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("count", count), ("sort", sort), ("tag", tag));

        /// <summary>
        /// The tuples follow the parameter order, minus authorization, which has its own argument.
        /// listName, sort and count are positional but may each be null.
        /// </summary>
        public Task<ApiResponse<object>> GetListAsyncWithHttpInfo(string listName, string sort, int? count, string authorization = null, string query = null, string forName = null, string forVersion = null, List<string> categories = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetListAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("listName", listName), ("sort", sort), ("count", count), ("query", query), ("forName", forName), ("forVersion", forVersion), ("categories", categories), ("from", from));

        public Task<ApiResponse<object>> SearchAsyncWithHttpInfo(string query, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SearchAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("query", query), ("sort", sort), ("count", count), ("from", from));

        /// <summary>
        /// UsersV3Api has a method with this same name, so nameof gives both the same string. Only
        /// the Api constant tells them apart, and this one never sends authorization.
        /// </summary>
        public Task<ApiResponse<object>> GetUserPublicInfoAsyncWithHttpInfo(string username, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetUserPublicInfoAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("username", username), ("count", count));

        public Task<ApiResponse<object>> GetMakerWantedDetailAsyncWithHttpInfo(string name, string tag = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetMakerWantedDetailAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("name", name), ("tag", tag));

        public Task<ApiResponse<object>> GetMakerWantedPostsAsyncWithHttpInfo(string name, string sort = null, int? count = null, int? from = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetMakerWantedPostsAsyncWithHttpInfo), null, null, cancellationToken, invalidate,
                ("name", name), ("sort", sort), ("count", count), ("from", from));
    }
}
