using System.Threading;
using System.Threading.Tasks;

using Android.Content;

using LanriLio.Droid;

using Talratix.Manager;

namespace Talratix.Droid.Manager
{
    /// <summary>
    /// Android side of the bridge manager: the bridge is the LanriLio service in this app's
    /// package, started and stopped here. Whether it is enabled is kept in local storage.
    /// </summary>
    internal class ManagerModel : IManagerModel
    {
        private const string BridgeEnabledKey = "BRIDGE_ENABLED";

        private readonly Application _app;

        public ManagerModel(Application app)
        {
            _app = app;
        }

        public ErrorContext Error { get; } = new ErrorContext();

        /// <summary>
        /// Starts the bridge service when it is enabled.
        /// </summary>
        public async Task<bool> ConnectAndInitializeAsync(CancellationToken ctoken)
        {
            if (!await GetBridgeEnableAsync(ctoken))
            {
                return true;
            }

            return await EnableBridgeAsync(true, ctoken);
        }

        public Task TearDownAsync()
        {
            // The service runs on its own; the UI's connection to it is LocalBridge's.
            return Task.CompletedTask;
        }

        public Task<bool> GetBridgeEnableAsync(CancellationToken ctoken)
        {
            return Task.FromResult(AppContext.LocalStorage.GetBoolean(BridgeEnabledKey, true));
        }

        public Task<bool> EnableBridgeAsync(bool enable, CancellationToken ctoken)
        {
            AppContext.LocalStorage.PutBoolean(BridgeEnabledKey, enable);
            var intent = new Intent(_app, typeof(LanriLioService));

            if (enable)
            {
                return Task.FromResult(_app.StartService(intent) != null);
            }

            _app.StopService(intent);
            return Task.FromResult(true);
        }

        public Task ExitAllAsync()
        {
            _app.StopService(new Intent(_app, typeof(LanriLioService)));
            return Task.CompletedTask;
        }
    }
}
