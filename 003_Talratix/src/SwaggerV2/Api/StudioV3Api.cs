using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Studio endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class StudioV3Api : IStudioV3Api
    {
        /// <summary>
        /// This is passed first on every call below, so editing it retargets every Studio call
        /// together.
        /// </summary>
        const string Api = "Studio";

        /// <summary>
        /// Only the constructor assigns this. ApiClient is looked up through it each time a method
        /// runs.
        /// </summary>
        public Configuration Configuration { get; private set; }

        /// <summary>
        /// The configuration is not checked here. A null one surfaces at the first call, when
        /// ApiClient is read.
        /// </summary>
        public StudioV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The name reaches CallAsync through nameof, so renaming this method changes what is
        /// requested, not just the C# API.
        /// </summary>
        public Task<ApiResponse<object>> AbandonSoftDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AbandonSoftDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// This takes exactly the same parameters as CheckSoftDeviceNameAsyncWithHttpInfo, so the
        /// method name alone separates the two calls. forPublish is a bool?, and null is forwarded
        /// as null, not as false.
        /// </summary>
        public Task<ApiResponse<object>> CheckAppNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, bool? forPublish = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CheckAppNameAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("newName", newName), ("oldName", oldName), ("forPublish", forPublish));

        /// <summary>
        /// This matches CheckAppNameAsyncWithHttpInfo parameter for parameter. Only the nameof
        /// value differs.
        /// </summary>
        public Task<ApiResponse<object>> CheckSoftDeviceNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, bool? forPublish = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CheckSoftDeviceNameAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("newName", newName), ("oldName", oldName), ("forPublish", forPublish));

        /// <summary>
        /// All three names are positional and go out in this order: source, version, new name.
        /// </summary>
        public Task<ApiResponse<object>> CloneAppAsyncWithHttpInfo(string sourceName, string version, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CloneAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("sourceName", sourceName), ("version", version), ("newName", newName));

        /// <summary>
        /// softDevice is sent as the body, while the six strings go as named parameters in
        /// declaration order. All six are positional, but any may be null.
        /// </summary>
        public Task<ApiResponse<object>> CreateSoftDeviceFromTemplateAsyncWithHttpInfo(string templateName, string newName, string manufacturer, string model, string bridgeName, string protocolId, object softDevice, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CreateSoftDeviceFromTemplateAsyncWithHttpInfo), authorization, softDevice, cancellationToken, invalidate,
                ("templateName", templateName), ("newName", newName), ("manufacturer", manufacturer), ("model", model), ("bridgeName", bridgeName), ("protocolId", protocolId));

        /// <summary>
        /// The source is named softDeviceName here, not name as in most calls of this class.
        /// </summary>
        public Task<ApiResponse<object>> ForkPublicSoftDeviceAsyncWithHttpInfo(string softDeviceName, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ForkPublicSoftDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("softDeviceName", softDeviceName), ("version", version));

        /// <summary>
        /// hwId comes first in the signature, but it travels as the body, not as a named parameter.
        /// bridgeName and newName are positional, while manufacturer, model and modelNumber default
        /// to null and are still forwarded.
        /// </summary>
        public Task<ApiResponse<object>> GenerateSoftDeviceAsyncWithHttpInfo(object hwId, string bridgeName, string newName, string authorization = null, string manufacturer = null, string model = null, string modelNumber = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GenerateSoftDeviceAsyncWithHttpInfo), authorization, hwId, cancellationToken, invalidate,
                ("bridgeName", bridgeName), ("newName", newName), ("manufacturer", manufacturer), ("model", model), ("modelNumber", modelNumber));

        /// <summary>
        /// releaseStatus is required by position here, while ShowroomV3Api's detail calls take it
        /// as optional.
        /// </summary>
        public Task<ApiResponse<object>> GetAppSourceAsyncWithHttpInfo(string name, string username, string releaseStatus, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetAppSourceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("username", username), ("releaseStatus", releaseStatus));

        /// <summary>
        /// Only username is named. authorization goes through its own argument.
        /// </summary>
        public Task<ApiResponse<object>> GetDScriptAppTemplatesAsyncWithHttpInfo(string username, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetDScriptAppTemplatesAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username));

        /// <summary>
        /// appName is optional. When omitted, it is still forwarded, as null.
        /// </summary>
        public Task<ApiResponse<object>> GetDScriptDependenciesAsyncWithHttpInfo(string username, string authorization = null, string appName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetDScriptDependenciesAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("username", username), ("appName", appName));

        /// <summary>
        /// name, username and version are all positional and are sent in that order.
        /// </summary>
        public Task<ApiResponse<object>> GetDScriptSoftDeviceDetailAsyncWithHttpInfo(string name, string username, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetDScriptSoftDeviceDetailAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("username", username), ("version", version));

        /// <summary>
        /// No named parameters and no body. The method name and authorization are all that vary.
        /// </summary>
        public Task<ApiResponse<object>> GetExistingSoftDeviceTemplatesAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetExistingSoftDeviceTemplatesAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// homeDeviceName is the only named parameter.
        /// </summary>
        public Task<ApiResponse<object>> GetMatchingSoftDeviceAsyncWithHttpInfo(string homeDeviceName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetMatchingSoftDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("homeDeviceName", homeDeviceName));

        /// <summary>
        /// version is positional, so callers must pass something for it, even null.
        /// </summary>
        public Task<ApiResponse<object>> GetSoftDeviceContentAsyncWithHttpInfo(string name, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetSoftDeviceContentAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("version", version));

        /// <summary>
        /// Unlike GetSoftDeviceTemplatesAsyncWithHttpInfo, this takes protocolName, not protocolId.
        /// </summary>
        public Task<ApiResponse<object>> GetSoftDeviceTemplateContentAsyncWithHttpInfo(string templateName, string bridgeName, string protocolName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetSoftDeviceTemplateContentAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("templateName", templateName), ("bridgeName", bridgeName), ("protocolName", protocolName));

        /// <summary>
        /// This selects by protocolId and bridgeName, in that order.
        /// </summary>
        public Task<ApiResponse<object>> GetSoftDeviceTemplatesAsyncWithHttpInfo(string protocolId, string bridgeName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetSoftDeviceTemplatesAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("protocolId", protocolId), ("bridgeName", bridgeName));

        public Task<ApiResponse<object>> GetStudioAppDetailsAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetStudioAppDetailsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> GetStudioAppHistoryAsyncWithHttpInfo(string name, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetStudioAppHistoryAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("version", version));

        /// <summary>
        /// Takes no arguments beyond authorization, like the stats and template-list calls.
        /// </summary>
        public Task<ApiResponse<object>> GetStudioReviewsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetStudioReviewsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        public Task<ApiResponse<object>> GetStudioSoftDeviceDetailAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetStudioSoftDeviceDetailAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// This mirrors GetStudioAppHistoryAsyncWithHttpInfo. Only the method name differs.
        /// </summary>
        public Task<ApiResponse<object>> GetStudioSoftDeviceHistoryAsyncWithHttpInfo(string name, string version, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetStudioSoftDeviceHistoryAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("version", version));

        public Task<ApiResponse<object>> GetStudioStatsAsyncWithHttpInfo(string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetStudioStatsAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate);

        /// <summary>
        /// credentialParams is the body, and name is the only named parameter.
        /// </summary>
        public Task<ApiResponse<object>> GetUploadCredentialAsyncWithHttpInfo(string name, object credentialParams, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetUploadCredentialAsyncWithHttpInfo), authorization, credentialParams, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// This pairs with PrepublishSoftDeviceCheckAsyncWithHttpInfo. The two differ only in the
        /// nameof value.
        /// </summary>
        public Task<ApiResponse<object>> PrepublishAppCheckAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(PrepublishAppCheckAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> PrepublishSoftDeviceCheckAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(PrepublishSoftDeviceCheckAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> PublishAppAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(PublishAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// breakCompatibility is positional but nullable. Null is forwarded as given rather than
        /// read as false.
        /// </summary>
        public Task<ApiResponse<object>> PublishSoftDeviceAsyncWithHttpInfo(string name, bool? breakCompatibility, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(PublishSoftDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("breakCompatibility", breakCompatibility));

        /// <summary>
        /// force is a request parameter. It is distinct from invalidate, which is a separate
        /// argument to CallAsync.
        /// </summary>
        public Task<ApiResponse<object>> RegenerateSoftDeviceAsyncWithHttpInfo(string name, string bridgeName, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RegenerateSoftDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("bridgeName", bridgeName), ("force", force));

        /// <summary>
        /// Remove, publish and unpublish calls here all send just name plus authorization. Only the
        /// method name distinguishes them.
        /// </summary>
        public Task<ApiResponse<object>> RemoveAppAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> RemoveSoftDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveSoftDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// RenameAppAsyncWithHttpInfo needs only the two names. The soft device rename below also
        /// requires manufacturer and model.
        /// </summary>
        public Task<ApiResponse<object>> RenameAppAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RenameAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("newName", newName));

        /// <summary>
        /// manufacturer and model are positional here and are sent after the two names.
        /// </summary>
        public Task<ApiResponse<object>> RenameSoftDeviceAsyncWithHttpInfo(string name, string newName, string manufacturer, string model, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RenameSoftDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("newName", newName), ("manufacturer", manufacturer), ("model", model));

        /// <summary>
        /// force defaults to null and is forwarded even then. The soft device variant below has the
        /// same shape.
        /// </summary>
        public Task<ApiResponse<object>> RevertAppChangesAsyncWithHttpInfo(string name, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RevertAppChangesAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("force", force));

        public Task<ApiResponse<object>> RevertSoftDeviceChangesAsyncWithHttpInfo(string name, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RevertSoftDeviceChangesAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("force", force));

        public Task<ApiResponse<object>> SaveAppPublicInfoAsyncWithHttpInfo(string name, object publicInfo, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SaveAppPublicInfoAsyncWithHttpInfo), authorization, publicInfo, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// appSource is the body, and force travels as a named parameter beside name.
        /// </summary>
        public Task<ApiResponse<object>> SaveAppSourceAsyncWithHttpInfo(string name, object appSource, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SaveAppSourceAsyncWithHttpInfo), authorization, appSource, cancellationToken, invalidate,
                ("name", name), ("force", force));

        /// <summary>
        /// softDevice is the body. This otherwise matches SaveAppSourceAsyncWithHttpInfo, with the
        /// method name as the only other difference.
        /// </summary>
        public Task<ApiResponse<object>> SaveSoftDeviceAsyncWithHttpInfo(string name, object softDevice, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SaveSoftDeviceAsyncWithHttpInfo), authorization, softDevice, cancellationToken, invalidate,
                ("name", name), ("force", force));

        /// <summary>
        /// publicInfo is the body. This mirrors SaveAppPublicInfoAsyncWithHttpInfo.
        /// </summary>
        public Task<ApiResponse<object>> SaveSoftDevicePublicInfoAsyncWithHttpInfo(string name, object publicInfo, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(SaveSoftDevicePublicInfoAsyncWithHttpInfo), authorization, publicInfo, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> UnpublishAppAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UnpublishAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));
    }
}
