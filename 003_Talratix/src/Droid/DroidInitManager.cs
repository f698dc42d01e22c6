/*
 * Android start-up manager that fills the base InitManager with Android implementations of
 * storage, messaging, the local bridge, the manager model, the bridge service connection and video
 * uploads. Activity start and stop drive the bridge: start re-initialises it for logged-in users,
 * and stop unhooks the observers and tears it down. While attached, a listener on
 * LocalBridge.Connected restarts initialisation each time the bridge reports a disconnect. Once
 * TearDownClients has run, the listener is never attached again.
 */
using System;
using System.ComponentModel;
using Android.App;
using Talratix.Cloud;
using Talratix.Droid.Manager;
using Talratix.Droid.Common.Video;
using Serilog;
using AsyncConnection = Talratix.AsyncConnection;

namespace Talratix.Droid
{
    class DroidInitManager : InitManager
    {
        private readonly Application _app;
        /// <summary>
        /// Cleared by TearDownClients and never set back to true in this class.
        /// </summary>
        private bool _shouldRegisterListeners = true;

        public DroidInitManager(Application app) : base(app)
        {
            _app = app;
            LocalStorage = new DroidLocalStore(_app);
            MessageBus = new MessageBus();
            LocalBridge = new LocalBridge();
            ManagerModel = new ManagerModel(_app);
            BridgeConnector = new BridgeServiceConnection(_app);
            UploadPool = new AndroidVideoUploadPool(_app);
        }

        public void OnStart()
        {
            if (!AppContext.UserLoggedIn) return;

            Log.Debug("UI Bridge: init from resume");
            // Fire-and-forget; LogoutToken lets a logout cancel the pending initialisation.
            InitializeDalvadexBridgeIfEnabledAsyncNoWait(LogoutToken);
        }

        public void OnStop()
        {
            // Detaching first means that if TearDown raises a Connected change, the disconnect
            // handler does not immediately start the bridge again.
            DetachBridgeConnectionObservers();
            LocalBridge.TearDown();
        }

        protected override System.Threading.Tasks.Task<bool> PrepareBridgeStartAsync(System.Threading.CancellationToken ctoken)
        {
            return ManagerModel.ConnectAndInitializeAsync(ctoken);
        }

        protected override AsyncConnection CreateSessionProxyConnection(string url, string token)
        {
            return new DroidEventListener(url, token);
        }

        protected override void AttachBridgeConnectionObservers()
        {
            if (!_shouldRegisterListeners) return;

            LocalBridge.PropertyChanged += LocalBridgeOnPropertyChanged;
        }

        protected override void DetachBridgeConnectionObservers()
        {
            // Removing a handler that was never added has no effect, so this is harmless before
            // any attach.
            LocalBridge.PropertyChanged -= LocalBridgeOnPropertyChanged;
        }

        public override void TearDownClients()
        {
            _shouldRegisterListeners = false;
            
            base.TearDownClients();
        }

        private void LocalBridgeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LocalBridge.Connected):
                    // Only a transition to disconnected matters; a change to connected is ignored.
                    if (LocalBridge.Connected) break;

                    Log.Debug("UI Bridge: init from disconnect listener");
                    InitializeDalvadexBridgeIfEnabledAsyncNoWait(LogoutToken);
                    break;
            }
        }
    }
}
