/*
 * Backs the screen that manages the devices attached to a bridge protocol's current controller:
 * controller name and status, the list of managed devices, and toggles for pairing and unpairing
 * mode. The constructor checks that the protocol's config has controllers, that the bridge exists
 * and that the protocol has a current controller, then keeps the identifiers. Observing registers
 * for HomeBridge list changes, each of which runs Update to re-read bridge and protocol state,
 * subscribes to device added and removed messages, and asks DataBroker to report controller
 * devices. Stopping undoes these registrations and turns off any active pairing or unpairing mode.
 * Device messages are serialized by an AsyncLock and merged into a dictionary keyed by discovery
 * id and into the observable Devices list, and pairing and unpairing refuse or do nothing while
 * the other mode is on.
 */
using static Talratix.DataModel;
using Talratix;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// ViewModel that handles device management
    /// </summary>
    class ManageControllerDevicesViewModel : ConnectedViewModel,
                                             IDataCollectionChangedHandler<HomeBridge>
    {
        /// <summary>
        /// Set from protocol state in Update and by the pairing methods. The setter raises only its
        /// own notification, so the dependent toggle and spinner notifications are raised by Update
        /// and TogglePairingAsync.
        /// </summary>
        public bool IsPairing
        {
            get
            {
                return isPairing;
            }

            private set
            {
                isPairing = value;
                OnPropertyChanged(nameof(IsPairing));
            }
        }
        private bool isPairing;

        public bool IsUnpairing
        {
            get
            {
                return isUnpairing;
            }

            private set
            {
                isUnpairing = value;
                OnPropertyChanged(nameof(IsUnpairing));
            }
        }
        private bool isUnpairing;

        /// <summary>
        /// Pairing can be toggled only while unpairing is off, and IsUnpairingToggleEnabled mirrors
        /// this rule, so the view can start only the mode the other one is not blocking.
        /// </summary>
        public bool IsPairingToggleEnabled
        {
            get
            {
                return !IsUnpairing;
            }
        }


        public bool IsUnpairingToggleEnabled
        {
            get
            {
                return !IsPairing;
            }
        }

        /// <summary>
        /// The controller config is read on each get; the constructor verified that Controllers is
        /// non-null for this ProtocolId.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return ProtocolConfig.For(ProtocolId).Controllers.PageTitle;
            }
        }

        public string TableTitle
        {
            get
            {
                return ProtocolConfig.For(ProtocolId).Controllers.TableTitle;
            }
        }

        public string ControllerType
        {
            get
            {
                return ProtocolConfig.For(ProtocolId).Controllers.ControllerTitle;
            }
        }

        public bool HasRemoveColumn
        {
            get
            {
                return ProtocolConfig.For(ProtocolId).Controllers.SupportsRemove;
            }
        }

        public bool HasEncryptionMode
        {
            get
            {
                return ProtocolConfig.For(ProtocolId).Controllers.SupportsEncryption;
            }
        }

        public string ControllerName
        {
            get
            {
                return controllerName;
            }

            private set
            {
                controllerName = value;
                OnPropertyChanged(nameof(ControllerName));
            }
        }
        /// <summary>
        /// Stays empty until the constructor copies the current controller's name.
        /// </summary>
        private string controllerName = string.Empty;

        /// <summary>
        /// The status of the device manager.
        /// </summary>
        public string ControllerStatus
        {
            get
            {
                return controllerStatus;
            }

            private set
            {
                controllerStatus = value;
                OnPropertyChanged(nameof(ControllerStatus));
            }
        }
        private string controllerStatus = string.Empty;


        public ObservableCollection<ControllerManagedDevice> Devices
        {
            get
            {
                return devices;
            }

            private set
            {
                devices = value;
                OnPropertyChanged(nameof(Devices));
            }
        }

        /// <summary>
        /// Computed from four inputs, so the setters of Initializing and AwaitingDeviceUnpair, as
        /// well as Update and the toggle methods, raise its change notification explicitly.
        /// </summary>
        public bool SpinnerActive
        {
            get { return Initializing || IsPairing || IsUnpairing || AwaitingDeviceUnpair != null; }
        }

        private bool Initializing
        {
            get { return initializing; }
            set { initializing = value; OnPropertyChanged(nameof(SpinnerActive)); }
        }
        private bool initializing = false;

        /// <summary>
        /// Setting this raises notifications for both itself and SpinnerActive, because a non-null
        /// value keeps the spinner on.
        /// </summary>
        private ControllerManagedDevice AwaitingDeviceUnpair
        {
            get { return awaitingHueUnpaired; }
            set { awaitingHueUnpaired = value; OnPropertyChanged(nameof(AwaitingDeviceUnpair)); OnPropertyChanged(nameof(SpinnerActive)); }
        }
        private ControllerManagedDevice awaitingHueUnpaired;

        /// <summary>
        /// Receives the localized paired, unpaired, and unpaired-and-removed messages built by the
        /// get...String helpers.
        /// </summary>
        public Action<string> OnDeviceStatusChangedCallback { get; internal set; }

        /// <summary>
        /// Called when device management is no longer possible. (i.e. user signed out, bridge disconnected, protocol disabled).
        /// </summary>
        public Action<DeviceManagementDisabledReason> ManagementDisabled = delegate { };


        #region Constructor and Initialization.

        /// <summary>
        /// Throws ArgumentException when the protocol config has no Controllers section, and a
        /// plain Exception when the bridge is missing or the protocol has no current controller.
        /// Nothing is assigned until all three checks pass.
        /// </summary>
        public ManageControllerDevicesViewModel(string bridgeName, string bridgeOwnerName, string protocolId)
        {
            var config = ProtocolConfig.For(protocolId);
            if (config.Controllers == null)
            {
                throw new ArgumentException(string.Format("Protocol of type {0} does not have managed devices", protocolId));
            }

            var homeBridge = AppContext.DataModel.GetHomeBridge(bridgeName, bridgeOwnerName);
            if (homeBridge == null)
            {
                throw new Exception(string.Format("Bridge {0} doesn't exist", bridgeName));
            }

            var homeProtocol = homeBridge.GetProtocol(protocolId);

            if (!homeProtocol.HasCurrentController)
            {
                throw new Exception(string.Format("Bridge {0} protocol {1} doesn't have a current controller", bridgeName, protocolId));
            }

            this.bridgeName = bridgeName;
            this.bridgeOwnerName = bridgeOwnerName;

            this.ProtocolId = protocolId;
            var currentController = homeProtocol.CurrentController;
            // The controller id is fixed here; Update later refreshes the controller's name and
            // status but never this id, which the DataBroker report calls keep using.
            this.controllerId = currentController.Id;

            this.ControllerName = currentController.Name;

            // Don't need lock for this as ManageControllerDevicesVM doesn't start monitoring unless homeBridge.Connected = true.
            this.ControllerStatus = currentController.Status;

            // Both collections start empty and are filled only by device-added messages.
            this.deviceDictionary = new Dictionary<string, ControllerManagedDevice>();
            this.Devices = new ObservableCollection<ControllerManagedDevice>();
        }

        /// <summary>
        /// Re-reads the bridge by name and owner on every call. A missing or disconnected bridge
        /// reports BridgeDisconnected, and a missing or disabled protocol reports ProtocolDisabled.
        /// In both cases the error is set and the method returns before the mode flags are touched.
        /// </summary>
        private void Update()
        {
            HomeBridge homeBridge = AppContext.DataModel.GetHomeBridge(bridgeName, bridgeOwnerName);

            if (homeBridge == null || !homeBridge.Connected)
            {
                SetError(I18N.String(I18N.McdProtocolGeneralError));
                ManagementDisabled?.Invoke(DeviceManagementDisabledReason.BridgeDisconnected);
                return;
            }

            var homeProtocol = homeBridge.GetProtocol(ProtocolId);

            if (homeProtocol == null || !homeProtocol.IsEnabled)
            {
                SetError(I18N.String(I18N.McdProtocolGeneralError));
                ManagementDisabled?.Invoke(DeviceManagementDisabledReason.ProtocolDisabled);
                return;
            }

            // The error is cleared first, so an error set by an earlier Update disappears once the
            // protocol no longer reports one.
            ClearError();
            if (homeProtocol.HasError)   // Protocol level error
            {
                string errorString = Util.MapErrorName(homeProtocol.ErrorName);
                SetError(errorString);
            }

            // The protocol's own mode flags overwrite the local ones, so a mode changed on the
            // bridge by another client shows up here as well.
            this.IsPairing = homeProtocol.IsPairing;
            this.IsUnpairing = homeProtocol.IsUnpairing;
            OnPropertyChanged("IsPairingToggleEnabled");
            OnPropertyChanged("IsUnpairingToggleEnabled");
            OnPropertyChanged("SpinnerActive");

            // Name and status change only while a current controller exists; otherwise the last
            // values stay on screen.
            if (homeProtocol.HasCurrentController)
            {
                var controller = homeProtocol.CurrentController;

                this.ControllerName = controller.Name;
                this.ControllerStatus = controller.Status;
            }
        }

        // Callback from DataModel events.
        public void ItemAdded(HomeBridge item, int index)
        {
            // Any change to the bridge list, to any bridge, runs a full Update.
            Update();
        }

        // Callback from DataModel events.
        public void ItemRemoved(HomeBridge item, int index)
        {
            // Removing this bridge makes GetHomeBridge return null in Update, which disables
            // management.
            Update();
        }

        // Callback from DataModel events.
        public void ItemReplaced(HomeBridge newItem, HomeBridge oldItem, int index)
        {
            Update();
        }

        // Callback from DataModel events.
        public void CollectionSet(List<HomeBridge> items)
        {
            Update();
        }

        #endregion


        /// <summary>
        /// Starts live updates for the device list.
        /// </summary>
        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // This will trigger a notification with current status of bridge and protocol
            AppContext.DataModel.StartListenHomeBridgeList(this);
            // Update runs at once so the screen reflects the current state before any device
            // message arrives.
            Update();

            // Both message handlers are subscribed before the server is asked to report devices.
            Message.ControllerDeviceAddedEventMessage.Subscribe(OnControllerDeviceAdded);
            Message.ControllerDeviceRemovedEventMessage.Subscribe(OnControllerDeviceRemovedAsync);

            // Subscribe to server to get updated device and protocol status from server
            var subscriptionResult = await DataBroker.StartReportControllerDevicesAsync(bridgeName, ProtocolId, controllerId, DefaultErrorHandler, cancellationToken);
            // The result reflects only the server request; the local subscriptions remain in place
            // either way.
            return subscriptionResult.Succeeded;
        }


        /// <summary>
        /// Stops live updates for the device list.
        /// </summary>
        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            // Local listeners are removed first, so no device message or bridge change is handled
            // while shutdown continues.
            AppContext.DataModel.StopListenHomeBridgeList(this);

            Message.ControllerDeviceAddedEventMessage.Unsubscribe(OnControllerDeviceAdded);
            Message.ControllerDeviceRemovedEventMessage.Unsubscribe(OnControllerDeviceRemovedAsync);

            // The server is told to stop reporting only when the app closes the session, and the
            // outcome of that call is not checked. It uses AppContext.LogoutToken rather than
            // ctoken.
            if (!sessionProxyDisconnection)
            {
                // Close app initiated close of the socket, not server.
                await DataBroker.StopReportControllerDevicesAsync(bridgeName, ProtocolId, controllerId, DefaultErrorHandler, AppContext.LogoutToken);
            }

            // Both flags default to true so a mode that is already off counts as stopped.
            // sessionProxyDisconnection becomes the silent flag, which clears a mode locally
            // without a server call.
            bool wasUnpairing = true;
            if (IsUnpairing)
            {
                // If both modes were somehow on, StopUnpairingAsync returns false because pairing
                // is on, and StopPairingAsync then returns false because unpairing is still on.
                wasUnpairing = await StopUnpairingAsync(AppContext.LogoutToken, sessionProxyDisconnection);
            }

            bool wasPairing = true;
            if (IsPairing)
            {
                wasPairing = await StopPairingAsync(AppContext.LogoutToken, sessionProxyDisconnection);
            }

            return wasUnpairing && wasPairing;
        }
        /// <summary>
        /// Runs activity or alert specific initialization.
        /// </summary>
        protected override Task<bool> InitInternalAsync(CancellationToken cToken)
        {
            // Initializing is cleared before validation, so the spinner does not depend on whether
            // validation passes.
            Initializing = false;
            if (ProtocolId == null || controllerId == null)
            {
                DebugAlert.Fail("Invalid state in ManageControllerDevicesViewModel.InitInternalAsync.");
                SetError(I18N.String(I18N.McdProtocolGeneralError));
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }

        #region Controller Event Management

        // Devices can be added as both a response to a manual call as well as a server push.
        // The table will gracefully handle duplicates.
        private async void OnControllerDeviceAdded(ControllerDeviceAddedEventMessage message)
        {
            // The lock lets only one add or remove handler at a time update deviceDictionary and
            // Devices.
            using (await AddRemoveEventAsyncLock.LockAsync())
            {
                var addedDevice = AddDeviceToTable(message.Device, ProtocolId, HasEncryptionMode);
                // A success message is shown only for a device that is new to the table and
                // arrives while pairing. For example, a repeat message for an existing discovery
                // id returns Item2 true and stays silent.
                if (addedDevice?.Item1 != null && IsPairing && !addedDevice.Item2)
                {
                    OnDeviceStatusChangedCallback?.Invoke(getDevicePairedSuccessString(addedDevice.Item1));
                }
            }
        }

        private async void OnControllerDeviceRemovedAsync(ControllerDeviceRemovedEventMessage message)
        {
            // A message with a null discovery id, or one matching no listed device, changes
            // nothing.
            string discoveryId = message.DiscoveryId;
            using (await AddRemoveEventAsyncLock.LockAsync())
            {
                if (discoveryId != null)
                {
                    ControllerManagedDevice removalDevice = null;
                    foreach (var device in Devices)
                    {
                        if (device.DiscoveryId == discoveryId)
                        {
                            removalDevice = device;
                            break;
                        }
                    }
                    if (removalDevice != null)
                    {
                        // wasForceExcluded is false, so HandleDeviceRemoval shows a message only
                        // while unpairing.
                        HandleDeviceRemoval(removalDevice, false);
                    }
                }
            }
        }

        #endregion

        #region Table Management

        internal async Task<Tuple<bool, string>> ForceRemoveDeviceAsync(ControllerManagedDevice device, CancellationToken ctoken)
        {
            // HwId is cast to JObject, which throws InvalidCastException if it holds any other
            // type.
            BridgeResult<bool> unpairResult = await UnpairDeviceAsync((JObject)device.HwId, ctoken);
            if (!unpairResult.Succeeded)
            {
                // only special case is zwave. Controller managed device may not exist in the server yet, but we still can remove it
                // from the device's database. The server will throw an exception of type BridgeController. This is not
                // representative of an error and the app should allow the removal.
                if (unpairResult.ErrorName == "BridgeController" && IsZWave)
                {
                    // Both failure branches return the error name in Item2, but only the second
                    // one sets the error shown on screen.
                    return new Tuple<bool, string>(false, unpairResult.ErrorName);
                }
                else
                {
                    SetError(unpairResult.ErrorSummary);
                    return new Tuple<bool, string>(false, unpairResult.ErrorName);
                }
            }

            // The device is removed from Devices first. HandleDeviceRemoval then drops the
            // dictionary entry and shows the message, and if the device was not in the list the
            // call still returns success.
            if (Devices.Remove(device))
            {
                HandleDeviceRemoval(device, true);
            }
            return new Tuple<bool, string>(true, string.Empty);
        }

        /// <summary>
        /// Always returns true. When the discovery id is missing from the dictionary, only a
        /// warning is logged and Devices is left untouched.
        /// </summary>
        private bool HandleDeviceRemoval(ControllerManagedDevice device, bool wasForceExcluded)
        {
            // Remove from dict
            if (!deviceDictionary.ContainsKey(device.DiscoveryId))
            {
                Log.Warning("Controller device to be removed doesn't exist:\n" +
                    "    Name: " + device.Name + "\n" +
                    "    DiscoveryId: " + device.DiscoveryId);
                return true;
            }

            deviceDictionary.Remove(device.DiscoveryId);

            // SingleOrDefault would throw on two entries with one id; AddDeviceToTable keeps at
            // most one entry per discovery id.
            var currentDevice = Devices.SingleOrDefault(d => d.DiscoveryId == device.DiscoveryId);
            if (currentDevice != null)
            {
                Devices.Remove(currentDevice);
            }

            // Devices owned by the current user get the unpaired-and-removed message and return
            // before the Devices notification below. Devices owned by others get the plain
            // unpaired message.
            if (device.OwnedByCurrentUser)
            {
                if (IsUnpairing || wasForceExcluded)
                {
                    OnDeviceStatusChangedCallback?.Invoke(getDeviceUnpairedAndRemovedSuccessString(device));
                }
                return true;
            }

            if (IsUnpairing || wasForceExcluded)
            {
                OnDeviceStatusChangedCallback?.Invoke(getDeviceUnpairedSuccessString(device));
            }

            OnPropertyChanged("Devices");

            return true;
        }

        /// <summary>
        /// Adds the device to the table, updating if device with the same discovery id already exists.
        /// </summary>
        /// <param name="json">Device.</param>
        /// <param name="protocolId">Protocol Identifier.</param>
        /// <param name="hasEncryptionMode">Whether the protocol supports encryption.</param>
        /// <returns>bool pair. the item1 is the added/Replaced, item2 indicates if it was replaced.</returns>
        private Tuple<ControllerManagedDevice, bool> AddDeviceToTable(JObject json, string protocolId, bool hasEncryptionMode)
        {
            // add the new device
            ControllerManagedDevice device = new ControllerManagedDevice(json, protocolId, hasEncryptionMode, this);
            // Remove returns true when the id was already present, which marks a replacement, and
            // it also keeps the following Add from throwing on a duplicate key.
            bool wasReplaced = deviceDictionary.Remove(device.DiscoveryId);
            deviceDictionary.Add(device.DiscoveryId, device);

            // The old entry is removed and the new one appended, so an updated device moves to the
            // end of the list.
            var currentDevice = Devices.SingleOrDefault(d => d.DiscoveryId == device.DiscoveryId);
            if (currentDevice != null)
            {
                Devices.Remove(currentDevice);
            }

            Devices.Add(device);
            return new Tuple<ControllerManagedDevice, bool>(device, wasReplaced);
        }

        #endregion

        #region Server Interface

        /// <summary>
        /// Chooses stop or start from the current flag, then raises the dependent notifications
        /// whatever the result.
        /// </summary>
        internal async Task<bool> TogglePairingAsync(CancellationToken ctoken)
        {
            bool result = false;
            if (IsPairing)
            {
                result = await StopPairingAsync(ctoken);
            }
            else
            {
                result = await StartPairingAsync(ctoken);
            }
            OnPropertyChanged("IsPairingToggleEnabled");
            OnPropertyChanged("IsUnpairingToggleEnabled");
            OnPropertyChanged("SpinnerActive");
            return result;
        }

        /// <summary>
        /// Same shape as TogglePairingAsync for unpairing mode.
        /// </summary>
        internal async Task<bool> ToggleUnpairingAsync(CancellationToken ctoken)
        {
            bool result = false;
            if (IsUnpairing)
            {
                result = await StopUnpairingAsync(ctoken);
            }
            else
            {
                result = await StartUnpairingAsync(ctoken);
            }
            OnPropertyChanged("IsPairingToggleEnabled");
            OnPropertyChanged("IsUnpairingToggleEnabled");
            OnPropertyChanged("SpinnerActive");
            return result;
        }
        
        /// <summary>
        /// Clears the error first. Any exception, including cancellation, is wrapped in a
        /// BridgeResult instead of being thrown to the caller.
        /// </summary>
        public async Task<BridgeResult<bool>> UnpairDeviceAsync(JObject hwId, CancellationToken ctoken)
        {
            this.ClearError();
            try
            {
                await AppContext.AsyncClient.UnpairDeviceAsync(bridgeName, hwId, ctoken);
            }
            catch (Exception ex)
            {
                return new BridgeResult<bool>(ex);
            }
            return new BridgeResult<bool>(true);
        }

        /// <summary>
        /// Disables pairing mode.
        /// </summary>
        /// <returns>True if pairing mode is disabled</returns>
        /// <param name="silent">Do not communicate with the server, get a silent disable 
        /// of local pairing mode (for when socket has been closed)</param>
        private async Task<bool> StopPairingAsync(CancellationToken ctoken, bool silent = false)
        {
            // Returns false while unpairing is on and true when pairing is already off; in both
            // cases no server call is made.
            if (IsUnpairing)
            {
                Log.Warning("Protocol " + ProtocolId + " is in unpairing mode, cannot pair");
                return false;
            }
            if (!IsPairing)
            {
                Log.Warning("Protocol " + ProtocolId + " is already not in pairing mode");
                return true;
            }

            ClearError();
            BridgeResult<bool> serverResult = null;

            // In silent mode serverResult stays null and the flag is cleared locally.
            if (!silent)
            {
                try
                {
                    await AppContext.AsyncClient.StopPairingAsync(bridgeName,
                                                                           ProtocolId,
                                                                           ctoken);
                    serverResult = new BridgeResult<bool>(true);
                }
                catch (Exception ex)
                {
                    serverResult = new BridgeResult<bool>(ex);
                }
            }

            // The silent check comes first so the null serverResult is never read.
            if (silent || serverResult.Succeeded)
            {
                IsPairing = false;
            }
            else
            {
                // A cancelled request sets no error and returns true, leaving IsPairing unchanged.
                if (!serverResult.WasCancelled)
                {
                    SetError(serverResult.ErrorSummary);
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Activates pairing mode.
        /// </summary>
        /// <returns>True if pairing mode is enabled</returns>
        private async Task<bool> StartPairingAsync(CancellationToken ctoken)
        {
            // Returns true without a server call if either mode is already on, including when
            // unpairing is on and pairing therefore never starts.
            if (IsPairing || IsUnpairing)
            {
                Log.Warning("Protocol " + ProtocolId + " is already in pairing or unpairing mode");
                return true;
            }

            ClearError();
            BridgeResult<Boolean> serverResult;

            try
            {

                await AppContext.AsyncClient.StartPairingAsync(bridgeName,
                                                                        ProtocolId,
                                                                        ctoken);
                serverResult = new BridgeResult<bool>(true);
            }
            catch (Exception ex)
            {
                serverResult = new BridgeResult<bool>(ex);
            }

            if (serverResult.Succeeded)
            {
                IsPairing = true;
            }
            else
            {
                if (!serverResult.WasCancelled)
                {
                    SetError(serverResult.ErrorSummary);
                    return false;
                }
            }

            // True after a successful start. A cancelled request falls through with IsPairing
            // still false, so it returns false without setting an error.
            return IsPairing;
        }

        /// <summary>
        /// Disables unpairing mode.
        /// </summary>
        /// <returns>True if unpairing mode is disabled</returns>
        /// <param name="silent">Do not communicate with the server, get a silent disable 
        /// of local unpairing mode (for when socket has been closed)</param>
        private async Task<bool> StopUnpairingAsync(CancellationToken ctoken, bool silent = false)
        {
            // Mirror of StopPairingAsync, with the roles of the two modes swapped.
            if (IsPairing)
            {
                Log.Warning("Protocol " + ProtocolId + " is in pairing mode, cannot unpair");
                return false;
            }
            if (!IsUnpairing)
            {
                Log.Warning("Protocol " + ProtocolId + " is already not in unpairing mode");
                return true;
            }

            ClearError();
            BridgeResult<bool> serverResult = null;

            if (!silent)
            {
                try
                {
                    await AppContext.AsyncClient.StopUnpairingAsync(bridgeName,
                                                                  ProtocolId,
                                                                  ctoken);
                    serverResult = new BridgeResult<bool>(true);
                }
                catch (Exception ex)
                {
                    serverResult = new BridgeResult<bool>(ex);
                }
            }

            // The silent check comes first so the null serverResult is never read.
            if (silent || serverResult.Succeeded)
            {
                IsUnpairing = false;
            }
            else
            {
                if (!serverResult.WasCancelled)
                {
                    SetError(serverResult.ErrorSummary);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Activates unpairing mode.
        /// </summary>
        /// <returns>True if unpairing mode is enabled</returns>
        private async Task<bool> StartUnpairingAsync(CancellationToken ctoken)
        {
            // Returns true without a server call if either mode is already on.
            if (IsPairing || IsUnpairing)
            {
                Log.Warning("Protocol " + ProtocolId + " is already in pairing or unpairing mode");
                return true;
            }

            ClearError();
            BridgeResult<bool> serverResult;
            try
            {
                await AppContext.AsyncClient.StartUnpairingAsync(bridgeName,
                                                              ProtocolId,
                                                              ctoken);
                serverResult = new BridgeResult<bool>(true);
            }
            catch (Exception ex)
            {
                serverResult = new BridgeResult<bool>(ex);
            }

            if (serverResult.Succeeded)
            {
                IsUnpairing = true;
            }
            else
            {
                if (!serverResult.WasCancelled)
                {
                    SetError(serverResult.ErrorSummary);
                    return false;
                }
            }

            // Like StartPairingAsync, a cancelled request returns false without setting an error.
            return IsUnpairing;
        }

        #endregion

        /// <summary>
        /// Formats the protocol-specific resource with the device name.
        /// </summary>
        private string getDevicePairedSuccessString(ControllerManagedDevice device)
        {
            return I18N.Format(ProtocolConfig.For(ProtocolId).Controllers.PairedSummaryRes, device.Name);
        }

        private string getDeviceUnpairedSuccessString(ControllerManagedDevice device)
        {
            return I18N.Format(ProtocolConfig.For(ProtocolId).Controllers.UnpairedSummaryRes, device.Name);
        }

        private string getDeviceUnpairedAndRemovedSuccessString(ControllerManagedDevice device)
        {
            return I18N.Format(ProtocolConfig.For(ProtocolId).Controllers.UnpairedAndRemovedSummaryRes, device.Name);
        }

        /// <summary>
        /// Compares ProtocolId with a fixed identifier; ForceRemoveDeviceAsync uses it to pick the
        /// branch for the BridgeController error.
        /// </summary>
        public bool IsZWave
        {
            get { return this.ProtocolId == "com.dalvadex.openzwave"; }
        }

        public bool IsInsteon
        {
            get { return this.ProtocolId == "com.dalvadex.insteonplm"; }
        }

        public bool IsHue
        {
            get { return this.ProtocolId == "com.dalvadex.hue"; }
        }

        public string ProtocolName
        {
            get
            {
                return ProtocolConfig.For(ProtocolId).DisplayName;
            }
        }

        /// <summary>
        /// Shared only by the two controller device message handlers.
        /// </summary>
        readonly AsyncLock AddRemoveEventAsyncLock = new AsyncLock();

        readonly string bridgeName;
        readonly string bridgeOwnerName;
        public readonly string ProtocolId;
        readonly string controllerId;
        /// <summary>
        /// Mirrors Devices, keyed by DiscoveryId, and is the source for the replaced and missing
        /// checks.
        /// </summary>
        Dictionary<string, ControllerManagedDevice> deviceDictionary;
        ObservableCollection<ControllerManagedDevice> devices;
    }
}
