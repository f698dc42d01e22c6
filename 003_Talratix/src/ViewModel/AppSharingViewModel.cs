/*
 * Manages who an installed home app is shared with, on top of a sharing base view model. Share
 * lists come from the broker's app detail call, and issue and revoke go to the broker's share and
 * unshare calls. While observing, it listens to the cache's home app list and reloads shares when
 * its own app entry is replaced. Two static helpers inspect the app's device links: one tells
 * whether a linked device belongs to someone else, the other whether any device is linked at all.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using Serilog;

namespace Talratix.ViewModel
{
    class AppSharingViewModel : BaseSharingViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>
    {
        public override string MoreInfo => I18N.String(I18N.AdsAddShareMoreInfo);

        public AppSharingViewModel(string name, string ownerName, DataBroker.OnErrorHandler errorHandler) : base(name, ownerName, errorHandler)
        {
        }

        /// <summary>
        /// Returns true at the first link whose device owner is set and differs from the current
        /// user; links with an empty owner are skipped. Example: owners empty, current user,
        /// another user gives true on the third link.
        /// </summary>
        public static bool AppHasSharedLinkedDevice(string AppName, string OwnerName)
        {
            foreach (var link in AppContext.DataModel.GetHomeApp(AppName, OwnerName).DeviceLinks)
            {
                if (!string.IsNullOrEmpty(link.LinkedDeviceOwnerName) &&
                    link.LinkedDeviceOwnerName != AppContext.CurrentUserUsername)
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasSharedLinkedDevice => AppHasSharedLinkedDevice(Name, OwnerName);

        /// <summary>
        /// Returns true when no link names a device, which includes an app with no links at all;
        /// one named link is enough for false.
        /// </summary>
        public static bool AppMissingRequiredDevices(string AppName, string OwnerName)
        {
            foreach (var link in AppContext.DataModel.GetHomeApp(AppName, OwnerName).DeviceLinks)
            {
                if (!string.IsNullOrEmpty(link.LinkedDeviceName))
                {
                    return false;
                }
            }

            return true;
        }

        public bool MissingRequiredDevices => AppMissingRequiredDevices(Name, OwnerName);

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeAppList(this);
            return base.StartObservingInternalAsync(cancellationToken);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        /// <summary>
        /// An app missing from the cache counts as timestamp 0.
        /// </summary>
        protected override long GetLastUpdatedTimestamp()
        {
            var app = CloudCache.GetHomeApp(Name, OwnerName);
            return app == null ? 0 : app.LocalUpdatedTime;
        }

        public override string RevokePermitMessage(ShareViewModel share)
        {
            return I18N.Format(I18N.AdsRevokeShareMessage, share.Name);
        }

        public override string RevokePermitTitle(ShareViewModel share)
        {
            return I18N.Format(I18N.AdsRevokeShareTitle, Name, share.Name);
        }

        protected override async Task<AsyncResult<List<Share>>> GetSharesInternalAsync(CancellationToken cancellationToken, bool force)
        {
            var data = await DataBroker.GetHomeAppDetailAsync(Name, OwnerName, ErrorHandler, cancellationToken, force);
            if (!data.Succeeded)
            {
                // A failed detail request yields a null list flagged as failed, so callers must
                // check the flag before using the list.
                return new AsyncResult<List<Share>>(null, false);
            }

            return new AsyncResult<List<Share>>(data.Data.Shares, true);
        }

        protected override async Task<bool> IssueShareInternalAsync(string email, string username, CancellationToken cancellationToken)
        {
            // With neither email nor username there is no one to share with, so the broker is not
            // called.
            if (username == null && email == null)
            {
                return false;
            }

            return (await DataBroker.ShareAppAsync(Name, email, username, ErrorHandler, cancellationToken)).Succeeded;
        }

        protected override async Task<bool> RevokeShareInternalAsync(string email, string username, CancellationToken cancellationToken)
        {
            if (username == null && email == null)
            {
                return false;
            }

            var result = await DataBroker.UnshareAppAsync(Name, email, username, ErrorHandler, cancellationToken);

            // Only a successful unshare sends AppProcessSharedMessage with the app name.
            if (result.Succeeded)
            {
                AppProcessSharedMessage.Send(Name);
            }

            return result.Succeeded;
        }

        public void CollectionSet(List<HomeApp> items) { }
        public void ItemAdded(HomeApp item, int index) { }
        public void ItemRemoved(HomeApp item, int index) { }

        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            // Matches on the old item's name and owner; replacements of other apps, and all adds,
            // removes and resets, are ignored. The reload is not forced.
            if (oldItem.Name == Name && oldItem.Owner.Username == OwnerName)
            {
                await RefreshSharesAsync(EventToken, false);
            }
        }
    }
}
