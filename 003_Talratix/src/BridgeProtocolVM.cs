/*
 * Holds the view state of one protocol on one bridge and drives its enable, configure, disable and
 * refresh requests. Refresh copies a HomeProtocol snapshot into the enabled flag, error text,
 * pairing flags, controller lists and the ProtocolConfigViewModel. The async operations reach the
 * bridge through the client delegate, wrap results or exceptions in BridgeResult, and feed any
 * returned protocol state back into Refresh. Failures go through SetError, which also forces
 * Enabled off, and failed enables also run ClearConfiguration. Id must be set before anything
 * else, since every static property is looked up from it.
 */
using Android.Media;
using Android.Text;
using Android.Views;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;


namespace Talratix
{
    // VM for a single protocol within a given BridgeVM.
    internal class BridgeProtocolVM : BaseObservable
    {
        public delegate SwitcherClient GetClient();

        public delegate bool HandleBridgeResponse(JObject response);

        //Hardcoded bridge plugin priority for sorting
        private static Dictionary<string, int> PriorityMap = new Dictionary<string, int>
        {
            ["com.dalvadex.bluetoothgatt"] = 10,
            ["com.dalvadex.bluetoothspp"] = 9,
            ["com.dalvadex.lan"] = 8,
            ["com.dalvadex.hue"] = 7,
            ["com.dalvadex.insteonplm"] = 6,
            ["com.dalvadex.openzwave"] = 5,
            ["com.dalvadex.app.android"] = 4,
            ["com.dalvadex.connector"] = 3,
            ["com.dalvadex.builtin"] = 2,
            ["com.dalvadex.notification"] = 1,
            ["com.dalvadex.debugext"] = 0,
        };

        /// <summary>
        /// Invoked afresh in each bridge operation, so whatever client it returns at that moment is
        /// the one used.
        /// </summary>
        private GetClient Client;

        private string id;
        /// <summary>
        /// Name and Desc are read from the static config looked up by Id, so changing Id also
        /// announces them.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            private set
            {
                id = value;
                OnPropertyChanged("Id");
                OnPropertyChanged("Name");
                OnPropertyChanged("Desc");
            }
        }

        private bool isLocal;
        /// <summary>
        /// AllowEnableDisable reads both IsLocal and IsActive, so each of their setters
        /// re-announces it.
        /// </summary>
        public bool IsLocal
        {
            get
            {
                return isLocal;
            }
            set
            {
                isLocal = value;
                OnPropertyChanged("IsLocal");
                OnPropertyChanged("AllowEnableDisable");
            }
        }

