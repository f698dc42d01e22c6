using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// The Home endpoints: each call goes through ApiClient.CallAsync, which derives verb and path
    /// from the API and method names (README, "Cloud REST scheme").
    /// </summary>
    internal class HomeV3Api : IHomeV3Api
    {
        /// <summary>
        /// Every call in this class passes this name to CallAsync, and each call's method name
        /// comes from nameof. Renaming a method changes what CallAsync receives.
        /// </summary>
        const string Api = "Home";

        public Configuration Configuration { get; private set; }

        /// <summary>
        /// The configuration is stored without a null check. ApiClient is read from it on every
        /// call.
        /// </summary>
        public HomeV3Api(Configuration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// device is typed object and is sent as the body with no pairs. CancelRequestShareDevice
        /// and RequestShareDevice have the same shape.
        /// </summary>
        public Task<ApiResponse<object>> AddDeviceAsyncWithHttpInfo(object device, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(AddDeviceAsyncWithHttpInfo), authorization, device, cancellationToken, invalidate);

        public Task<ApiResponse<object>> CancelRequestShareDeviceAsyncWithHttpInfo(object device, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CancelRequestShareDeviceAsyncWithHttpInfo), authorization, device, cancellationToken, invalidate);

        /// <summary>
        /// deviceLinks goes as the body while name and force go as pairs. force is nullable and is
        /// passed even when null.
        /// </summary>
        public Task<ApiResponse<object>> ChangeAppDeviceLinksAsyncWithHttpInfo(string name, object deviceLinks, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeAppDeviceLinksAsyncWithHttpInfo), authorization, deviceLinks, cancellationToken, invalidate,
                ("name", name), ("force", force));

        /// <summary>
        /// lockSetting is a plain string sent as a pair, not as a body. ownerName stays optional.
        /// </summary>
        public Task<ApiResponse<object>> ChangeAppLockSettingAsyncWithHttpInfo(string name, string lockSetting, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeAppLockSettingAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("lockSetting", lockSetting), ("ownerName", ownerName));

        /// <summary>
        /// notificationSettings is the body, and name and ownerName are pairs.
        /// ChangeDeviceNotifications has the same shape.
        /// </summary>
        public Task<ApiResponse<object>> ChangeAppNotificationsAsyncWithHttpInfo(string name, object notificationSettings, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeAppNotificationsAsyncWithHttpInfo), authorization, notificationSettings, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName));

        /// <summary>
        /// version and force are pairs alongside name. ChangeDeviceVersion sends the same arguments
        /// under a different method name.
        /// </summary>
        public Task<ApiResponse<object>> ChangeAppVersionAsyncWithHttpInfo(string name, string version, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeAppVersionAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("version", version), ("force", force));

        public Task<ApiResponse<object>> ChangeDeviceNotificationsAsyncWithHttpInfo(string name, object notificationSettings, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeDeviceNotificationsAsyncWithHttpInfo), authorization, notificationSettings, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName));

        public Task<ApiResponse<object>> ChangeDeviceVersionAsyncWithHttpInfo(string name, string version, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ChangeDeviceVersionAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("version", version), ("force", force));

        /// <summary>
        /// newName is required and oldName optional. Both are passed as pairs, with oldName null
        /// when omitted.
        /// </summary>
        public Task<ApiResponse<object>> CheckAppNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CheckAppNameAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("newName", newName), ("oldName", oldName));

        /// <summary>
        /// This has the same pairs as CheckAppName plus softDeviceName and version, all optional
        /// and passed even when null.
        /// </summary>
        public Task<ApiResponse<object>> CheckDeviceNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, string softDeviceName = null, string version = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CheckDeviceNameAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("newName", newName), ("oldName", oldName), ("softDeviceName", softDeviceName), ("version", version));

        /// <summary>
        /// appInterfaceOverlay is the body, and name and ownerName are pairs.
        /// </summary>
        public Task<ApiResponse<object>> CustomizeAppInterfaceAsyncWithHttpInfo(string name, object appInterfaceOverlay, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(CustomizeAppInterfaceAsyncWithHttpInfo), authorization, appInterfaceOverlay, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName));

        /// <summary>
        /// DisableDevice and EnableDevice take only name and differ only in the method name.
        /// Neither has an ownerName pair.
        /// </summary>
        public Task<ApiResponse<object>> DisableDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(DisableDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        public Task<ApiResponse<object>> EnableDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(EnableDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name));

        /// <summary>
        /// Only name is required. tag, username and ownerName are passed as pairs even when null,
        /// in parameter order.
        /// </summary>
        public Task<ApiResponse<object>> GetHomeAppDetailAsyncWithHttpInfo(string name, string authorization = null, string tag = null, string username = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetHomeAppDetailAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("tag", tag), ("username", username), ("ownerName", ownerName));

        /// <summary>
        /// This call has the same pairs as GetHomeAppDetail and differs only in the method name.
        /// </summary>
        public Task<ApiResponse<object>> GetHomeDeviceDetailAsyncWithHttpInfo(string name, string authorization = null, string tag = null, string username = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(GetHomeDeviceDetailAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("tag", tag), ("username", username), ("ownerName", ownerName));

        /// <summary>
        /// RemoveApp and RemoveDevice both send name and an optional ownerName.
        /// </summary>
        public Task<ApiResponse<object>> RemoveAppAsyncWithHttpInfo(string name, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName));

        public Task<ApiResponse<object>> RemoveDeviceAsyncWithHttpInfo(string name, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RemoveDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName));

        /// <summary>
        /// name and newName are both required pairs. Renames take no ownerName.
        /// </summary>
        public Task<ApiResponse<object>> RenameAppAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RenameAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("newName", newName));

        public Task<ApiResponse<object>> RenameDeviceAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RenameDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("newName", newName));

        public Task<ApiResponse<object>> RequestShareDeviceAsyncWithHttpInfo(object device, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(RequestShareDeviceAsyncWithHttpInfo), authorization, device, cancellationToken, invalidate);

        /// <summary>
        /// This call sends the same pairs as RemoveDevice under a different method name.
        /// </summary>
        public Task<ApiResponse<object>> ResetDeviceAsyncWithHttpInfo(string name, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ResetDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("ownerName", ownerName));

        /// <summary>
        /// email and username are both optional, so a call may pass neither. The share and unshare
        /// calls for apps and devices all send this same set of pairs.
        /// </summary>
        public Task<ApiResponse<object>> ShareAppAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ShareAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("email", email), ("username", username));

        public Task<ApiResponse<object>> ShareDeviceAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(ShareDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("email", email), ("username", username));

        public Task<ApiResponse<object>> UnshareAppAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UnshareAppAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("email", email), ("username", username));

        public Task<ApiResponse<object>> UnshareDeviceAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false)
            => Configuration.ApiClient.CallAsync<object>(Api, nameof(UnshareDeviceAsyncWithHttpInfo), authorization, null, cancellationToken, invalidate,
                ("name", name), ("email", email), ("username", username));
    }
}
