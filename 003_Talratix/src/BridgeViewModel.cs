using Android.Media;
using Android.Views;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using static Android.Provider.CallLog;

namespace Talratix
{
    // Represents a HomeBridge instance within the Connection Settings page,
    // either the current bridge, or an external bridge being managed.
    internal sealed class BridgeVM : BaseViewModel
    {
        /// <summary>
        /// Protocols holds every known protocol the bridge reports, hidden ones included;
        /// VisibleProtocols is the sorted subset shown in the list.
        /// </summary>
        private ObservableCollection<BridgeProtocolVM> protocols = new ObservableCollection<BridgeProtocolVM>();
        public ObservableCollection<BridgeProtocolVM> Protocols
        {
            get
            {
                return protocols;
            }
            private set
            {
                protocols = value;
                OnPropertyChanged("Protocols");
            }
        }

        /// <summary>
        /// Kept in descending Priority order by Insert; entries are only ever added through Insert
        /// or removed, never re-sorted.
        /// </summary>
        private ObservableCollection<BridgeProtocolVM> visibleProtocols = new ObservableCollection<BridgeProtocolVM>();
        public ObservableCollection<BridgeProtocolVM> VisibleProtocols
        {
            get
            {
                return visibleProtocols;
            }
            private set
            {
                visibleProtocols = value;
                OnPropertyChanged("VisibleProtocols");
            }
        }

        public bool Connected
        {
            get
            {
                return Status == BridgeStatus.Online;
            }
        }

        public bool ShowRestart
        {
            get
            {
                // A restart option only makes sense for the bridge running on this device, and
                // only while it is not online.
                return IsLocal && !Connected;
            }
        }

        public ErrorContext Error { get; private set; } = new ErrorContext();
        public string BridgeName { get; private set; }
        public string BridgeOwnerName { get; private set; }
        public string Platform { get; private set; } = string.Empty;
        public bool SupportsRemoteConfig { get; private set; }
        public string DisplayName
        {
            get
            {
                if (IsLocal)
                {
                    return I18N.Format(I18N.ConnPageCurrentBridgeFormat, new object[] { BridgeName });
                }

                return BridgeName;
            }
        }

        private bool isLocal = false;
        public bool IsLocal
        {
            get
            {
                return isLocal;
            }
            // Pushes the new value down to every protocol VM, since their AllowEnableDisable
            // depends on it.
            private set
            {
                isLocal = value;
                OnPropertyChanged("IsLocal");
                OnPropertyChanged("ShowRestart");
                foreach (var prot in Protocols)
                {
                    prot.IsLocal = value;
                }
            }
        }

        private BridgeStatus status;
        public BridgeStatus Status
        {
            get
            {
                return status;
            }
            // Raises Connected and ShowRestart too, because both are computed from Status.
            private set
            {
                Log.Debug($"BridgeModel status changed: {value}");
                status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("Connected");
                OnPropertyChanged("ShowRestart");
            }
        }



        public int ApiVersion { get; private set; }

        public bool NeedsUpdate
        {
            get
            {
                // Older bridges are incapable of supporting the configuration
                // interface, so we show a different view.
                if (ApiVersion < 3)
                {
                    return true;
                }

                // API >= 3 bridges could support remote configuration.
                // If we get a truly remote bridge that says it does NOT support
                // remote configuration, we also show the "Update Required" view,
                // but only if that bridge is online. If that bridge is offline,
                // we have no way to figure out if it supports remote config (all
                // the bridge model versions contain the same information), and so
                // we just have to assume it doesn't support remote config and show
                // the old UI to be safe -- otherwise we might never find out that
                // the bridge is supposed to be running. (Hence the "Connected")
                // check.
                if (Connected && !IsLocal && !SupportsRemoteConfig)
                {
                    return true;
                }

                return false;
            }
        }

        public BridgeVM(HomeBridge bridge)
        {
            Update(bridge);
        }

        // Update from a new bridge model.
        public void Update(HomeBridge bridge)
        {
            Log.Debug($"BridgeVM: Bridge updated: {bridge.Name}, connected {bridge.Connected}");

            SupportsRemoteConfig = bridge.SupportsRemoteConfig;
            BridgeName = bridge.Name;
            BridgeOwnerName = bridge.OwnerName;
            Platform = bridge.Platform;
            ApiVersion = bridge.ApiVersion;
            IsLocal = bridge.IsLocal;
            MergeProtocols(bridge);

            // Mark everything as disabled and bail if we're not connected.
            if (!bridge.Connected)
            {
                HandleDisconnect(BridgeStatus.Offline);
                return;
            }

            // Only reached when connected; an offline bridge leaves every protocol inactive
            // through HandleDisconnect instead.
            foreach (var pm in Protocols)
            {
                pm.IsActive = true;
            }

            Status = BridgeStatus.Online;
        }

