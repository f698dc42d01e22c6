/*
 * Runs a device discovery session against the bridge client and keeps its results as observable
 * state for the UI. StartDiscoveryAsync and StopDiscoveryAsync take the same async lock, so a
 * start and a stop never overlap. Start wipes all state left from the previous scan, registers
 * this object as a discovery receiver and then asks the client to begin. While it is registered,
 * the client's callbacks add, update or remove devices, collect debug events and append error
 * text. Stop unregisters the receiver before telling the client to stop, then reports whether that
 * call succeeded.
 */
using Android.Widget;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix
{
    internal abstract class DdiBaseScanViewModel : ConnectedViewModel, IDiscoveryReceiver
    {
        private bool showDiscoveryError;
        private string discoveryError;

        public ObservableCollection<DdiDevice> AllDiscoveredDevices
        {
            get => allDiscoveredDevices;
            private set
            {
                allDiscoveredDevices = value;
                OnPropertyChanged("AllDiscoveredDevices");
            }
        }

        public bool ShowDiscoveryError
        {
            get => showDiscoveryError;
            private set
            {
                showDiscoveryError = value;
                OnPropertyChanged("ShowDiscoveryError");
            }
        }

        public string DiscoveryError
        {
            get => discoveryError;
            private set
            {
                discoveryError = value;
                OnPropertyChanged("DiscoveryError");
            }
        }

        private ObservableCollection<DdiDevice> allDiscoveredDevices = new ObservableCollection<DdiDevice>();

        // The ids of all discovered devices, regardless of visibility.
        // Used to maintain state during discovery.
        private HashSet<string> knownDiscoveryIds = new HashSet<string>();

        /// <summary>
        /// Starts as a no-op delegate, so the interruption handler can be invoked before any
        /// subscriber assigns one.
        /// </summary>
        public Action<ScanInterruptedReason> ScanInterrupted = (x) => { };

        public ObservableCollection<LogEventHolder> DebugEventList { get; private set; }
            = new ObservableCollection<LogEventHolder>();

        public ErrorContext Error { get; private set; } = new ErrorContext();

        /// <summary>
        /// Held for the whole of each start and stop, including the awaited bridge call, so a
        /// second call waits until the first one finishes.
        /// </summary>
        private AsyncLock seqLock = new AsyncLock();
        
        public DdiBaseScanViewModel()
        {
        }

        // Back-to-back discovery operations are serialized.
        public async Task<bool> StartDiscoveryAsync(
            string bridgeName, 
            string protocolId, 
            string softDevice, 
            string softDeviceVer, 
            bool withDebugEvents, 
            JObject discoveryConfig, 
            Action startCallback, 
            CancellationToken ctoken)
        {
            bool success = false;
            using (await seqLock.LockAsync())
            {
                startCallback?.Invoke();

                // Runs inside the lock and before the receiver is added, so devices, debug events
                // and errors from an earlier scan are gone before new events arrive.
                ClearState();

                var client = AppContext.AsyncClient;

                // Registered before the start request, so events sent while the request is still
                // pending are already received.
                client.AddReceiver(this);

                try
                {
                    BridgeResult<JObject> result;
                    var protoIds = protocolId != null ? new string[] { protocolId } : null;
                    // Exceptions from the client, including cancellation, are wrapped in a
                    // BridgeResult, so every outcome goes through the checks below.
                    try
                    {
                        result = new BridgeResult<JObject>(
                            await client.StartDiscoveryAsync(
                                protoIds, 
                                softDevice, 
                                softDeviceVer, 
                                withDebugEvents,
                                discoveryConfig,
                                bridgeName, 
                                ctoken));
                    }
                    catch (Exception e)
                    {
                        result = new BridgeResult<JObject>(e);
                    }
                        
                    // Only a successful result returns true. A cancelled start returns false
                    // without setting error text, and any other failure fills Error with the
                    // result's summary and details.
                    if (result.Succeeded)
                        success = true;
                    else if (result.Failed && !result.WasCancelled)
                        Error.Set(result.ErrorSummary, result.ErrorDetails);
                }
                catch (Exception e)
                {
                    // Reached only if building or inspecting the result throws; the generic
                    // start-failure message is shown together with the exception.
                    Error.Set(I18N.String(I18N.BridgeFailedToStartObserving), e);
                }
            }

            return success;
        }

        public async Task<bool> StopDiscoveryAsync(Action stopCallback, CancellationToken ctoken)
        {
            using (await seqLock.LockAsync())
            {
                int nfailed = 0;
                var client = AppContext.AsyncClient;

                // Removed first, so device and error callbacks stop updating this view model even
                // if the stop request then fails.
                client.RemoveReceiver(this);

                try
                {
                    BridgeResult<JObject> result;
                    try
                    {
                        result = new BridgeResult<JObject>(await client.StopDiscoveryAsync(ctoken));
                    }
                    catch (Exception e)
                    {
                        result = new BridgeResult<JObject>(e);
                    }

                    // A failed result and an exception thrown outside the wrapper each count as
                    // one failure.
                    if (result.Failed)
                    {
                        ++nfailed;
                        Log.Error("Failed to disable device discovery");
                    }
                }
                catch (Exception e)
                {
                    Util.LogEx(e);
                    ++nfailed;
                }

                // Invoked whether or not stopping succeeded, and still inside the lock.
                stopCallback?.Invoke();

                return nfailed == 0;
            }
        }

        // Clear all error displays.
        private void ClearAllErrors()
        {
            Error.Clear();
            DiscoveryError = null;
        }

        // IDiscoveryReceiver
        public void BridgeDiscoveryError(EventMessage msg)
        {
            var source = msg.src;
            // Prefixes the message with its source, so source "b1" and message "timeout" give
            // "[b1]: timeout".
            var error = "[" + source + "]: " + (string)msg.data["message"];

            Log.Error("UI Bridge: Discovery error: " + error);
            // Errors pile up one per line until ClearState resets them, so two errors show as two
            // separate lines.
            DiscoveryError = (DiscoveryError == null) ? error : DiscoveryError + "\n" + error;
            ShowDiscoveryError = true;
        }

        public void BridgeDiscoveryEnded()
        {
            // When no session is observing, the end event is only logged and no interruption is
            // raised.
            if (isObserving)
            {
                // Another discovery session has started.
                ScanInterrupted?.Invoke(ScanInterruptedReason.AnotherScan);
            }
            else
            {
                Log.Debug("Superfluous BridgeDiscoveryEnded");
            }
        }

        public void AddDebugMessage(EventMessage msg)
        {
            var holder = DeviceDetailUtil.FromPvarsUpdateEvent(msg, true);

            if (holder != null)
                DebugEventList.Add(holder);

            // At most one entry is removed per call, the oldest at index 0; since each call adds
            // at most one, the list stays at the scrollback limit once it reaches it.
            if (DebugEventList.Count > Talratix.DataModel.EVENT_SCROLLBACK_LIMIT)
                DebugEventList.RemoveAt(0);
        }

        // Used to begin a new scan.
        private void ClearState()
        {
            ShowDiscoveryError = false;
            knownDiscoveryIds.Clear();
            DebugEventList.Clear();
            AllDiscoveredDevices.Clear();
            ClearAllErrors();
        }

        public void BridgeDeviceDiscovered(BridgeDiscoveredDevice device)
        { 
            AddBridgeDiscoveredDevice(device);
        }

        public void BridgeDeviceUndiscovered(string discoveryId)
        {
            RemoveBridgeDiscoveredDevice(discoveryId);
        }

        private void AddBridgeDiscoveredDevice(BridgeDiscoveredDevice device)
        {
            // A repeated discovery id updates the existing DdiDevice in place instead of adding a
            // second entry. If the id is known but no matching device is listed, nothing changes.
            if (knownDiscoveryIds.Contains(device.DiscoveryId))
            {
                // Updated.
                var olddev = AllDiscoveredDevices.FirstOrDefault(x => x.DiscoveryId == device.DiscoveryId);
                olddev?.Update(device);
                return;
            }

            knownDiscoveryIds.Add(device.DiscoveryId);

            var dev = new DdiDevice(device);
            AllDiscoveredDevices.Add(dev);
        }

        private void RemoveBridgeDiscoveredDevice(string discoveryId)
        {
            // The id is forgotten even when no device with it is listed, so a later report for
            // that id is added again as new.
            knownDiscoveryIds.Remove(discoveryId);

            // Returns right after the first match, so the collection is never enumerated again
            // after it changes.
            foreach (var d in AllDiscoveredDevices)
            {
                if (d.DiscoveryId == discoveryId)
                {
                    AllDiscoveredDevices.Remove(d);
                    return;
                }
            }
        }

        public string GetLogs()
        {
            var sb = new System.Text.StringBuilder();

            foreach (var msg in DebugEventList)
            {
                // Writes one line per event as "[timestamp] tag text", oldest first.
                sb.Append("[" + msg.Timestamp + "] " + msg.Tag + " " + msg.Text + "\n");
            }

            return sb.ToString();
        }

        public void ClearLogs()
        {
            DebugEventList.Clear();
        }
    }
}
