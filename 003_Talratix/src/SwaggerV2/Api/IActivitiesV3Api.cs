using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IActivitiesV3Api
    {
        /// <summary>
        /// Count filtered activity feed
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="startTime">select events later than the given time (optional)</param>
        /// <param name="startOrder">select events later than the given order if the times are equal (optional)</param>
        /// <param name="endTime">select events earlier than the given time (optional)</param>
        /// <param name="endOrder">select events earlier than the given order if the times are equal (optional)</param>
        /// <param name="alertsOnly">select only events that have a related notification alert (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> CountActivityAsyncWithHttpInfo(string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Find filtered activity feed
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="startTime">select events later than the given time (optional)</param>
        /// <param name="startOrder">select events later than the given order if the times are equal (optional)</param>
        /// <param name="endTime">select events earlier than the given time (optional)</param>
        /// <param name="endOrder">select events earlier than the given order if the times are equal (optional)</param>
        /// <param name="alertsOnly">select only events that have a related notification alert (optional)</param>
        /// <param name="count">the number of events to return (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> FindActivityFeedAsyncWithHttpInfo(string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Find filtered activity stream for a specific app
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="ownerName">app owner username</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="startTime">select events later than the given time (optional)</param>
        /// <param name="startOrder">select events later than the given order if the times are equal (optional)</param>
        /// <param name="endTime">select events earlier than the given time (optional)</param>
        /// <param name="endOrder">select events earlier than the given order if the times are equal (optional)</param>
        /// <param name="alertsOnly">select only events that have a related notification alert (optional)</param>
        /// <param name="count">the number of events to return (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> FindAppActivityStreamAsyncWithHttpInfo(string name, string ownerName, string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Find filtered activity stream for a specific device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="ownerName">device owner username</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="startTime">select events later than the given time (optional)</param>
        /// <param name="startOrder">select events later than the given order if the times are equal (optional)</param>
        /// <param name="endTime">select events earlier than the given time (optional)</param>
        /// <param name="endOrder">select events earlier than the given order if the times are equal (optional)</param>
        /// <param name="alertsOnly">select only events that have a related notification alert (optional)</param>
        /// <param name="count">the number of events to return (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> FindDeviceActivityStreamAsyncWithHttpInfo(string name, string ownerName, string authorization = null, long? startTime = null, long? startOrder = null, long? endTime = null, long? endOrder = null, bool? alertsOnly = null, int? count = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
