using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Activities endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class ActivitiesV3Api : IActivitiesV3Api
    {
        /// <summary>
        /// Every call in this class passes this name to CallAsync, together with its own method
        /// name taken through nameof.
        /// </summary>
        const string Api = "Activities";

        public Configuration Configuration { get; private set; }

        public ActivitiesV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The pairs follow parameter order, and each is passed even when its value is null, so
        /// CallAsync decides what a null filter means. The pair keys are string literals, so
        /// renaming a C# parameter leaves the key unchanged.
        /// </summary>
        public Task<ApiResponse<object>> CountActivityAsyncWithHttpInfo(string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CountActivityAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("startTime", startTime), ("startOrder", startOrder), ("endTime", endTime), ("endOrder", endOrder), ("alertsOnly", alertsOnly));

        /// <summary>
        /// These pairs are the same as in CountActivity, plus count. Keep the two lists in step
        /// when a filter is added or renamed.
        /// </summary>
        public Task<ApiResponse<object>> FindActivityFeedAsyncWithHttpInfo(string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(FindActivityFeedAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("startTime", startTime), ("startOrder", startOrder), ("endTime", endTime), ("endOrder", endOrder), ("alertsOnly", alertsOnly), ("count", count));

        /// <summary>
        /// name and ownerName come first, and the remaining pairs match FindActivityFeed.
        /// </summary>
        public Task<ApiResponse<object>> FindAppActivityStreamAsyncWithHttpInfo(string name, string ownerName, string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(FindAppActivityStreamAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName), ("startTime", startTime), ("startOrder", startOrder), ("endTime", endTime), ("endOrder", endOrder), ("alertsOnly", alertsOnly), ("count", count));

        /// <summary>
        /// This method differs from FindAppActivityStream only in the method name passed to
        /// CallAsync.
        /// </summary>
        public Task<ApiResponse<object>> FindDeviceActivityStreamAsyncWithHttpInfo(string name, string ownerName, string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(FindDeviceActivityStreamAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName), ("startTime", startTime), ("startOrder", startOrder), ("endTime", endTime), ("endOrder", endOrder), ("alertsOnly", alertsOnly), ("count", count));
    }
}
