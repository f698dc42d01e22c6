/*
 * Manages the single pipe connection to the local Bridge and keeps the Bridge logged in as the
 * current user. A connection attempt opens the pipe, reads the Bridge's info, and if needed logs
 * out a different user, registers the Bridge with the cloud through DataBroker, and logs it in
 * with the result. Then it waits until the pipe reports the Bridge as connected. An async reset
 * event carries that connected state: the property-change handler or an already-live connection
 * sets it, and teardown or cancellation resets it. seqLock serializes connect, logout, reconnect
 * hint and crash requests. Any failure while connecting tears down the pipe, so the next attempt
 * starts fresh.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Talratix.Cloud;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using Nito.AsyncEx.Synchronous;
using Serilog;

namespace Talratix
{
    /// <summary>
    /// Local bridge controller.
    /// </summary>
    internal sealed class LocalBridge : BaseObservable
    {
        // Max wait when trying to connect to Bridge. This might include device unreasonable slowness
        // but shouldn't include "transient recovery" issues such as restarting Bridge or similar.
        // Live connection establishment should be <1s, except when provisioning everything first time.
        public const int InitTimeoutMilliSeconds = 15 * 1000;

        /// <summary>
        /// False whenever there is no pipe; PipeClientOnPropertyChanged raises a change for this
        /// property.
        /// </summary>
        public bool Connected => pipeClient != null && pipeClient.Connection.IsBridgeConnected;

        /// <summary>
        /// A non-null value means the pipe was already set up, so the next connect skips login and
        /// only waits for the connection. Only TearDown clears it.
        /// </summary>
        private SwitcherClient pipeClient;
        /// <summary>
        /// WaitForBridgeConnection awaits this event, and ConnectAndInitializeInternalAsync reads
        /// IsSet to decide the result.
        /// </summary>
        private AsyncManualResetEvent bridgeConnectedResetEvent = new AsyncManualResetEvent(false);
        /// <summary>
        /// Nito's AsyncLock cannot be entered twice by the same caller, so code that already holds
        /// it must call LogoutLockedAsync rather than LogoutAsync.
        /// </summary>
        private readonly AsyncLock seqLock = new AsyncLock();

        public LocalBridge()
        {
        }

        /// <summary>Connect to Bridge and trigger login or logout as appropriate.</summary>
        /// <remarks>
        /// Opening pipe to app running on a small device may take 15s. The time it takes to
        /// login/logout via an already open pipe should be short i.e. <1s.
        /// </remarks>
        public async Task<bool> ConnectAndInitializeAsync(CancellationToken ctoken)
        {
            using (await seqLock.LockAsync())
            {
                // Cleared first so that a Set left over from an earlier connection cannot count as
                // success for this attempt.
                bridgeConnectedResetEvent.Reset();

                // After cancellation the event stays unset, so the IsSet check after the wait
                // reports failure.
                ctoken.Register(() =>
                {
                    bridgeConnectedResetEvent.Reset();
                });

                return await ConnectAndInitializeInternalAsync(ctoken);
            }
        }

        private async Task<bool> ConnectAndInitializeInternalAsync(CancellationToken ctoken)
        {
            try
            {
                // Connecting and logging in only happen when there is no pipe yet.
                if (pipeClient == null)
                {
                    pipeClient = AppContext.AsyncClient;
                    // AppContext.AsyncClient returns a shared client object, so the same instance
                    // may come back on later attempts.
                    pipeClient.Connection.PropertyChanged -= PipeClientOnPropertyChanged; // avoid multiple events
                    pipeClient.Connection.PropertyChanged += PipeClientOnPropertyChanged;

                    if (!await pipeClient.ConnectBridgeAsync())
                    {
                        Log.Error("LocalBridge: Failed to connect to Dalvadex Bridge pipe");
                        TearDown();
                        return false;
                    }

                    // The error callback given to DataBroker logs each exception and returns true.
                    // A null result means reading the Bridge info, registering it or logging it in
                    // failed.
                    if (await InitializeAsync(
                        (DataErrorArgs errorArgs) =>
                        {
                            Util.LogEx(errorArgs.Ex);
                            return true;
                        }, ctoken) == null)
                    {
                        // On this failure path the pipe is torn down, like the connect and
                        // exception paths, so a retry runs login again.
                        TearDown();
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from connecting or initializing are handled the same way as a
                // reported failure.
                Util.LogEx(ex);
                TearDown();
                return false;
            }

            // Wait for bridge to reconnect after bind or login/out.
            try
            {
                // When the Bridge is already connected, no property change will arrive, so the
                // event is set directly.
                if (!Connected)
                {
                    // This wait does not throw on timeout or cancellation, so the outcome is read
                    // from IsSet afterwards.
                    await WaitForBridgeConnection(ctoken, InitTimeoutMilliSeconds);

                    if (!bridgeConnectedResetEvent.IsSet)
                    {
                        return false;
                    }
                }
                else
                {
                    bridgeConnectedResetEvent.Set();
                }
            }
            catch (TaskCanceledException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Whichever finishes first wins: the connected event or the delay. With
        /// InitTimeoutMilliSeconds this waits at most 15000 ms. A cancelled token ends the delay at
        /// once, and WhenAny returns the cancelled task without throwing. Task.Delay waits forever
        /// on -1 and throws for any other negative value.
        /// </summary>
        public async Task WaitForBridgeConnection(CancellationToken token, int millisecondsDelay)
        {
            var waitTask = bridgeConnectedResetEvent.WaitAsync();
            var delayTask = Task.Delay(millisecondsDelay, token);
            var completedTask = await Task.WhenAny(waitTask, delayTask);
            if (completedTask == delayTask)
            {
                Log.Error("LocalBridge: Waiting for bridge connection timed out or was cancelled");
            }
        }

        /// <summary>Disconnect from Bridge pipe.</summary>
        public void TearDown()
        {
            // Reset before dropping the pipe, so waiters that check afterwards see the Bridge as
            // not connected.
            bridgeConnectedResetEvent.Reset();
            var oldPipe = pipeClient;
            // Cleared before disconnecting, so Connected, GetPipeClient and the property handler
            // already see no pipe even if the disconnect throws. The handler itself calls TearDown
            // when the connection drops.
            pipeClient = null;
            if (oldPipe != null)
            {
                oldPipe.Connection.PropertyChanged -= PipeClientOnPropertyChanged;
                try
                {
                    // Disconnect errors are only logged, so TearDown does not throw from here.
                    oldPipe.DisconnectAndDisposeBridge();
                }
                catch (Exception ex)
                {
                    Util.LogEx(ex);
                }
            }
        }

        /// <summary>
        /// Asks the Bridge to shut down if there is a pipe, then always tears down and returns
        /// true. It does not take seqLock.
        /// </summary>
        public async Task<bool> ShutdownBridgeAsync()
        {
            if (pipeClient != null)
            {
                await pipeClient.ShutdownBridgeAsync(false);
            }
            TearDown();
            return true;
        }

        /// <summary>
        /// Same pattern as ShutdownBridgeAsync, but asks for a restart. The next
        /// ConnectAndInitializeAsync has to rebuild the pipe.
        /// </summary>
        public async Task<bool> RestartBridgeAsync()
        {
            if (pipeClient != null)
            {
                await pipeClient.RestartBridgeAsync();
            }
            TearDown();
            return true;
        }
        
        /// <summary>Logout from Bridge. Logout at cloud is handled elsewhere.</summary>
        public async Task LogoutAsync(CancellationToken ctoken)
        {
            using (await seqLock.LockAsync())
            {
                await LogoutLockedAsync(ctoken);
            }
        }

        /// <summary>
        /// Assumes the caller already holds seqLock. InitializeAsync calls it while running under
        /// ConnectAndInitializeAsync. When not connected it only logs and returns.
        /// </summary>
        public async Task LogoutLockedAsync(CancellationToken ctoken)
        {
            if (pipeClient != null && pipeClient.Connection.IsBridgeConnected)
            {
                await pipeClient.LogoutAsync(ctoken);
            }
            else
            {
                Log.Debug("LocalBridge: Cannot logout bridge, not connected...");
            }
        }

        /// <summary>Tell Bridge to reconnect cloud push connection.</summary>
        public async Task HintBridgeToReconnectAsync(CancellationToken ctoken)
        {
            using (await seqLock.LockAsync())
            {
                if (pipeClient != null && pipeClient.Connection.IsBridgeConnected)
                {
                    await pipeClient.HintReconnectEdgeAsync(ctoken);
                }
                else
                {
                    Log.Debug("LocalBridge: Cannot send reconnection hint to bridge, not connected...");
                }
            }
        }

        /// <summary>Returns a client interface for interacting with the Bridge if it is connected.</summary>
        /// <returns>The Bridge's client interface or null if the bridge is not connected.</returns>
        public SwitcherClient GetPipeClient()
        {
            if (pipeClient != null && pipeClient.Connection.IsBridgeConnected)
            {
                return pipeClient;
            }
            else
            {
                Log.Debug("LocalBridge: Cannot send message to bridge, not connected...");
                return null;
            }
        }

        public async Task CrashOnDemandAsync()
        {
            using (await seqLock.LockAsync())
            {
                if (pipeClient != null && pipeClient.Connection.IsBridgeConnected)
                {
                    // Uses the same shutdown call as ShutdownBridgeAsync with true instead of
                    // false, and does no TearDown here. The pipe is torn down by the property
                    // handler when the connection drops.
                    await pipeClient.ShutdownBridgeAsync(true);
                }
                else
                {
                    Log.Debug("LocalBridge: Cannot send crash request to bridge, not connected...");
                }
            }
        }
        
        /// <summary>
        /// Reads the Bridge's info. A null result or an exception gives null. If the Bridge is
        /// logged in as the current username, its info is returned unchanged. If it is logged in as
        /// anyone else, it is logged out and then registered as new. If it is not logged in, it
        /// goes straight to registration.
        /// </summary>
        private async Task<LanriLioInfo> InitializeAsync(DataBroker.OnErrorHandler onError, CancellationToken ctoken)
        {
            var dataBroker = new Talratix.Cloud.DataBroker();

            LanriLioInfo edgeInfo;
            try
            {
                edgeInfo = await pipeClient.GetLanriLioInfoAsync(ctoken);
                if (edgeInfo == null)
                {
                    Log.Error($"LocalBridge: Got null BridgeInfo");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"LocalBridge: GetBridgeInfoAsync failed. Ex: {ex}");
                return null;
            }

            if (edgeInfo.LoggedIn)
            {
                // CurrentUserUsername is null when there is no session, so in that case any
                // logged-in Bridge whose username is not null gets logged out.
                if (edgeInfo.Username != AppContext.CurrentUserUsername)
                {
                    await LogoutLockedAsync(ctoken);
                }
                else
                {
                    // Bridge is already logged and ok.
                    return edgeInfo;
                }
            }

            try
            {
                edgeInfo = await EnableNewBridgeAsync(edgeInfo.HwId, edgeInfo.Platform, dataBroker, onError, ctoken);
            }
            catch (Exception ex)
            {
                Log.Error($"LocalBridge: EnableNewBridgeAsync failed. hwId: {edgeInfo.HwId}, ex: {ex}");
                return null;
            }

            return edgeInfo;
        }

        /// <summary>
        /// Registers the Bridge with the cloud and, on success, hands the returned data to the
        /// Bridge's login. It then reads the info again so the caller gets the logged-in state. A
        /// cancelled or failed registration gives null.
        /// </summary>
        private async Task<LanriLioInfo> EnableNewBridgeAsync(JObject hwId, string platform, DataBroker dataBroker, DataBroker.OnErrorHandler onError, CancellationToken ctoken)
        {
            Log.Debug("LocalBridge: New bridge detected. Creating bridge.");
            
            var result = await CreateSoftBridgeAsync(hwId, platform, dataBroker, onError, ctoken);
            if (result.Success)
            {
                await pipeClient.LoginAsync(result.Data, ctoken);
                return await pipeClient.GetLanriLioInfoAsync(ctoken);
            }

            return null;
        }

        /// <summary>
        /// Sends hwId and platform as a JSON object and maps the broker's result: success carries
        /// the data, cancellation and any other outcome carry null. Exceptions are logged and
        /// turned into an error result, not rethrown.
        /// </summary>
        private async Task<AsyncResult<JObject>> CreateSoftBridgeAsync(JObject hwId, string platform, DataBroker dataBroker, DataBroker.OnErrorHandler onError, CancellationToken ctoken)
        {
            try
            {
                var result = await dataBroker.AddBridgeAsync(new JObject
                {
                    ["hwId"] = hwId,
                    ["platform"] = platform
                }, onError, ctoken);

                if (result.Succeeded)
                {
                    return new AsyncResult<JObject>(result.Data, AsyncResult.Status.Success);
                }
                if (result.Cancelled)
                {
                    return new AsyncResult<JObject>(null, AsyncResult.Status.Cancel);
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }
            return new AsyncResult<JObject>(null, AsyncResult.Status.Error);
        }
        
        /// <summary>
        /// Reacts only to IsBridgeConnected changes while a pipe exists. A connection sets the
        /// event, which releases waiters. A disconnection tears down the pipe, so the next connect
        /// rebuilds it and runs login again.
        /// </summary>
        private void PipeClientOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(UISwitcher.IsBridgeConnected) && pipeClient != null)
            {
                var connected = pipeClient.Connection.IsBridgeConnected;
                OnPropertyChanged(nameof(Connected));
                Log.Debug($"LocalBridge: Local connection status changed, connected={connected}!");
                if (connected)
                {
                    bridgeConnectedResetEvent.Set();
                }
                else
                {
                    TearDown();
                }
            }
        }
        
    }
}
