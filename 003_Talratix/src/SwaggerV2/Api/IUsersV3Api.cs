using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IUsersV3Api
    {
        /// <summary>
        /// Each add and remove pair here has an identical signature, so calling the wrong one of a
        /// pair compiles.
        /// </summary>
        Task<ApiResponse<object>> AddBookmarkAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RemoveBookmarkAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> AddLikeAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RemoveLikeAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// vote is optional, typed object and follows authorization, so positional callers must
        /// supply authorization to pass a vote.
        /// </summary>
        Task<ApiResponse<object>> UpVoteVettingAsyncWithHttpInfo(string name, string authorization = null, object vote = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> DownVoteVettingAsyncWithHttpInfo(string name, string authorization = null, object vote = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> CanVoteVettingAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// All three parameters are optional, and nothing at this level requires any of them to be
        /// set.
        /// </summary>
        Task<ApiResponse<object>> GetAccountStatusAsyncWithHttpInfo(string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetUserMiscAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetUsernameStatusAsyncWithHttpInfo(string username, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> UpdateUserPublicInfoAsyncWithHttpInfo(string username, object publicInfo, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// This shares its name with the IShowroomV3Api member but takes authorization, placed
        /// before count.
        /// </summary>
        Task<ApiResponse<object>> GetUserPublicInfoAsyncWithHttpInfo(string username, string authorization = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// authorization comes before username here, whereas GetUsernameStatus and
        /// UpdateUserPublicInfo take username first.
        /// </summary>
        Task<ApiResponse<object>> GetUserAppProfileAsyncWithHttpInfo(string authorization = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> UpdateUserAppProfileAsyncWithHttpInfo(object profile, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
