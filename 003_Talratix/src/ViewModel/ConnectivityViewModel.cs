/*
 * Mirrors the data model's home bridge list into a sorted observable collection that holds only
 * bridges owned by the current user. Starting observation subscribes to session proxy state and
 * bridge list changes, then seeds the collection from the current list. Later add, remove and
 * replace events keep it in step. Every insertion goes through Insert, which keeps the order
 * defined by BridgeComparer.
 */
using Talratix.Message;
using Talratix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class ConnectivityViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeBridge>
    {
        public ObservableCollection<BridgeVM> Bridges { get; } = new ObservableCollection<BridgeVM>();

        BridgeComparer comparer = new BridgeComparer();

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            SessionProxyConnectionStateMessage.Subscribe(SessionProxyStateChanged);
            AppContext.DataModel.StartListenHomeBridgeList(this);

            var bridges = AppContext.DataModel.GetHomeBridgeList();

            CollectionSet(bridges);

            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            SessionProxyConnectionStateMessage.Unsubscribe(SessionProxyStateChanged);
            AppContext.DataModel.StopListenHomeBridgeList(this);
            return Task.FromResult(true);
        }

        public void ItemAdded(HomeBridge item, int index)
        {
            // An existing entry with the same name and owner is updated in place rather than
            // duplicated; a new one is added only when the current user owns it.
            var vm = Bridges.FirstOrDefault(x => x.BridgeName == item.Name && x.BridgeOwnerName == item.OwnerName);
            if (vm != null)
            {
                vm.Update(item);
            }
            else if (item.OwnerName == AppContext.CurrentUserUsername)
            {
                vm = new BridgeVM(item);
                Insert(vm, Bridges);
            }
        }

        public void ItemRemoved(HomeBridge item, int index)
        {
            var vm = Bridges.FirstOrDefault(x => x.BridgeName == item.Name && x.BridgeOwnerName == item.OwnerName);
            if (vm != null)
            {
                Bridges.Remove(vm);
            }
        }

        public void ItemReplaced(HomeBridge newItem, HomeBridge oldItem, int index)
        {
            // Looked up by the old item's name and owner; a replaced bridge that is not already
            // shown is not added.
            var vm = Bridges.FirstOrDefault(x => x.BridgeName == oldItem.Name && x.BridgeOwnerName == oldItem.OwnerName);
            if (vm != null)
            {
                vm.Update(newItem);
            }
        }

        public void CollectionSet(List<HomeBridge> items)
        {
            Bridges.Clear();
            foreach (var item in items)
            {
                if (item.OwnerName == AppContext.CurrentUserUsername)
                {
                    var vm = new BridgeVM(item);
                    Insert(vm, Bridges);
                }
            }
        }

        public void SessionProxyStateChanged(SessionProxyConnectionStateMessage msg)
        {
            // On disconnect every shown bridge is switched to an unknown state; other statuses
            // change nothing.
            if (msg.ConnectionStatus == SessionProxyConnectionStateMessage.Status.Disconnected)
            {
                foreach (var bridge in Bridges)
                {
                    bridge.MakeUnknown();
                }
            }
        }

        void Insert(BridgeVM vm, ObservableCollection<BridgeVM> list)
        {
            // Relies on the list already being sorted by the comparer. A negative result is the
            // bitwise complement of the insertion point, so -3 gives index 2; a match inserts at
            // the found index, ahead of the equal entry.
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
    }
}
