using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// The user's action items (invitations, requests, notices), newest first. The list follows
    /// the cached items: it is rebuilt whenever the data model reports a change.
    /// </summary>
    class ActionItemListViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<ActionItem>
    {
        private readonly IActionItemNavigationHelper helper;

        public ObservableCollection<ActionItemViewModel> ActionItemList { get; } = new ObservableCollection<ActionItemViewModel>();

        public long ActionItemListCount => ActionItemList.Count;

        /// <summary>
        /// The helper opens the pages the items lead to; without one (e.g. for the count badge)
        /// the items' actions do not navigate.
        /// </summary>
        public ActionItemListViewModel(IActionItemNavigationHelper helper, CancellationToken ctoken)
        {
            this.helper = helper;
        }

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return RefreshInternalAsync(cancellationToken, false);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            var result = await DataBroker.FindActionItemsAsync(DefaultErrorHandler, cancellationToken, force);
            if (!result.Succeeded)
                return false;
            await SetItemsAsync(result.Data, cancellationToken);
            return true;
        }

        public Task<bool> RefreshActionItemsAsync(CancellationToken ctoken)
        {
            return RefreshInternalAsync(ctoken, true);
        }

        /// <summary>
        /// Deletes every item; stops at the first failure.
        /// </summary>
        public async Task<bool> DismissAllAsync(CancellationToken ctoken)
        {
            foreach (var item in ActionItemList.ToList())
            {
                if (!(await DataBroker.DeleteActionItemAsync(item.actionItem.Timestamp, DefaultErrorHandler, ctoken)).Succeeded)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up the soft device's protocol; succeeds (with the protocol id) only when the app
        /// knows the protocol and a bridge of the user supports it.
        /// </summary>
        public async Task<AsyncResult<string>> GetProtocolAsync(string softDeviceName, string releaseStatus, CancellationToken ctoken)
        {
            var result = await DataBroker.GetDeviceDetailAsync(DefaultErrorHandler, softDeviceName, null, releaseStatus, null, ctoken);
            if (!result.Succeeded)
                return new AsyncResult<string>(null, false, ErrorSummary);
            var protocolId = result.Data.ProtocolId;
            bool supported = ProtocolConfig.Known(protocolId) && CloudCache.IsBridgeProtocolSupported(protocolId);
            return new AsyncResult<string>(protocolId, supported, "");
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenActionItemList(this);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenActionItemList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Each item fills its texts and actions in its own init; an item whose init fails (a kind
        /// the UI does not show) is left out.
        /// </summary>
        private async Task SetItemsAsync(IEnumerable<ActionItem> items, CancellationToken ctoken)
        {
            var vms = (items ?? Enumerable.Empty<ActionItem>()).OrderByDescending(i => i.Timestamp)
                .Select(item => new ActionItemViewModel(item, helper, DefaultErrorHandler)).ToList();
            var shown = await Task.WhenAll(vms.Select(vm => vm.InitAsync(ctoken)));
            ActionItemList.Clear();
            for (int i = 0; i < vms.Count; i++)
                if (shown[i])
                    ActionItemList.Add(vms[i]);
            OnPropertyChanged(nameof(ActionItemListCount));
        }

        public void ItemAdded(ActionItem item, int index) => SetItemsAsync(CloudCache.GetActionItems(), EventToken).FireAndForget();

        public void ItemRemoved(ActionItem item, int index) => SetItemsAsync(CloudCache.GetActionItems(), EventToken).FireAndForget();

        public void ItemReplaced(ActionItem newItem, ActionItem oldItem, int index) => SetItemsAsync(CloudCache.GetActionItems(), EventToken).FireAndForget();

        public void CollectionSet(List<ActionItem> items) => SetItemsAsync(items, EventToken).FireAndForget();
    }
}
