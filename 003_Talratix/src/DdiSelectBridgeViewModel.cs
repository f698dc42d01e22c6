/*
 * Lets the user pick which home bridge runs a scan for the target protocol. Each bridge from the
 * data model is wrapped as a DdiBridge carrying its scan availability and sorted into an available
 * or unavailable list, with the local bridge first and the rest by name. Both lists are rebuilt in
 * full on start and on every bridge-list event. The chosen bridge's name, or an empty name for the
 * all-bridges entry, is written back into the shared DdiState.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix
{
    class DdiBridgeComparer : IComparer<DdiBridge>
    {
        /// <summary>
        /// Local bridges sort ahead of other bridges; the remaining bridges are ordered by name
        /// with string.Compare, so "Attic" comes before "Garage".
        /// </summary>
        public int Compare(DdiBridge x, DdiBridge y)
        {
            if (x.IsLocal) return -1;
            if (y.IsLocal) return 1;
            return string.Compare(x.Name, y.Name);
        }
    }

    class DdiBridge : BaseObservable
    {
        readonly string protocolId;

        public string Name { get; private set; }

        public string DisplayName => IsLocal ? I18N.Format(I18N.DdiSelectBridgeCurrentBridgeDisplayName, Name) : Name;

        public string Platform { get; private set; }

        public bool CanScan => Availability == ScanAvailability.Available;

        public ScanAvailability Availability { get; private set; }

        /// <summary>
        /// Maps the availability to a localized explanation; only the protocol-not-enabled and
        /// protocol-not-supported cases insert the protocol's display name, and Available gives an
        /// empty string.
        /// </summary>
        public string Reason
        {
            get
            {
                switch (Availability)
                {
                    case ScanAvailability.Available:
                        return string.Empty;
                    case ScanAvailability.NeedsUpdate:
                        return I18N.String(I18N.DdiScanAvailabilityNeedsUpdate);
                    case ScanAvailability.NotConnected:
                        return I18N.String(I18N.DdiScanAvailabilityNotConnected);
                    case ScanAvailability.ProtocolNotKnown:
                        return I18N.String(I18N.DdiScanAvailabilityProtocolNotKnown);
                    case ScanAvailability.ProtocolNotEnabled:
                        return I18N.Format(I18N.DdiScanAvailabilityProtocolNotEnabled, ProtocolConfig.For(protocolId).DisplayName);
                    case ScanAvailability.ProtocolNotSupported:
                        return I18N.Format(I18N.DdiScanAvailabilityProtocolNotSupported, ProtocolConfig.For(protocolId).DisplayName);
                    default:
                        return string.Empty;
                }
            }
        }

        public bool IsLocal { get; private set; }
        public bool IsAllBridges { get; }

        /// <summary>
        /// Backs the all-bridges entry only: its protocol id is empty and IsAllBridges is set,
        /// while the other properties come from the initializer in AllBridgesItem.
        /// </summary>
        private DdiBridge()
        {
            protocolId = string.Empty;
            IsAllBridges = true;
        }

        public DdiBridge(HomeBridge bridge, ScanAvailability avail, string protocolId)
        {
            this.protocolId = protocolId;
            IsAllBridges = false;
            Update(bridge, avail);
        }

        /// <summary>
        /// Copies name, local flag and platform from the bridge and notifies every property at
        /// once, since DisplayName, CanScan and Reason derive from these values.
        /// </summary>
        public void Update(HomeBridge bridge, ScanAvailability avail)
        {
            Name = bridge.Name;
            IsLocal = bridge.IsLocal;
            Platform = bridge.Platform;
            Availability = avail;
            OnAllPropertiesChanged();
        }

        /// <summary>
        /// The entry is marked Available so it counts as scannable; Update places it at the list
        /// head directly rather than through the comparer.
        /// </summary>
        public static DdiBridge AllBridgesItem()
        {
            return new DdiBridge
            {
                Name = I18N.String(I18N.DdiSelectBridgeAllBridgesItem),
                Platform = string.Empty,
                IsLocal = false,
                Availability = ScanAvailability.Available
            };
        }
    }

    class DdiSelectBridgeViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeBridge>
    {
        DdiBridgeComparer comparer = new DdiBridgeComparer();
        DdiBridge selectedBridge;

        public ObservableCollection<DdiBridge> AvailableBridges { get; } = new ObservableCollection<DdiBridge>();

        public ObservableCollection<DdiBridge> UnavailableBridges { get; } = new ObservableCollection<DdiBridge>();

        public bool CanScan => AvailableBridges.Count > 0;

        public DdiBridge SelectedBridge

        {
            get => selectedBridge;
            set
            {
                selectedBridge = value;
                OnPropertyChanged(nameof(SelectedBridge));
            }
        }

        public bool AllowScanOnAllBridges => State.AllowScanOnAllBridges;

        public string ProtocolInfo { get; private set; }

        public bool ShowProtocolInfo { get; private set; }

        public bool ShowAvailable => AvailableBridges.Count > 0;

        public bool ShowUnavailable => UnavailableBridges.Count > 0;
        public bool ShowBoth => ShowAvailable && ShowUnavailable;

        public DdiState State { get; }

        /// <summary>
        /// The config step comes before discovery whenever the state says a configuration is still
        /// needed.
        /// </summary>
        public DdiStep NextStep
        {
            get
            {
                if (State.NeedsConfig)
                {
                    return DdiStep.Config;
                }

                return DdiStep.Discover;
            }
        }

        public string Subtitle => I18N.String(AllowScanOnAllBridges ? I18N.DdiSelectBridgeNoteMany : I18N.DdiSelectBridgeNoteOneOnly);

        /// <summary>
        /// The protocol's setup instructions are read once; they are shown only when no bridge can
        /// scan.
        /// </summary>
        public DdiSelectBridgeViewModel(string json)
        {
            State = new DdiState(json);
            ProtocolInfo = ProtocolConfig.For(State.ProtocolId).Instructions.SetupInstructions;
        }

        /// <summary>
        /// Update runs right after registering, so the lists are filled without waiting for the
        /// first bridge-list event.
        /// </summary>
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            AppContext.DataModel.StartListenHomeBridgeList(this);
            Update();
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            AppContext.DataModel.StopListenHomeBridgeList(this);
            return Task.FromResult(true);
        }


        /// <summary>
        /// Precondition: a bridge is selected; SelectedBridge is null when no bridge is available.
        /// </summary>
        public void ApplySelectedBridge()
        {
            if (SelectedBridge.IsAllBridges)
            {
                State.BridgeName = string.Empty; //all bridges
            }
            else
            {
                State.BridgeName = SelectedBridge.Name;
            }
        }

        /// <summary>
        /// Clears both lists and classifies each bridge afresh. With two available bridges and
        /// scanning on all bridges allowed, the all-bridges entry is prepended, giving three rows;
        /// with one available bridge it is omitted. The selection resets to the first row on every
        /// rebuild, and the final notification refreshes the Show* and CanScan values derived from
        /// the counts.
        /// </summary>
        void Update()
        {
            var bridges = AppContext.DataModel.GetHomeBridgeList();
            var protocolId = State.Target.ProtocolId;

            AvailableBridges.Clear();
            UnavailableBridges.Clear();

            var availBridges = new List<DdiBridge>();
            var unavailBridges = new List<DdiBridge>();

            foreach (var b in bridges)
            {
                var result = AppContext.DataModel.CanScan(b, protocolId);
                if (result == ScanAvailability.Available)
                {
                    availBridges.Add(new DdiBridge(b, result, protocolId));
                }
                else
                {
                    unavailBridges.Add(new DdiBridge(b, result, protocolId));
                }
            }

            foreach (var b in availBridges) Insert(b, AvailableBridges);
            foreach (var b in unavailBridges) Insert(b, UnavailableBridges);

            // add 'all bridges' item only if multiple bridges available
            if (State.AllowScanOnAllBridges && AvailableBridges.Count > 1)
            {
                var item = DdiBridge.AllBridgesItem();
                AvailableBridges.Insert(0, item);
            }

            SelectedBridge = AvailableBridges.Count > 0 ? AvailableBridges[0] : null;
            ShowProtocolInfo = AvailableBridges.Count == 0;

            OnAllPropertiesChanged();
        }

        //--- Events processing

        public void ItemAdded(HomeBridge item, int index)
        {
            Update();
        }

        public void ItemRemoved(HomeBridge item, int index)
        {
            Update();
        }

        public void ItemReplaced(HomeBridge newItem, HomeBridge oldItem, int index)
        {
            Update();
        }

        public void CollectionSet(List<HomeBridge> items)
        {
            Update();
        }


        /// <summary>
        /// Same sorted insert as the scan list: a negative search result is the complement of the
        /// insertion point.
        /// </summary>
        void Insert(DdiBridge vm, ObservableCollection<DdiBridge> list)
        {
            int index = list.BinarySearch(vm, comparer);
            if (index < 0) list.Insert(~index, vm);
            else list.Insert(index, vm);
        }
    }
}
