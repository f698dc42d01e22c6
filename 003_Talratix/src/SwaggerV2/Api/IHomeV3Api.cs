using System;
using System.Threading;
using System.Threading.Tasks;
using Talratix.SwaggerV2.Client;

namespace Talratix.SwaggerV2.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    internal interface IHomeV3Api
    {
        /// <summary>
        /// Add Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="device">device</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> AddDeviceAsyncWithHttpInfo(object device, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Cancel Request Share Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="device">device</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> CancelRequestShareDeviceAsyncWithHttpInfo(object device, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Change App Device Links
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="deviceLinks">device links</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="force">force validation bypass (necessary when referencing undiscovered virtual devices) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ChangeAppDeviceLinksAsyncWithHttpInfo(string name, object deviceLinks, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Change App Lock Setting
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="lockSetting">lock setting</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="ownerName">app owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ChangeAppLockSettingAsyncWithHttpInfo(string name, string lockSetting, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Change App Notifications
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="notificationSettings">notification settings</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="ownerName">app owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ChangeAppNotificationsAsyncWithHttpInfo(string name, object notificationSettings, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Change App Version
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="version">version name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="force">force validate and install (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ChangeAppVersionAsyncWithHttpInfo(string name, string version, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Change Device Notifications
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="notificationSettings">notification override settings</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="ownerName">device owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ChangeDeviceNotificationsAsyncWithHttpInfo(string name, object notificationSettings, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Change Device Version
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="version">version name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="force">force validation failures (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ChangeDeviceVersionAsyncWithHttpInfo(string name, string version, string authorization = null, bool? force = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Check App Name
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newName">app name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="oldName">replacement name (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> CheckAppNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Check Device Name
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newName">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="oldName">replacement name (optional)</param>
        /// <param name="softDeviceName">soft device name (optional)</param>
        /// <param name="version">version (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> CheckDeviceNameAsyncWithHttpInfo(string newName, string authorization = null, string oldName = null, string softDeviceName = null, string version = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Customize App Interface
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="appInterfaceOverlay">UI changes to save</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="ownerName">app owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> CustomizeAppInterfaceAsyncWithHttpInfo(string name, object appInterfaceOverlay, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Disable Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> DisableDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Enable Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> EnableDeviceAsyncWithHttpInfo(string name, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Find Home App Detail
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="tag">filter results to apps that match this tag (optional)</param>
        /// <param name="username">filter results to where users circle contains this username (optional)</param>
        /// <param name="ownerName">app owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetHomeAppDetailAsyncWithHttpInfo(string name, string authorization = null, string tag = null, string username = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Find Home Device Detail
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="tag">filter results to devices that match this tag (optional)</param>
        /// <param name="username">filter results to where users circle contains this username (optional)</param>
        /// <param name="ownerName">device owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> GetHomeDeviceDetailAsyncWithHttpInfo(string name, string authorization = null, string tag = null, string username = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Remove App
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="ownerName">app owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> RemoveAppAsyncWithHttpInfo(string name, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Remove Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="ownerName">device owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> RemoveDeviceAsyncWithHttpInfo(string name, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Rename App
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="newName">new app name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> RenameAppAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Rename Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="newName">new device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> RenameDeviceAsyncWithHttpInfo(string name, string newName, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Request Share Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="device">device</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> RequestShareDeviceAsyncWithHttpInfo(object device, string authorization = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Reset Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="ownerName">device owner username (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ResetDeviceAsyncWithHttpInfo(string name, string authorization = null, string ownerName = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Share App
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="email">email to share with (optional)</param>
        /// <param name="username">username to share with (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ShareAppAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Share Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="email">email to share with (optional)</param>
        /// <param name="username">username to share with (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> ShareDeviceAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Unshare App
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">app name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="email">email to unshare with (optional)</param>
        /// <param name="username">username to unshare with (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> UnshareAppAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
        /// <summary>
        /// Unshare Device
        /// </summary>
        /// <exception cref="Talratix.SwaggerV2.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="name">device name</param>
        /// <param name="authorization">authorization session UUID (optional)</param>
        /// <param name="email">email to unshare with (optional)</param>
        /// <param name="username">username to unshare with (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns></returns>
        System.Threading.Tasks.Task<Talratix.SwaggerV2.Client.ApiResponse<object>> UnshareDeviceAsyncWithHttpInfo(string name, string authorization = null, string email = null, string username = null, CancellationToken cancellationToken = default(CancellationToken), bool invalidate = false);
    }
}
