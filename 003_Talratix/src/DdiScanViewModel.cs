/*
 * Drives the device discovery screen: it starts and stops discovery through the base class,
 * mirrors the base AllDiscoveredDevices collection into two sorted, filtered lists (devices
 * already added and new ones), and decides which wizard step follows when the user picks a device.
 * Every change to the full collection goes through Add, Remove, Replace or Reset and then recounts
 * developer and suspendable devices. Filter flags and the protocol, soft device and version come
 * from a DdiState built from JSON, and GetNextStep writes the user's choice back into that state.
 * While observing it also listens to the home bridge list and raises ScanInterrupted when the
 * target protocol can no longer be scanned.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Serilog;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using Talratix.Cloud;
using Talratix.ViewModel;
using static Talratix.Util;
using Talratix.Model;
using DataBroker = Talratix.Cloud.DataBroker;

namespace Talratix
{
    sealed class DdiScanViewModel : DdiBaseScanViewModel, DataModel.IDataCollectionChangedHandler<HomeBridge>
    {
        bool showDeveloperDevices = true;
        bool showKnownDevices = true;
        bool showOwnedByOthers = true;
        private bool hasDeveloperDevices;
        private bool showSuspendNote;

        private string discoveryErrorText = "";

        public bool HasDeveloperDevices
        {
            get => hasDeveloperDevices;
            private set
            {
                hasDeveloperDevices = value;
                OnPropertyChanged(nameof(HasDeveloperDevices));
            }
        }

        public bool ShowDeveloperDevices
        {
            get => showDeveloperDevices;
            set
            {
                showDeveloperDevices = value;
                OnPropertyChanged(nameof(ShowDeveloperDevices));
            }
        }

        public bool ShowKnownDevices
        {
            get => showKnownDevices;
            set
            {
                showKnownDevices = value;
                OnPropertyChanged(nameof(ShowKnownDevices));
            }
        }

        public bool ShowOwnedByOthers
        {
            get => showOwnedByOthers;
            set
            {
                showOwnedByOthers = value;
                OnPropertyChanged(nameof(ShowOwnedByOthers));
            }
        }

        public bool ShowSuspendNote
        {
            get => showSuspendNote;
            set
            {
                showSuspendNote = value;
                OnPropertyChanged(nameof(ShowSuspendNote));
            }
        }

        public bool ShowSelectFromStudio { get; private set; }

        /// <summary>
        /// In debug-log mode the raw error follows the adapter prefix; otherwise the trimmed error
        /// gets the soft-device prefix and a trailing note. A period is added only when missing:
        /// "Timeout" yields "&lt;prefix&gt; Timeout.\n\n&lt;note&gt;", and "Timeout." yields the
        /// same text without a doubled period.
        /// </summary>
        public string DiscoveryErrorText
        {
            get
            {
                if (ShowDebugLog) return I18N.String(I18N.DdiDebugAdapterErrorPrefix) + " " + discoveryErrorText;
                var prefix = I18N.String(I18N.DdiDebugSoftDeviceErrorPrefix);
                var note = I18N.String(I18N.DdiDebugSoftDeviceErrorNote).Trim();
                var error = this.discoveryErrorText.Trim();
                var sep = error.EndsWith(".") ? "\n\n" : ".\n\n";
                return $"{prefix} {error}{sep}{note}";
            }

            private set
            {
                discoveryErrorText = value;
                OnPropertyChanged(nameof(DiscoveryErrorText));
            }
        }


        public bool ShowDebugLog => State.ShowDebugLog;

        public string ProtocolId => State.ProtocolId;

        public bool HasScanTarget => State.HasTarget;

        public string ConnectionInfo => State.ConnectionInstructions;

        public DdiState State { get; private set; }

        public string FilteredProtocol { get; private set; }

        public string FilteredSoftDevice { get; private set; }

        public ObservableCollection<DdiDevice> DiscoveredDevices { get; } = new ObservableCollection<DdiDevice>();
        public ObservableCollection<DdiDevice> AlreadyAddedDevices { get; } = new ObservableCollection<DdiDevice>();


        /// <summary>
        /// Filter defaults for owned-by-others and known devices come from the state, while
        /// developer devices start shown. The subscription made here routes every later change of
        /// AllDiscoveredDevices into the visible lists.
        /// </summary>
        public DdiScanViewModel(string json)
        {
            State = new DdiState(json);
            ShowOwnedByOthers = State.AllowOwnedByOthers;
            ShowKnownDevices = State.ShowKnownDevices;
            ShowSelectFromStudio = State.ShowSelectFromStudio;

            AllDiscoveredDevices.CollectionChanged += OnDiscoveredDeviceCollectionChanged;
        }

        /// <summary>
        /// A Move action matches no case, so for it only the developer and suspend counts are
        /// recomputed; after every other action they are rebuilt from the updated visible lists.
        /// </summary>
        void OnDiscoveredDeviceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var dev = (DdiDevice)e.NewItems[0];
                    Add(dev);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    var removed = (DdiDevice)e.OldItems[0];
                    Remove(removed);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    var newItem = (DdiDevice)e.NewItems[0];
                    var oldItem = (DdiDevice)e.OldItems[0];
                    Replace(newItem, oldItem);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    Reset();
                    break;
            }

            DetermineDeveloper();
        }

        public DdiStep GetNextStep(DdiDevice selectedDevice)
        {
            // Developer devices skip soft device and version selection; the bridge device is
            // stored so the development step can use it.
            if (selectedDevice.IsDeveloper)
            {
                //Special case for developer. Bypass the softdevice selection if it is a developer device
                State.DiscoveredDevice = selectedDevice.BridgeDevice;
                return DdiStep.Development;
            }

            // A device owned by someone else cannot be added here, so the stored device is cleared
            // and the flow exits.
            if (selectedDevice.OwnedByOther)
            {
                State.DiscoveredDevice = null;
                return DdiStep.Exit;
            }

            State.DiscoveredDevice = selectedDevice.BridgeDevice;

            if (State.Source == DdiScanSource.HomeDevices)
            {
                if (ProtocolConfig.For(selectedDevice.ProtocolId).AllowUserSelectSoftDevice)
                {
                    return DdiStep.SoftDeviceSelect;
                }

                // Precondition: the device reports at least one soft device. With a single version
                // its default is taken and the flow goes straight to Add; a soft device with
                // versions 1 and 2 goes to VersionSelect instead.
                var softDevice = selectedDevice.SoftDevices[0];
                State.SelectedSoftDeviceName = softDevice.Name;
                if (softDevice.VersionCount == 1)
                {
                    var version = selectedDevice.SoftDevices[0].DefaultVersion;
                    State.SelectedSoftDeviceVersion = version.Version;
                    return DdiStep.Add;
                }

                return DdiStep.VersionSelect;
            }

            // Sources other than HomeDevices take name and version from the scan target, which
            // must be set on this path.
            State.SelectedSoftDeviceName = State.Target.SoftDeviceName;
            State.SelectedSoftDeviceVersion = State.Target.Version;
            return DdiStep.Add;
        }

        public DiscoveryType DetermineDiscoveryType()
        {
            return State.DetermineDiscoveryType();
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await RefreshInternalAsync(cancellationToken: cancellationToken, force: false);
        }

        /// <summary>
        /// AllAutoDiscoverable passes no protocol, soft device or version; FilteredAutoDiscoverable
        /// passes the target's values; any other type also enables debug events and hands over the
        /// state's discovery config.
        /// </summary>
        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            var discoveryType = DetermineDiscoveryType();
            if (discoveryType == DiscoveryType.AllAutoDiscoverable)
            {
                return await StartObservingAsync(null, null, null, false, null, ctoken: cancellationToken);
            }

            if (discoveryType == DiscoveryType.FilteredAutoDiscoverable)
            {
                DdiScanTarget target = State.Target;
                return await StartObservingAsync(target.ProtocolId, target.SoftDeviceName, target.Version, false, null, ctoken: cancellationToken);
            }

            {
                DdiScanTarget target = State.Target;
                return await StartObservingAsync(target.ProtocolId, target.SoftDeviceName, target.Version, true, State.DiscoveryConfig, ctoken: cancellationToken);
            }
        }

        private async Task<bool> StartObservingAsync(string protocolId,
            string softDevice,
            string softDeviceVer,
            bool withDebugEvents,
            JObject discoveryConfig,
            CancellationToken ctoken)
        {
            // Runs as the start callback of StartDiscoveryAsync. A null softDevice stored here is
            // what lets GetStats and ReconstructList count developer devices. Events are detached
            // before attaching, so a restart re-registers from a detached state.
            void OnStart()
            {
                Reset();
                HasDeveloperDevices = false;
                FilteredSoftDevice = softDevice;
                FilteredProtocol = protocolId;
                DetachEvents();
                AttachEvents();
            }

            return await StartDiscoveryAsync(State.BridgeName, protocolId, softDevice, softDeviceVer, withDebugEvents, discoveryConfig, OnStart, ctoken);
        }

        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection,
            CancellationToken ctoken)
        {
            void OnDone()
            {
                HasDeveloperDevices = false;
                FilteredSoftDevice = null;
                DetachEvents();
                Reset();
            }

            return await StopDiscoveryAsync(OnDone, ctoken);
        }

        void AttachEvents()
        {
            AppContext.DataModel.StartListenHomeBridgeList(this);
        }

        void DetachEvents()
        {
            AppContext.DataModel.StopListenHomeBridgeList(this);
        }

        /// <summary>
        /// Flipping the flag alone changes nothing shown, because the lists hold only what passed
        /// ShouldInclude; the rebuild re-filters the full collection.
        /// </summary>
        public void ToggleShowDeveloperMode()
        {
            ShowDeveloperDevices = !ShowDeveloperDevices;
            ReconstructList();
        }

        /// <summary>
        /// Checks run in order, and the first failing one logs its reason and excludes the device.
        /// With ShowKnownDevices false, every non-developer device is hidden, so only developer
        /// devices remain.
        /// </summary>
        bool ShouldInclude(DdiDevice dev)
        {
            if (dev.Ignore)
            {
                Log.Debug($"Ignoring discovered device {dev.DiscoveryId}, because Ignore=true");
                return false;
            }

            if (!ShowKnownDevices && !dev.IsDeveloper)
            {
                Log.Debug($"Ignoring discovered device {dev.DiscoveryId}, because known devices are not shown");
                return false;
            }

            if (!ShowDeveloperDevices && dev.IsDeveloper)
            {
                Log.Debug($"Ignoring discovered device {dev.DiscoveryId}, because developer devices are not shown");
                return false;
            }

            if (!ShowOwnedByOthers && dev.OwnedByOther)
            {
                Log.Debug($"Ignoring discovered device {dev.DiscoveryId}, because devices owned by others are not shown");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Developer devices are counted over the full collection, not the filtered lists, so
        /// hiding them keeps HasDeveloperDevices true and the toggle can bring them back.
        /// ShowSuspendNote is not recomputed here.
        /// </summary>
        void ReconstructList()
        {
            Reset();
            int developerCount = 0;
            var list = AllDiscoveredDevices.ToList();
            foreach (var dev in list)
            {
                Add(dev);
                if (dev.IsDeveloper && FilteredSoftDevice == null) developerCount++;
            }

            HasDeveloperDevices = developerCount > 0;
        }

        /// <summary>
        /// Returns (developerCount, suspendableCount) for one list. Developer devices count only
        /// while no soft device filter is set: two developer devices and one suspendable device
        /// give (2, 1) unfiltered and (0, 1) with a soft device filter.
        /// </summary>
        Tuple<int, int> GetStats(ObservableCollection<DdiDevice> list)
        {
            int developerCount = 0;
            int suspendableCount = 0;
            var l = list.ToList();

            foreach (var dev in l)
            {
                if (dev.IsDeveloper && FilteredSoftDevice == null) developerCount++;
                if (dev.IsSuspendable) suspendableCount++;
            }

            return new Tuple<int, int>(developerCount, suspendableCount);
        }

        /// <summary>
        /// Sums both visible lists, so devices hidden by the filters do not raise either flag.
        /// </summary>
        void DetermineDeveloper()
        {
            int developerCount = 0;
            int suspendableCount = 0;

            var stats = GetStats(DiscoveredDevices);
            developerCount += stats.Item1;
            suspendableCount += stats.Item2;

            stats = GetStats(AlreadyAddedDevices);
            developerCount += stats.Item1;
            suspendableCount += stats.Item2;

            HasDeveloperDevices = developerCount > 0;
            ShowSuspendNote = suspendableCount > 0;
        }

        /// <summary>
        /// The error callback stores a localized message naming the device, together with the
        /// exception. On success the device is marked as already requested and a sharing message
        /// key goes to the platform app; any other result returns false.
        /// </summary>
        public async Task<bool> RequestPermitAsync(DdiDevice device, CancellationToken ctoken)
        {
            var errCallback = new DataBroker.OnErrorHandler(errorArgs =>
            {
                Error.Set(I18N.Format(I18N.BridgeFailedToRequestPermit, device.Name), errorArgs.Ex);
                return true;
            });

            var result = await DataBroker.RequestShareDeviceAsync(device.HwId, errCallback, ctoken);
            if (result.Succeeded)
            {
                device.AccessAlreadyRequested = true;
                AppContext.PlatformApp.HandleNum(NewUserMessage.Key.Sharing1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A negative search result is the complement of the insertion point: in [A, C], inserting
        /// B yields -2, and ~(-2) = 1 places it between them. When an equal element is found, the
        /// new device goes in at that index, ahead of it.
        /// </summary>
        void Insert(DdiDevice device, ObservableCollection<DdiDevice> list)
        {
            var comparer = new DdiDeviceComparer();
            int index = list.BinarySearch(device, comparer);
            if (index < 0) list.Insert(~index, device);
            else list.Insert(index, device);
        }

        void Add(DdiDevice dev)
        {
            if (ShouldInclude(dev))
            {
                // The AlreadyAdded flag picks the list; excluded devices are not shown but remain
                // in the full collection.
                Insert(dev, dev.AlreadyAdded ? AlreadyAddedDevices : DiscoveredDevices);
            }
        }

        /// <summary>
        /// Removing from both lists covers either placement without checking the flag; removing an
        /// absent item leaves a list unchanged.
        /// </summary>
        void Remove(DdiDevice dev)
        {
            DiscoveredDevices.Remove(dev);
            AlreadyAddedDevices.Remove(dev);
        }

        /// <summary>
        /// Removing then adding re-applies the filter and puts the new item at its sorted position,
        /// which may be in the other list.
        /// </summary>
        void Replace(DdiDevice newItem, DdiDevice oldItem)
        {
            Remove(oldItem);
            Add(newItem);
        }

        void Reset()
        {
            DiscoveredDevices.Clear();
            AlreadyAddedDevices.Clear();
        }

        /// <summary>
        /// Runs on every home bridge list event. Without a target nothing is checked; otherwise any
        /// availability other than Available is mapped and reported through ScanInterrupted, if a
        /// handler is attached.
        /// </summary>
        void CheckIfCanContinue()
        {
            if (!State.HasTarget) return;

            var target = State.Target;
            var result = AppContext.DataModel.CanScan(
                protocolId: target.ProtocolId);
            if (result != ScanAvailability.Available)
            {
                ScanInterrupted?.Invoke(ScanUtil.Map(result));
            }
        }

        //--- Events processing
        public void ItemAdded(HomeBridge item, int index)
        {
            CheckIfCanContinue();
        }

        public void ItemRemoved(HomeBridge item, int index)
        {
            CheckIfCanContinue();
        }

        public void ItemReplaced(HomeBridge newItem, HomeBridge oldItem, int index)
        {
            CheckIfCanContinue();
        }

        public void CollectionSet(List<HomeBridge> items)
        {
            CheckIfCanContinue();
        }
    }
}