        /// <summary>
        /// Starts true, so a newly built VM counts as active until its bridge marks it otherwise on
        /// a disconnect.
        /// </summary>
        private bool isActive = true;
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
                OnPropertyChanged("IsActive");
                OnPropertyChanged("AllowEnableDisable");
            }
        }

        /// <summary>
        /// Looked up from Id on every read; Name, Desc, the pairing flags, the COM flag and
        /// ShouldShow all go through this.
        /// </summary>
        public ProtocolConfig StaticConfig
        {
            get
            {
                return Talratix.ProtocolConfig.For(Id);
            }
        }
        public bool IsBluetooth
        {
            get
            {
                return Id == "com.dalvadex.bluetoothgatt" || Id == "com.dalvadex.bluetoothspp";
            }
        }

        public bool IsZWave
        {
            get
            {
                return Id == "com.dalvadex.openzwave";
            }
        }

        public bool IsInsteon
        {
            get
            {
                return Id == "com.dalvadex.insteonplm";
            }
        }

        public bool IsHue
        {
            get
            {
                return Id == "com.dalvadex.hue";
            }
        }

        public bool ShowManageDevicesButton
        {
            get
            {
                // HasConfiguration already includes Enabled, so this is true exactly when an
                // enabled protocol has a non-empty config value.
                return Enabled && HasConfiguration;
            }
        }

        public string Name
        {
            get
            {
                return StaticConfig.DisplayName;
            }
        }

        public string Desc
        {
            get
            {
                return StaticConfig.Description;
            }
        }

        public ProtocolConfigViewModel ProtocolConfig { get; private set; }

        private bool enabled;
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            // NeedsPairing, the two Needs*Unpairing flags, HasConfiguration, ShowComPort and
            // ShowManageDevicesButton all read Enabled, so every property is re-announced.
            private set
            {
                enabled = value;
                OnAllPropertiesChanged();
            }
        }

        public bool HasError
        {
            get
            {
                // An empty or whitespace-only summary counts as no error; ErrorDetails is not
                // consulted.
                return !string.IsNullOrWhiteSpace(ErrorSummary);
            }
        }

        private string errorSummary;
        public string ErrorSummary
        {
            get
            {
                return errorSummary;
            }
            private set
            {
                errorSummary = value;
                OnPropertyChanged("ErrorSummary");
                OnPropertyChanged("HasError");
            }
        }

        private string errorDetails;
        public string ErrorDetails
        {
            get
            {
                return errorDetails;
            }
            private set
            {
                errorDetails = value;
                OnPropertyChanged("ErrorDetails");
            }
        }

        public bool SupportsPairing
        {
            get
            {
                return StaticConfig.SupportsPairing;
            }
        }

        public bool SupportsInteractiveUnpairing
        {
            get
            {
                return StaticConfig.InteractiveUnpairing;
            }
        }

        public bool SupportsAutomaticUnpairing
        {
            get
            {
                return StaticConfig.AutomaticUnpairing;
            }
        }

        /// <summary>
        /// True only when the static config allows the action and the protocol is currently
        /// enabled; the two flags below follow the same rule.
        /// </summary>
        public bool NeedsPairing
        {
            get
            {
                return SupportsPairing && Enabled;
            }
        }

        public bool NeedsInteractiveUnpairing
        {
            get
            {
                return SupportsInteractiveUnpairing && Enabled;
            }
        }

        public bool NeedsAutomaticUnpairing
        {
            get
            {
                return SupportsAutomaticUnpairing && Enabled;
            }
        }

        private bool isPairing;
        public bool IsPairing
        {
            get
            {
                return isPairing;
            }
            private set
            {
                isPairing = value;
                OnPropertyChanged("IsPairing");
            }
        }

        private bool isUnpairing;
        public bool IsUnpairing
        {
            get
            {
                return isUnpairing;
            }
            private set
            {
                isUnpairing = value;
                OnPropertyChanged("IsUnpairing");
            }
        }

        public string ConfigSummary
        {
            get
            {
                // Only COM-port protocols expose their configured value as a summary; others, and
                // protocols without a config VM, yield an empty string.
                if (this.ProtocolConfig != null && this.ProtocolConfig.UsesComPort)
                {
                    return this.ProtocolConfig.Value;
                }

                return string.Empty;
            }
        }

        public bool HasConfiguration
        {
            get
            {
                // Example: enabled with ProtocolConfig.Value "abc" gives true; after
                // ClearConfiguration sets Value to null it gives false.
                return this.ProtocolConfig != null && Enabled && !string.IsNullOrEmpty(this.ProtocolConfig.Value);
            }
        }

        public bool ShowComPort
        {
            get
            {
                return HasConfiguration && ProtocolUsesComPort;
            }
        }

        public bool ProtocolUsesComPort
        {
            get
            {
                return StaticConfig.UsesCOM;
            }
        }

        /// <summary>
        /// Set in PopulateWithControllerInfo from the reachable list alone, so a current controller
        /// that is unreachable leaves this false.
        /// </summary>
        public bool HasController { get; private set; }
        public ProtocolControllerViewModel Controller { get; private set; }
        /// <summary>
        /// These list instances are reused: PopulateWithControllerInfo clears and refills them in
        /// place, and ReachableControllers is the same list handed to ProtocolConfigViewModel, so
        /// that VM sees each refill.
        /// </summary>
        public List<ProtocolControllerViewModel> AllControllers { get; private set; } = new List<ProtocolControllerViewModel>();
        public List<ProtocolControllerViewModel> ReachableControllers { get; private set; } = new List<ProtocolControllerViewModel>();

        private string controllerName;
        public string ControllerName
        {
            get
            {
                return controllerName;
            }
            private set
            {
                controllerName = value;
                OnPropertyChanged("ControllerName");
            }
        }

        public string ControllerTypeDisplayName
        {
            get
            {
                // Hue calls its controller a hub, so it gets its own label.
                return I18N.String(IsHue ? I18N.ConnProtocolItemHubLabel : I18N.ConnProtocolItemControllerLabel);
            }
        }

        private string controllerId;
        public string ControllerId
        {
            get
            {
                return controllerId;
            }
            private set
            {
                controllerId = value;
                OnPropertyChanged("ControllerId");
            }
        }

        private string controllerStatus;
        public string ControllerStatus
        {
            get
            {
                return controllerStatus;
            }
            private set
            {
                controllerStatus = value;
                OnPropertyChanged("ControllerStatus");
            }
        }

        public bool AllowEnableDisable
        {
            get
            {
                // Truly remote bridges can't be disabled.
                if (!IsLocal && !SupportsRemoteConfig)
                {
                    return false;
                }

                // Otherwise all three must hold. Example: a local protocol whose static config
                // supports disabling but that has never reported a config has no ProtocolConfig
                // and returns false; after BridgeVM marks the bridge disconnected IsActive is
                // false and this also returns false.
                return StaticConfig.SupportsDisable && IsActive && ProtocolConfig != null;
            }
        }

        public bool ShouldShow
        {
            get
            {
                return !StaticConfig.Hidden;
            }
        }

        public string BridgeName { get; private set; }
        public string BridgeOwnerName { get; private set; }
        public int Priority { get; }

        //Indicates whether the bridge is remote and also supports remote configuration
        public bool SupportsRemoteConfig { get; }

        public BridgeProtocolVM(GetClient client, string bridgeName, string bridgeOwnerName, string id, HomeProtocol protocol, bool supportsRemoteConfig)
        {
            SupportsRemoteConfig = supportsRemoteConfig;
            // The parent passed us a SwitcherClient creator, so we can configure
            // protocols whenever we want, no passing around SwitcherClients.
            Client = client;
            BridgeName = bridgeName;
            BridgeOwnerName = bridgeOwnerName;
            // Id is assigned before Priority and Refresh, because Refresh builds the config VM
            // from Name and reads ProtocolUsesComPort, both looked up from Id.
            Id = id;
            // Unknown ids fall back to 0, the same rank as the debug extension; ProtocolComparer
            // puts higher priorities first.
            Priority = PriorityMap.ContainsKey(id) ? PriorityMap[id] : 0;
            Refresh(protocol);
        }

        /// <summary>
        /// Order matters here: PopulateWithControllerInfo runs before UpdateProtocolConfig so the
        /// config VM receives the freshly filled reachable list, and ClearError runs before
        /// UpdateControllerStatus so the unreachable warning that may set survives. A null protocol
        /// skips both and only disables.
        /// </summary>
        public void Refresh(HomeProtocol protocol)
        {
            if (protocol == null)
            {
                // Protocol wasn't found in the bridge model
                Enabled = false;
            }
            else
            {
                Enabled = protocol.IsEnabled;

                // This is how the bridge communicates errors when we're asking it
                // to enable a protocol.
                if (!Enabled && protocol.HasError)
                {
                    string localizedError = Util.MapErrorName(protocol.ErrorName, null);
                    SetError(localizedError, protocol.ErrorMessage);
                }

                PopulateWithControllerInfo(protocol);
                UpdateProtocolConfig(protocol);
            }

            // A disabled protocol shows no pairing activity and no current controller, whatever
            // the snapshot said.
            if (!Enabled)
            {
                IsPairing = false;
                IsUnpairing = false;
                ControllerName = null;
                ControllerId = null;
                // Note that the .ControllerStatus property remains set to whatever it was.
            }
            else
            {
                // This branch runs only when Enabled is true, which only a non-null protocol can
                // produce above, so protocol is non-null here.
                IsPairing = protocol.IsPairing;
                IsUnpairing = protocol.IsUnpairing;
                ClearError();
            }

            // It only ever sets ErrorSummary; since ControllerId was nulled for disabled
            // protocols, the warning can only appear on an enabled one.
            UpdateControllerStatus();

            OnAllPropertiesChanged();
        }

        private void PopulateWithControllerInfo(HomeProtocol protocol)
        {
            // Everything is reset first so controllers the bridge dropped don't linger; lists are
            // cleared in place, not replaced, because the config VM holds a reference to
            // ReachableControllers.
            HasController = false;
            ControllerName = null;
            ControllerId = null;
            ControllerStatus = string.Empty;
            AllControllers.Clear();
            ReachableControllers.Clear();

            if (protocol.HasCurrentController)
            {
                // The bridge currently trusts a particular controller,
                // so set up ControllerId and ControllerName
                HomeProtocolController currentController = protocol.CurrentController;
                ControllerId = currentController.Id;
                ControllerName = currentController.Name;
                ControllerStatus = currentController.Status;
            }

            // Fill in the full list of controllers (including unreachable ones).
            foreach (var pcon in protocol.Controllers)
            {
                // ProtocolUsesComPort decides whether the current controller's display name also
                // shows its id.
                var vm = new ProtocolControllerViewModel(pcon, ProtocolUsesComPort);
                AllControllers.Add(vm);
                if (vm.IsReachable)
                {
                    ReachableControllers.Add(vm);
                }
            }

            // Example: two controllers, one reachable, gives AllControllers 2,
            // ReachableControllers 1 and HasController true.
            HasController = ReachableControllers.Count > 0;
        }

        // Update other relevant status based on the current controller status.
        private void UpdateControllerStatus()
        {
            // A current controller that is still only "configured" is reported
            // to the user as unreachable.
            if (ControllerId != null && ControllerStatus.Equals("configured"))
            {
                // Set directly rather than through SetError, so HasError turns true while Enabled
                // stays as it is.
                ErrorSummary = I18N.String(I18N.ConnProtocolItemControllerUnreachable);
            }
        }

        private void UpdateProtocolConfig(HomeProtocol protocol)
        {
            // When the snapshot carries no config, an existing ProtocolConfig is left as it was;
            // the VM is built once and afterwards updated in place.
            if (protocol.HasConfig)
            {
                if (this.ProtocolConfig == null)
                {
                    this.ProtocolConfig = new ProtocolConfigViewModel(Name, ProtocolUsesComPort, protocol.Config, ReachableControllers);
                }
                else
                {
                    this.ProtocolConfig.Update(protocol.Config, ReachableControllers);
                }
            }
        }

        // Sets the protocol's error to the given localized string.
        public void SetError(string summary, string details = "")
        {
            // If we have an error, we're definitely disabled.
            Enabled = false;

            ErrorSummary = summary;
            ErrorDetails = details;
        }

        // Resets all status indicators to "OK".
        //
        // Callers are expected to call Refresh after a call to this function,
        // as its only purpose is to strip out error-related status.
        //
        // Not including the :Refresh call in this function allows us to batch
        // changes and only call :Refresh once.
        public void ClearError()
        {
            ErrorSummary = null;
            ErrorDetails = null;
        }

        /// <summary>
        /// Three outcomes: an empty object when there is nothing to configure, null when the config
        /// is incomplete, or an object filled by PopulateJson, e.g. {"controllerId": "abc"} for
        /// Value "abc".
        /// </summary>
        private JObject GetConfigJson()
        {
            JObject ret = new JObject();
            if (this.ProtocolConfig == null)
            {
                // This protocol doesn't take any configuration.
                return ret;
            }

            // If PopulateJson returns false, the configuration is incomplete
            // (e.g., no controller selected), so bail.
            if (!this.ProtocolConfig.PopulateJson(ret))
            {
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Any exception, including a failed cast when result isn't a JSON object, is caught and
        /// returned inside the BridgeResult, so callers branch on Succeeded and WasCancelled
        /// instead of catching. A response without result yields null data, for which
        /// ConfigureHelperAsync skips the refresh.
        /// </summary>
        private async Task<BridgeResult<JObject>> ConfigureProtocolAsync(JObject config, CancellationToken ctoken)
        {
            SwitcherClient bridge = Client();
            try
            {
                var response = await bridge.ConfigureProtocolAsync(BridgeName, Id, config, ctoken);
                if (response != null && response["result"] != null)
                {
                    return new BridgeResult<JObject>((JObject)response["result"]);
                }

                return new BridgeResult<JObject>((JObject)null);
            }
            catch (Exception ex)
            {
                return new BridgeResult<JObject>(ex);
            }
        }


        /// <summary>
        /// Resolves to true once the bridge call returns; any exception becomes a failed
        /// BridgeResult.
        /// </summary>
        private async Task<BridgeResult<bool>> UnconfigureProtocolAsync(CancellationToken ctoken)
        {
            SwitcherClient bridge = Client();
            try
            {
                await bridge.UnconfigureProtocolAsync(BridgeName, Id, ctoken);
                return new BridgeResult<bool>(true);
            }
            catch (Exception ex)
            {
                return new BridgeResult<bool>(ex);
            }
        }


        /// <summary>
        /// Asks by bridge name alone; RefreshAll then picks this protocol's entry out of the result
        /// by Id.
        /// </summary>
        private async Task<BridgeResult<JObject>> GetProtocolInfo(CancellationToken ctoken)
        {
            SwitcherClient bridge = Client();
            try
            {
                var response = await bridge.GetProtocolInfo(BridgeName, ctoken);
                if (response != null && response["result"] != null)
                {
                    return new BridgeResult<JObject>((JObject)response["result"]);
                }

                return new BridgeResult<JObject>((JObject)null);
            }
            catch (Exception ex)
            {
                return new BridgeResult<JObject>(ex);
            }
        }

        // Enables a protocol that needs no parameters. Unlike ConfigureAsync, this
        // succeeds right away if the protocol is already enabled.
        public async Task<bool> EnableWithoutConfigAsync(CancellationToken ctoken)
        {
            ClearError();

            SwitcherClient bridge = Client();
            bool success = false;
            try
            {
                // Returns before any bridge call, so an already enabled protocol is not
                // reconfigured with the empty parameter set.
                if (Enabled)
                {
                    Log.Debug($"Protocol {Id} is already enabled");
                    return true;
                }

                // An empty object is the parameter set for protocols that take no configuration,
                // the same thing GetConfigJson returns when there is no ProtocolConfig.
                success = await ConfigureHelperAsync(bridge, new JObject(), ctoken);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                SetError(I18N.String(I18N.ConnProtocolItemFailedEnable), Util.ExToString(ex));
                success = false;
            }

            // Both failure and cancellation land here, leaving the protocol disabled with its
            // config value cleared.
            if (!success)
            {
                ClearConfiguration();
            }

            return success;
        }

        // Ask our selected bridge to configure this protocol with the
        // current configuration options.
        public async Task<bool> ConfigureAsync(CancellationToken ctoken)
        {
            // Old errors are dropped first so this attempt reports only its own outcome.
            ClearError();

            SwitcherClient bridge = Client();
            bool success = false;
            try
            {
                JObject config = GetConfigJson();
                if (config == null)
                {
                    SetError(I18N.String(I18N.ConnProtocolItemFieldsFillOut), "");
                    // This return leaves the try directly, so ClearConfiguration below isn't run
                    // for incomplete input.
                    return false;
                }

                success = await ConfigureHelperAsync(bridge, config, ctoken);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                SetError(I18N.String(I18N.ConnProtocolItemFailedEnable), Util.ExToString(ex));
                success = false;
            }

            if (!success)
            {
                ClearConfiguration();
            }

            return success;
        }

        public async Task<bool> DisableAsync(CancellationToken ctoken)
        {
            ClearError();

            SwitcherClient bridge = Client();
            try
            {
                // Success clears the local configuration; a cancelled request records no error and
                // falls through to return true.
                var response = await UnconfigureProtocolAsync(ctoken);
                if (response.Succeeded)
                {
                    ClearConfiguration();
                }
                else if (!response.WasCancelled)
                {
                    SetError(response.ErrorSummary, response.ErrorDetails);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                SetError(I18N.String(I18N.ConnProtocolItemFailedDisable), Util.ExToString(ex));
                return false;
            }

            return true;
        }

        public async Task<bool> RefreshAll(CancellationToken ctoken)
        {
            ClearError();

            SwitcherClient bridge = Client();
            try
            {
                var responses = await GetProtocolInfo(ctoken);
                // Only a failure that wasn't a cancellation sets an error and returns false.
                if (!responses.Succeeded && !responses.WasCancelled)
                {
                    SetError(responses.ErrorSummary, responses.ErrorDetails);
                    return false;
                }

                // If the response has no object entry for this protocol, nothing is refreshed and
                // the call still returns true.
                if (responses.Data[Id] is JObject response)
                {
                    HomeProtocol protocol = new HomeProtocol(Id, response);
                    Refresh(protocol);
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                SetError(I18N.String(I18N.ConnProtocolItemFailedUpdate), Util.ExToString(ex));
                return false;
            }

            return true;
        }

        private async Task<bool> ConfigureHelperAsync(SwitcherClient bridge, JObject config, CancellationToken ctoken)
        {
            var response = await ConfigureProtocolAsync(config, ctoken);
            if (response.Succeeded)
            {
                // The returned protocol state, when present, replaces ours; e.g. the bridge
                // answers with the protocol now enabled, so Refresh sets Enabled true and clears
                // errors.
                if (response.Data != null)
                {
                    HomeProtocol protocol = new HomeProtocol(Id, response.Data);
                    Refresh(protocol);
                }

                // An empty property name signals that all properties changed, so views re-read
                // everything even when Data was null and Refresh didn't run.
                OnPropertyChanged(string.Empty);
                return true;
            }
            else
            {
                // A cancellation sets no error but still returns false, so the callers still run
                // ClearConfiguration.
                if (!response.WasCancelled)
                {
                    SetError(response.ErrorSummary, response.ErrorDetails);
                }
            }
            return false;
        }

        private void ClearConfiguration()
        {
            Enabled = false;
            if (this.ProtocolConfig != null)
            {
                // Value raises no change notification of its own, so the OnAllPropertiesChanged
                // below is what tells views that HasConfiguration and ConfigSummary changed.
                this.ProtocolConfig.Value = null;
            }

            OnAllPropertiesChanged();
        }
    }
}
