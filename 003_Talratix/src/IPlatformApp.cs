using System.Threading.Tasks;
using Talratix.Droid.Common;
using Talratix.SwaggerV2.Client;

namespace Talratix
{
    /// <summary>
    /// What the shared code needs from the host platform: device details, string resources,
    /// dispatching onto the UI thread, timers, restarts and cloud error handling.
    /// </summary>
    internal interface IPlatformApp
    {
        string GetPlatform();
        string GetPlatformVersion();
        string GetDeviceMakeAndModel();
        string GetUserAgent();
        string GetUniqueSystemId();
        string GetCountryCode();
        void Dispatch(DispatchedFunc func);
        IAppTimer CreateTimer();
        void HandleNum(NewUserMessage.Key messageKey, object data = null);
        string String(object key);
        string Format(object key, params object[] paramList);
        void HandleLoginSuccess();
        bool HandleCloudError(ApiException error);
        Task RestartUserAppOnlyAsync();
        Task RestartBridgeAndUserAppAsync();
    }
}