        // Update protocols based on new information, filling in our Protocols
        // array and VisibleProtocols list.
        private void MergeProtocols(HomeBridge bridge)
        {
            // Build a current map of our protocols, by ID.
            var existing = ProtocolMap();
            // Build a new map of the protocols from the bridge.
            var mBridgeMap = bridge.ProtocolMap();
            foreach (var kvp in mBridgeMap)
            {
                // Ignore the protocol if it's not one we have an entry for.
                if (!ProtocolConfig.Known(kvp.Key))
                {
                    continue;
                }

                if (existing.ContainsKey(kvp.Key))
                {
                    existing[kvp.Key].Refresh(kvp.Value);
                }
                else
                {
                    // Add
                    BridgeProtocolVM.GetClient client = () => AppContext.AsyncClient;
                    // A new VM takes the bridge's IsLocal here, as Update assigned it before this add;
                    // IsActive starts true and Update sets it after the merge.
                    var pm = new BridgeProtocolVM(client, BridgeName, BridgeOwnerName, kvp.Key, kvp.Value, SupportsRemoteConfig) { IsLocal = IsLocal };
                    Protocols.Add(pm);
                    if (pm.ShouldShow)
                    {
                        Insert(pm, VisibleProtocols);
                    }
                }
            }

            // Any item from the old map that doesn't occur in the new model
            // is one we need to delete.
            foreach (var kvp in existing)
            {
                if (!mBridgeMap.ContainsKey(kvp.Key))
                {
                    RemoveProtocol(kvp.Key);
                }
            }
        }

        // Remove a protocol by ID.
        private void RemoveProtocol(string protocolId)
        {
            // Ids are unique in Protocols (ProtocolMap would throw on a duplicate), so stopping at
            // the first match in each list is enough.
            for (int i = 0; i < VisibleProtocols.Count; i++)
            {
                if (VisibleProtocols[i].Id == protocolId)
                {
                    VisibleProtocols.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < Protocols.Count; i++)
            {
                if (Protocols[i].Id == protocolId)
                {
                    Protocols.RemoveAt(i);
                    break;
                }
            }
        }

        private ProtocolComparer comparer = new ProtocolComparer();

        //Insert a protocol into the list, keeping it sorted by priority
        private void Insert(BridgeProtocolVM vm, ObservableCollection<BridgeProtocolVM> list)
        {
            // On a miss BinarySearch returns the complement of the insertion point; on a tie with
            // an equal priority the new item goes before the match.
            int index = list.BinarySearch(vm, comparer);
            if (index < 0)
            {
                list.Insert(~index, vm);
            }
            else
            {
                list.Insert(index, vm);
            }
        }

        private void HandleDisconnect(BridgeStatus status)
        {
            Error.Clear();

            // The bridge went away or something. Mark everything as disabled,
            // but don't clear the Protocols list.
            Status = status;
            foreach (var pm in Protocols)
            {
                pm.IsActive = false;
            }
        }


        // Returns the index of the protocol VM for the given id, or -1 if not found.
        private int FindProtocol(string id)
        {
            int index = 0;
            foreach (var pm in Protocols)
            {
                if (pm.Id == id)
                {
                    return index;
                }

                ++index;
            }

            return -1;
        }

        private Dictionary<string, BridgeProtocolVM> ProtocolMap()
        {
            // Dictionary.Add throws if two VMs share an Id, so Protocols must never hold
            // duplicates.
            Dictionary<string, BridgeProtocolVM> map = new Dictionary<string, BridgeProtocolVM>();
            foreach (var pm in Protocols)
            {
                map.Add(pm.Id, pm);
            }

            return map;
        }

        public BridgeProtocolVM GetProtocol(string id)
        {
            int index = FindProtocol(id);
            if (index == -1)
            {
                return null;
            }

            return Protocols[index];
        }

        // Marks the bridge as being in an unknown state.
        public void MakeUnknown()
        {
            HandleDisconnect(BridgeStatus.Unknown);
        }

    }

    //Comparator to sort bridge plugins by their priority
    class ProtocolComparer : IComparer<BridgeProtocolVM>
    {
        /// <summary>
        /// Sorts higher Priority first; priorities run 0 to 10, so the subtraction cannot overflow.
        /// Example: x at 5, y at 10 gives 5, placing y ahead of x.
        /// </summary>
        int IComparer<BridgeProtocolVM>.Compare(BridgeProtocolVM x, BridgeProtocolVM y)
        {
            return y.Priority - x.Priority;
        }
    }

}
