/*
 * Connects the UI side of the app to LanriLioService through a pair of Android Messengers.
 * ConnectAsync creates the Client messenger and binds. OnServiceConnected wraps the binder as
 * Service, registers Client and completes the connect task. SendAsync packs a request into a
 * Bundle for Service, and BridgeMessageHandler passes incoming requests to FireEvent on the app
 * dispatcher. DisconnectLocked is the single teardown path, used by a manual Disconnect and when
 * the service connection drops. Client, Service, ServiceConnection, IsBound and the completion
 * source are read and changed only while _semaphor is held.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Talratix.Droid.Common.Logging;
using LanriLio.Droid;
using Serilog;

namespace Talratix.Droid
{
    /// <summary>
    /// Binds to the local LanriLioService through Android Messengers. One semaphore serialises
    /// connect callbacks, disconnects and sends, so no send goes out while Service is being torn
    /// down.
    /// </summary>
    class BridgeServiceConnection : BridgeAsyncConnection
    {
        private readonly SemaphoreSlim _semaphor = new SemaphoreSlim(1);
        /// <summary>
        /// Becomes true only after the registration message has been sent without error; IsBound
        /// can already be true before that.
        /// </summary>
        private bool _isConnected = false;
        public override bool IsBridgeConnected => _isConnected;

        private ManualResetEvent autoReconnect = new ManualResetEvent(false);
        private AndroidServiceConnection ServiceConnection { get; set; }
        private Context Context { get; }
        private bool IsBound { get; set; }
        private TaskCompletionSource<AsyncConnectionStatusArgs> ConnectionCompletionSource { get; set; }
        private Messenger Service { get; set; }
        private Messenger Client { get; set; }

        public BridgeServiceConnection(Context context)
        {
            Context = context;
        }

        /// <summary>
        /// Resolves only after OnServiceConnected registers this client, or fails when
        /// a disconnect comes first. Flag 0 means the service is not auto-created, so the task
        /// can stay pending while no service is running.
        /// </summary>
        internal override Task<AsyncConnectionStatusArgs> ConnectAsync()
        {
            // Client must exist before binding, because OnServiceConnected treats a null Client as
            // a connection that was already dropped.
            Client = new Messenger(new BridgeMessageHandler(this));
            // Set under _semaphor on the main thread: the waiting code continues once the callback has
            // released it, not inline (where a failed connect's Disconnect would wait on it for good).
            ConnectionCompletionSource = new TaskCompletionSource<AsyncConnectionStatusArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            ServiceConnection = new AndroidServiceConnection(this);
            var bound = Context.BindService(new Intent(Context, typeof(LanriLioService)),
                ServiceConnection,
                0);
            if (!bound)
                return Task.FromResult(new AsyncConnectionStatusArgs { success = false });

            return ConnectionCompletionSource.Task;
        }

        private void SetBridgeConnected(bool connected)
        {
            _isConnected = connected;
        }

        /// <summary>
        /// Caller must hold _semaphor. Fails any pending connect, sends message 2 with Client as
        /// ReplyTo when the service is still alive, unbinds, raises the close event on the
        /// dispatcher, and clears every field so the next ConnectAsync starts from scratch.
        /// </summary>
        private void DisconnectLocked(bool dead)
        {
            ConnectionCompletionSource?.TrySetResult(new AsyncConnectionStatusArgs { success = false});
            _isConnected = false;

            // When dead is true the service connection is gone, so no unregistration message is
            // sent through Service.
            if (!dead)
            {
                var msg = Android.OS.Message.Obtain(null, 2);
                msg.ReplyTo = Client;

                try
                {
                    Service.Send(msg);
                }
                catch (RemoteException e)
                {
                    Log.Debug($"Failed to unregister client: {e}");
                }
            }

            if (ServiceConnection != null)
            {
                Context.UnbindService(ServiceConnection);
            }
            else
            {
                Log.Error("['Impossible' state] AndroidServiceConnection was null unexpectedly");
            }

            // The close event goes through the dispatcher, so listeners run later on the main
            // looper, after this method has cleared the fields. Both cases use code 1005; only the
            // reason text differs.
            AppContext.Dispatch(() =>
            {
                if (dead)
                {
                    FireConnectionClosed(1005, "Connection lost");
                }
                else
                {
                    FireConnectionClosed(1005, "Connection closed manually");
                }
            });
            ServiceConnection = null;
            Service = null;
            Client = null;
            IsBound = false;
        }

        /// <summary>
        /// Does nothing when neither bound nor binding, so a second call (for example through
        /// Dispose) returns without action.
        /// </summary>
        public override void Disconnect()
        {
            _semaphor.Wait();
            try
            {
                if (IsBound)
                {
                    DisconnectLocked(false);
                }
                else if (ServiceConnection != null)
                {
                    // A bind is still pending: fail the waiting ConnectAsync caller and drop the bind.
                    ConnectionCompletionSource?.TrySetResult(new AsyncConnectionStatusArgs { success = false });
                    Context.UnbindService(ServiceConnection);
                    ServiceConnection = null;
                    Client = null;
                }
            }
            finally
            {
                _semaphor.Release();
            }
        }

        public override void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// When not bound the message is logged and dropped, and the returned task still completes
        /// normally. Each request is sent as message 3 with "src" set to "UI" and the given dst and
        /// text.
        /// </summary>
        public async override Task SendAsync(string msg, string dst)
        {
            await _semaphor.WaitAsync();
            try
            {
                if (!IsBound)
                {
                    Log.Error("Failed to send message: Bridge is not bound to the app");
                    return;
                }

                var b = new Bundle();
                b.PutString("src", "UI");
                b.PutString("dst", dst);
                b.PutString("request", msg);

                var m = Android.OS.Message.Obtain(null, 3);
                m.Data = b;

                try
                {
                    Service.Send(m);
                }
                catch (RemoteException e)
                {
                    Log.Error($"Failed to send message: {e}");
                }
            }
            finally
            {
                _semaphor.Release();
            }
        }

        private class BridgeMessageHandler : Handler
        {
            private BridgeServiceConnection Connection { get; }

            public BridgeMessageHandler(BridgeServiceConnection connection)
            {
                Connection = connection;
            }

            /// <summary>
            /// Only message 3 is handled here: its "request" text is raised as a "bridge" event on
            /// the dispatcher. Any other code goes to the base Handler.
            /// </summary>
            public override void HandleMessage(Android.OS.Message message)
            {
                if (message.What == 3)
                {
                    var request = message.Data.GetString("request");

                    AppContext.Dispatch(() =>
                    {
                        Connection.FireEvent("bridge", request);
                    });
                    return;
                }

                base.HandleMessage(message);
            }
        }

        private class AndroidServiceConnection : Java.Lang.Object, IServiceConnection
        {
            private BridgeServiceConnection Connection { get; }

            public AndroidServiceConnection(BridgeServiceConnection connection)
            {
                Connection = connection;
            }

            /// <summary>
            /// Blocks on _semaphor, so it waits for any send or disconnect in progress. A
            /// RemoteException during registration is only logged, which leaves the connect task
            /// pending.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                Connection._semaphor.Wait();
                try
                {
                    if (Connection.Client != null)
                    {
                        Connection.IsBound = true;
                        Connection.Service = new Messenger(service);
                        var msg1 = Android.OS.Message.Obtain(null, 1);
                        msg1.ReplyTo = Connection.Client;

                        try
                        {
                            Connection.Service.Send(msg1);
                            Connection.SetBridgeConnected(true);
                            Connection.ConnectionCompletionSource?.TrySetResult(new AsyncConnectionStatusArgs { success = true });
                        }
                        catch (RemoteException e)
                        {
                            Log.Debug($"Failed to register client: {e}");
                        }
                    }
                    else
                    {
                        Log.Error("Expected a non-null client in Android BridgeServiceConnection.");
                        if (Connection.IsBound)
                        {
                            Connection.DisconnectLocked(true);
                        }
                    }
                }
                finally
                {
                    Connection._semaphor.Release();
                }
            }

            /// <summary>
            /// Raised when the bound service goes away without Disconnect being called; teardown
            /// runs as dead, so no message is sent to the service.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                Connection._semaphor.Wait();
                try
                {
                    if (Connection.IsBound)
                    {
                        Connection.DisconnectLocked(true);
                    }
                }
                finally
                {
                    Connection._semaphor.Release();
                }
            }
        }
    }
}
