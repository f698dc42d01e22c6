/*
 * Manages the shares of one home device, identified by Name and OwnerName. Shares come from the
 * device detail fetched through DataBroker, and issuing or revoking a share calls DataBroker
 * directly. While observing, the object listens to the CloudCache home device list; a replaced
 * entry matching this device triggers a share refresh, while additions, removals and full resets
 * are ignored.
 */
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using static Talratix.DataModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Talratix.ViewModel
{
    internal class DeviceSharingViewModel : BaseSharingViewModel, IDataCollectionChangedHandler<HomeDevice>
    {
        private HomeDeviceDetail device;

        public override string MoreInfo { get { return I18N.String(I18N.DdsAddShareMoreInfo); } }

        public DeviceSharingViewModel(string name, string ownerName, DataBroker.OnErrorHandler errorHandler)
            : base(name, ownerName, errorHandler)
        { }

        /// <summary>
        /// On failure returns a failed result with null data and keeps the previously stored
        /// device; on success stores the detail in device and hands back its Shares list.
        /// </summary>
        protected override async Task<AsyncResult<List<Share>>> GetSharesInternalAsync(CancellationToken cancellationToken, bool force)
        {
            var ret = await DataBroker.GetHomeDeviceDetailAsync(Name, OwnerName, ErrorHandler, cancellationToken, force);
            if (!ret.Succeeded)
                return new AsyncResult<List<Share>>(null, false);
            device = ret.Data;
            return new AsyncResult<List<Share>>(device.Shares, true);
        }

        /// <summary>
        /// Registers with the CloudCache list before the base observation starts;
        /// StopObservingInternalAsync removes it before the base stops.
        /// </summary>
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeDeviceList(this);
            return base.StartObservingInternalAsync(cancellationToken);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeDeviceList(this);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        /// <summary>
        /// Returns 0 when the device is not in CloudCache, otherwise its local update time.
        /// </summary>
        protected override long GetLastUpdatedTimestamp()
        {
            var item = CloudCache.GetHomeDevice(Name, OwnerName);
            if (item == null)
                return 0;
            return item.LocalUpdatedTime;
        }

        /// <summary>
        /// At least one of email or username must be set; with both null it fails without calling
        /// DataBroker.
        /// </summary>
        protected override async Task<bool> IssueShareInternalAsync(string email, string username, CancellationToken cancellationToken)
        {
            if (username == null && email == null)
                return false;
            return (await DataBroker.ShareDeviceAsync(Name, email, username, ErrorHandler, cancellationToken)).Succeeded;
        }

        protected override async Task<bool> RevokeShareInternalAsync(string email, string username, CancellationToken cancellationToken)
        {
            if (username == null && email == null)
                return false;

            // DeviceSharedMessage is sent only after a successful revoke, carrying just the device
            // name.
            var ret = await DataBroker.UnshareDeviceAsync(Name, email, username, ErrorHandler, cancellationToken);
            if (ret.Succeeded)
                DeviceSharedMessage.Send(Name);

            return ret.Succeeded;
        }

        public override string RevokePermitTitle(ShareViewModel share)
        {
            return I18N.Format(I18N.DdsRevokePermitTitle, Name, share.Name);
        }

        public override string RevokePermitMessage(ShareViewModel share)
        {
            return I18N.Format(I18N.DdsRevokePermitMessage, share.Name);
        }

        #region IObserver
        public void ItemAdded(HomeDevice item, int index)
        { }

        public void ItemRemoved(HomeDevice item, int index)
        { }

        /// <summary>
        /// Matches on the old item's name and owner username. The refresh is not forced and uses
        /// EventToken; being async void, the caller does not wait for it.
        /// </summary>
        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            if (oldItem.Name == Name && oldItem.Owner.Username == OwnerName)
            {
                await RefreshSharesAsync(EventToken, false);
            }
        }

        public void CollectionSet(List<HomeDevice> items)
        { }
        #endregion
    }
}
