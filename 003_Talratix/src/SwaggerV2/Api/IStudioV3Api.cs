using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IStudioV3Api
    {
        Task<ApiResponse<object>> AbandonSoftDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// This shares its parameter list with CheckSoftDeviceName; only newName is required.
        /// </summary>
        Task<ApiResponse<object>> CheckAppNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, bool? forPublish = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> CheckSoftDeviceNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, bool? forPublish = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// sourceName, version and newName are three required strings, so positional callers must
        /// keep this order.
        /// </summary>
        Task<ApiResponse<object>> CloneAppAsyncWithHttpInfo(string sourceName, string version, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Six string arguments precede authorization with no defaults, and softDevice is typed
        /// object. Swapping adjacent strings such as manufacturer and model compiles silently, so
        /// named arguments are the reliable way to call this.
        /// </summary>
        Task<ApiResponse<object>> CreateSoftDeviceFromTemplateAsyncWithHttpInfo(string templateName, string newName, string manufacturer, string model, string bridgeName, string protocolId, object softDevice, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> ForkPublicSoftDeviceAsyncWithHttpInfo(string softDeviceName, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// hwId comes first and is typed object. manufacturer and model are optional here but
        /// required in CreateSoftDeviceFromTemplate and RenameSoftDevice.
        /// </summary>
        Task<ApiResponse<object>> GenerateSoftDeviceAsyncWithHttpInfo(object hwId, string bridgeName, string newName, string authorization = null, string manufacturer = null, string model = null, string modelNumber = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// name, username and releaseStatus are three required strings in a row before
        /// authorization, and swapping them still compiles.
        /// </summary>
        Task<ApiResponse<object>> GetAppSourceAsyncWithHttpInfo(string name, string username, string releaseStatus, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetDScriptAppTemplatesAsyncWithHttpInfo(string username, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetDScriptDependenciesAsyncWithHttpInfo(string username, string authorization = null, string appName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// This is identified by name, username and version, all required, while
        /// GetSoftDeviceContent takes name and version without username.
        /// </summary>
        Task<ApiResponse<object>> GetDScriptSoftDeviceDetailAsyncWithHttpInfo(string name, string username, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetExistingSoftDeviceTemplatesAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetMatchingSoftDeviceAsyncWithHttpInfo(string homeDeviceName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetSoftDeviceContentAsyncWithHttpInfo(string name, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetSoftDeviceTemplateContentAsyncWithHttpInfo(string templateName, string bridgeName, string protocolName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Argument order differs from GetSoftDeviceTemplateContent: the protocol comes first here
        /// and is an id, while that member takes bridgeName before protocolName.
        /// </summary>
        Task<ApiResponse<object>> GetSoftDeviceTemplatesAsyncWithHttpInfo(string protocolId, string bridgeName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetStudioAppDetailsAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetStudioAppHistoryAsyncWithHttpInfo(string name, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetStudioReviewsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetStudioSoftDeviceDetailAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetStudioSoftDeviceHistoryAsyncWithHttpInfo(string name, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetStudioStatsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> GetUploadCredentialAsyncWithHttpInfo(string name, object credentialParams, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> PrepublishAppCheckAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> PrepublishSoftDeviceCheckAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> PublishAppAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// breakCompatibility is bool? but has no default, so callers must always pass it, possibly
        /// as null.
        /// </summary>
        Task<ApiResponse<object>> PublishSoftDeviceAsyncWithHttpInfo(string name, bool? breakCompatibility, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// force defaults to null rather than false, so omitting it and passing false are different
        /// values for the implementation.
        /// </summary>
        Task<ApiResponse<object>> RegenerateSoftDeviceAsyncWithHttpInfo(string name, string bridgeName, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RemoveAppAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RemoveSoftDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RenameAppAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Renaming a soft device also requires manufacturer and model, while RenameApp takes only
        /// the two names.
        /// </summary>
        Task<ApiResponse<object>> RenameSoftDeviceAsyncWithHttpInfo(string name, string newName, string manufacturer, string model, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RevertAppChangesAsyncWithHttpInfo(string name, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> RevertSoftDeviceChangesAsyncWithHttpInfo(string name, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> SaveAppPublicInfoAsyncWithHttpInfo(string name, object publicInfo, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// This takes the same optional nullable force as the revert and regenerate members.
        /// </summary>
        Task<ApiResponse<object>> SaveAppSourceAsyncWithHttpInfo(string name, object appSource, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> SaveSoftDeviceAsyncWithHttpInfo(string name, object softDevice, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> SaveSoftDevicePublicInfoAsyncWithHttpInfo(string name, object publicInfo, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        Task<ApiResponse<object>> UnpublishAppAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
