/*
 * Runs a service in the separate ":bridgeService" process that hosts a ServiceHost and connects it
 * to bound client apps and to Firebase. OnCreate installs global exception handlers, starts
 * Firebase, builds a handler thread with a Messenger, and posts MSG_INITIALIZE to that handler.
 * Initialize creates the host, subscribes to its halt and heartbeat events, attaches the UI
 * transport, sends tokens and broadcasts ACTION_LANRILIO_INITIALIZED. Bound clients are tracked in
 * Clients; adding the first client or removing the last pushes a tunnel status message into the UI
 * transport. OnDestroy removes clients, stops the handler thread, then terminates the host under
 * _initLock.
 */
#define TALRATIX_LOG_VERBOSE

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;

using LanriLio.UiConnection;
using LanriLio.Util;

using Newtonsoft.Json.Linq;

namespace LanriLio.Droid
{

    [Service(Process = ":bridgeService")]
    public class LanriLioService : Service
    {

        private static readonly Logger _log = Logger.GetInstance("LanriLioService", "Android");

        /// <summary>
        /// Sent by AnnounceAppInitialized, which limits delivery to this app's own package.
        /// </summary>
        public const string ACTION_LANRILIO_INITIALIZED = "Talratix.LanriLio.LANRILIO_INITIALIZED";

        public UiTransportAndroidService UiTransportAndroidService { get; set; }
        /// <summary>
        /// Keys are matched with ClientComparer; each value is the death recipient linked to that
        /// client's binder, kept so RemoveClient can unlink it. Guarded by _clientTokenAccessLock.
        /// </summary>
        public Dictionary<Messenger, LanriLioServiceDeathRecipient> Clients { get; set; }

        private Messenger _messenger;


        private readonly object _clientTokenAccessLock = new object();
        /// <summary>
        /// Shared by Initialize and the shutdown step in OnDestroy, so the host is never terminated
        /// while it is being created.
        /// </summary>
        private readonly object _initLock = new object();

        // intent IDs used in onStartCommand. If none is passed, -1 is used.
        public const int INTENT_FIREBASE_TOKEN_UPDATE = 0;
        public const int INTENT_FIREBASE_DATA = 1;
        /// <summary>
        /// Sent by LanriLioServiceBroadcastReceiver when the device shuts down.
        /// </summary>
        public const int INTENT_HALT_BRIDGE = 2;

        #region Service lifecycle

        #region lifecycle methods (most public)

        public override void OnCreate()
        {
            // Removing before adding keeps at most one subscription of this instance's handler if
            // OnCreate runs again.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;

            TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            AppHost.RunningService = this;

            _log.Info("OnCreate()");

            base.OnCreate();

            Firebase.FirebaseApp.InitializeApp(this);

            // With an existing messenger, the handler thread and client map are kept and
            // initialization is not queued a second time.
            if (_messenger != null)
            {
                return;
            }

            _handlerThread = new HandlerThread("LanriLioServiceHandler");
            _handlerThread.Start();
            _messageHandler = new MessageHandler(this, _handlerThread.Looper);

            _messenger = new Messenger(_messageHandler);

            Clients = new Dictionary<Messenger, LanriLioServiceDeathRecipient>(new ClientComparer());

            // Initialization is queued on the handler thread rather than run inside OnCreate.
            _messenger.Send(global::Android.OS.Message.Obtain(null, MessageHandler.MSG_INITIALIZE));
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _log.Fatal($"Unhandled exception! {(Exception) e.ExceptionObject}");
            // Flushing lets the fatal entry reach the log before the process ends.
            Logger.CloseAndFlush();
        }

        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Only task failures wrapping a WebException are marked observed; all others stay
            // unobserved.
            if (e.Exception.InnerException is System.Net.WebException)
            {
                e.SetObserved();
            }
        }

        private void HandleHaltRequest(object sender, EventArgs args)
        {
            StopSelf();
        }

        private void OnUiHeartbeatMissed(object sender, EventArgs e)
        {
            // Kills the whole ":bridgeService" process, not only this service.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        public void Initialize()
        {
            lock (_initLock)
            {
                // Once OnDestroy has set _isDestroyed, no host is created.
                if (_isDestroyed)
                {
                    _log.Info("Already initialized, returning.");
                    return;
                }

                _log.Info("Initializing...");

                var appVersion = AppVersionHelper.GetVersionName(this);
                // Blocks on .Result until the host exists; a failure in Instantiate surfaces here
                // wrapped in an AggregateException.
                _lanriLio = Task.Run(async () =>
                {
                    return await ServiceHost.Instantiate(appVersion);
                }).Result;

                _lanriLio.HaltRequest += HandleHaltRequest;
                _lanriLio.UiHeartbeatMissed += OnUiHeartbeatMissed;

                UiTransportAndroidService = new UiTransportAndroidService(this);
                _lanriLio.SetUiTransport(UiTransportAndroidService);

                // Set before the tokens are sent; OnStartCommand dispatches intent IDs only while
                // this is true.
                _isInitialized = true;

                SendFirebaseToken();

                // SendBridgeTokenToFirebase swallows its exceptions, so this Wait does not throw
                // because of them.
                Task.Run(SendBridgeTokenToFirebase).Wait();

                _log.Info("Initialized");

                AnnounceAppInitialized();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            _log.Info("Service destroyed");

            // Makes any later Initialize return without creating a host.
            _isDestroyed = true;

            lock (_clientTokenAccessLock)
            {
                foreach (var client in from client in Clients.Keys.ToArray()
                                       select client) // ToArray so that RemoveClient can modify Clients while iterating.
                {
                    RemoveClient(client);
                }
            }
            // A null token clears every pending callback and message, so nothing queued runs
            // during shutdown.
            _messageHandler.RemoveCallbacksAndMessages(null);
            _handlerThread.Quit();

            // Wait for the handler thread to terminate.
            _handlerThread.Join();

            lock (_initLock)
            {
                // Taking _initLock makes shutdown wait for an Initialize already in progress; if
                // no host was created, ShutdownAsync does nothing.
                Task.Run(ShutdownAsync).Wait();
            }

            ForegroundServiceManager.StopAll();
            _messenger = null;

            _log.Info("OnDestroy() finished");
        }

        private async Task ShutdownAsync()
        {
            if (_lanriLio != null)
            {
                await _lanriLio.Terminate(ShutdownType.Halt);
            }
        }

        #endregion

        #region Service.lifecycle-related methods (mostly public)

        public override global::Android.OS.IBinder OnBind(Intent intent)
        {
            // Every binding client gets the same binder, so all their messages are handled on the
            // single handler thread.
            return _messenger.Binder;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            _log.Info("Service received a start request");

            var crashReporterAppId = "HOCKEYAPP_APP_ID_PLACEHOLDER";
            // Crash reporter registration runs on each start request when the ID is non-empty,
            // after the cache folder is created.
            if (!string.IsNullOrEmpty(crashReporterAppId))
            {
                var crashFolder = StoragePaths.CacheRoot;

                Directory.CreateDirectory(crashFolder);

                CrashReporter.RegisterCrashManager(this, crashReporterAppId, crashFolder);
            }

            // On API 26 and later the bridge channel is acquired and immediately released through
            // ForegroundServiceManager; the broadcast receiver starts this service with
            // StartForegroundService.
            if ((int) Build.VERSION.SdkInt >= 26)
            {
                ForegroundServiceManager.Acquire(Constants.Android.BRIDGE_SERVICE_CHANNEL_ID);
                ForegroundServiceManager.Release(Constants.Android.BRIDGE_SERVICE_CHANNEL_ID);
            }

            // Start requests that arrive before initialization are dropped, not queued, and
            // trigger no broadcast.
            if (_isInitialized)
            {
                // A null intent, as delivered on a sticky restart, or a missing extra yields -1,
                // which matches no case.
                switch (intent?.GetIntExtra(Constants.Android.BUNDLE_INTENT_ID, -1) ?? -1)
                {
                    case INTENT_FIREBASE_TOKEN_UPDATE:
                        SendFirebaseToken();
                        break;
                    case INTENT_FIREBASE_DATA:
                        var rawPayload = intent.GetStringExtra("message");
                        // Runs without awaiting; a parse or update failure stays inside the
                        // discarded task.
                        Task.Run(() => _lanriLio.UpdateFirebaseData(JObject.Parse(rawPayload)));
                        break;
                    case INTENT_HALT_BRIDGE:
                        _log.Info("Received a self-destruct command");
                        var selfDestructTask = Task.Run(SelfDestruct);
                        break;
                }

                // The broadcast is repeated on each start request after initialization.
                AnnounceAppInitialized();
            }

            // Sticky asks Android to recreate the service after its process is killed.
            return StartCommandResult.Sticky;
        }

        #endregion
        #endregion
        #region Binder handling

        public void AddClient(Messenger m)
        {
            if (m == null)
            {
                _log.Error("Passed Messenger is null");
                return;
            }

            lock (_clientTokenAccessLock)
            {
                // Adding the same client twice reuses its entry, so its binder is linked only
                // once.
                if (!Clients.TryGetValue(m, out var client))
                {
                    client = new LanriLioServiceDeathRecipient(this, m);

                    Clients[m] = client;
                    // If the client process dies, BinderDied removes it through RemoveClient.
                    m.Binder.LinkToDeath(client, 0);
                }

                // Also true when the only client is added again, so the active status is re-sent.
                if (Clients.Count == 1)
                {
                    var messageData = new JObject();
                    messageData["tunnel_active"] = new JValue(true);

                    UiTransportAndroidService.Receive(new Message(1, "A_TUNNEL_STATUS_NOTIFICATION", "second", "firstclass", messageData, null));
                }
            }
        }

        public void RemoveClient(Messenger m)
        {
            if (m == null)
            {
                _log.Error("Passed Messenger is null");
                return;
            }

            lock (_clientTokenAccessLock)
            {
                // Unlinks only when an entry was removed; the count check below still runs, so
                // removing an unknown client from an empty map re-sends the inactive status.
                if (Clients.Remove(m, out var deathRecipient))
                {
                    m.Binder.UnlinkToDeath(deathRecipient, 0);
                }

                if (Clients.Count == 0)
                {
                    var messageData = new JObject();
                    messageData["tunnel_active"] = new JValue(false);
                    UiTransportAndroidService.Receive(new Message(1, "A_TUNNEL_STATUS_NOTIFICATION", "second", "firstclass", messageData, null));
                }
            }
        }

        public class LanriLioServiceDeathRecipient : Java.Lang.Object, IBinderDeathRecipient
        {
            private LanriLioService _service;
            private Messenger _client;

            public LanriLioServiceDeathRecipient(LanriLioService service, Messenger client)
            {
                _service = service;
                _client = client;
            }

            public void BinderDied()
            {
                // RemoveClient takes _clientTokenAccessLock itself, so this call needs no locking.
                _service.RemoveClient(_client);
            }
        }

        /// <summary>
        /// Compares Messengers for use as dictionary keys, using their Java equality.
        /// Two null Messengers are equal; a null Messenger is unequal to a non-null one.
        /// </summary>
        private class ClientComparer : IEqualityComparer<Messenger>
        {
            public bool Equals(Messenger x, Messenger y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                if (x == null && y != null || x != null && y == null)
                {
                    return false;
                }
                return x.Equals(y);
            }

            public int GetHashCode(Messenger obj)
            {
                return obj?.GetHashCode() ?? 0;
            }
        }

        #endregion

        private HandlerThread _handlerThread;
        private MessageHandler _messageHandler;
        private bool _isInitialized;

        private bool _isDestroyed;
        private ServiceHost _lanriLio;

        private void SendFirebaseToken()
        {
            var firebaseToken = Firebase.Iid.FirebaseInstanceId.Instance.Token;

            // A null token sends nothing; a later start request with INTENT_FIREBASE_TOKEN_UPDATE
            // tries again.
            if (firebaseToken == null)
            {
                return;
            }

            var tokenData = new JObject();
            tokenData["firebase_token"] = new JValue(firebaseToken);
            // Runs without awaiting, so failures are not seen by the caller.
            Task.Run(() => _lanriLio.SendFirebaseToken(tokenData));
        }

        private async Task SendBridgeTokenToFirebase()
        {
            try
            {
                await _lanriLio.InitUiConnection();
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        private Task SelfDestruct()
        {
            // The returned task is discarded by OnStartCommand.
            return _lanriLio.Terminate(ShutdownType.Halt);
        }

        private void AnnounceAppInitialized()
        {
            _log.Info("Announcing broadcast");

            var intent = new Intent();
            intent.SetAction(ACTION_LANRILIO_INITIALIZED);
            intent.SetPackage(ApplicationContext.PackageName);
            SendBroadcast(intent);
        }
    }
}
