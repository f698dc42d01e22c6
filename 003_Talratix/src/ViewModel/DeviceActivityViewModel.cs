/*
 * Supplies the activity feed and alert feed for one device, identified by its name together with
 * its owner's username, on top of the ActivityProvider base class. Initialization and refresh load
 * activities first and load alerts only if that step succeeded. Observing registers the two
 * listeners with CloudCache and follows the device's stream through DataBroker, and stopping
 * undoes both after the base class has stopped. Initial lists and paged fetches are DataBroker
 * queries that differ between the two feeds only in one argument and in the error summary text. As
 * a HomeDevice collection handler it follows renames of its device, so later queries use the new
 * name.
 */
using Talratix.Cloud;
using Talratix.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// ViewModel that provides data for device activity
    /// </summary>
    class DeviceActivityViewModel : ActivityProvider, DataModel.IDataCollectionChangedHandler<HomeDevice>
    {
        /// <summary>
        /// The name and owner pair is the only device identity kept; every CloudCache and
        /// DataBroker call below passes both.
        /// </summary>
        public DeviceActivityViewModel(string name, string ownerName)
        {
            this.name = name;
            this.ownerName = ownerName;
        }

        /// <summary>
        /// Runs activity or alert specific initialization.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Alerts load only after activities load, so a false result means at least one of the
            // two failed, without saying which one.
            bool result = await this.RefreshActivitiesAsync(cancellationToken);
            if (result)
            {
                result = await this.RefreshAlertsAsync(cancellationToken);
            }

            return result;
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            // Same order as initialization, with force passed through to both refreshes.
            bool result = await this.RefreshActivitiesAsync(cancellationToken, force);
            if (result)
            {
                result = await this.RefreshAlertsAsync(cancellationToken, force);
            }

            return result;
        }

        /// <summary>
        /// Starts the live activity layer.
        /// </summary>
        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Subscribe to activity and alert messages from socket layer
            bool startResult = await base.StartObservingInternalAsync(cancellationToken);
            // When the base class fails to start, neither listener is registered and no server
            // subscription is requested.
            if (!startResult)
            {
                return false;
            }
            // The local listeners are registered before the server follow request, and this method
            // does not remove them if that request fails.
            CloudCache.StartListenDeviceActivityStream(ActivityListener, name, ownerName);
            CloudCache.StartListenDeviceAlertStream(AlertListener, name, ownerName);

            // Subscribe to server to get updated device and protocol status from server
            var subscriptionResult = await DataBroker.FollowDeviceActivityStreamAsync(name, ownerName, DefaultErrorHandler, cancellationToken);
            // The result reflects only the server subscription, since the local registrations
            // return nothing.
            return subscriptionResult.Succeeded;
        }

        /// <summary>
        /// Stops the live activity layer.
        /// </summary>
        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            // Unsubscribe from messages from socket layer
            bool stopResult = await base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
            // A base-class failure returns before the listeners are removed or the stream is
            // unfollowed.
            if (!stopResult)
            {
                return false;
            }
            CloudCache.StopListenDeviceActivityStream(ActivityListener, name, ownerName);
            CloudCache.StopListenDeviceAlertStream(AlertListener, name, ownerName);

            // sessionProxyDisconnection is forwarded to DataBroker as the last argument.
            var unsubscribeResult = await DataBroker.UnfollowDeviceActivityStreamAsync(name, ownerName, DefaultErrorHandler, ctoken, sessionProxyDisconnection);
            return unsubscribeResult.Succeeded;
        }

        protected override async Task<List<Activity>> FetchInitialActivityListAsync(CancellationToken cancellationToken, bool invalidate)
        {
            // The fourth argument is null here and true in FetchInitialAlertListAsync; apart from
            // the error summary text, that is the only difference between the two initial queries.
            DataResult<List<Activity>> queryResult = await DataBroker.GetDeviceActivityStreamAsync(name,
                                                                                               ownerName,
                                                                                               null, // Activity type
                                                                                               null,
                                                                                               args =>
                                                                                               {
                                                                                                   // The handler logs the exception, fills both error
                                                                                                   // properties for display, and returns true to
                                                                                                   // DataBroker.
                                                                                                   Util.LogEx(args.Ex);
                                                                                                   this.ActivityErrorSummary = I18N.String(I18N.DdActivityErrorSummary);
                                                                                                   this.ActivityErrorDetails = Util.ExToString(args.Ex);
                                                                                                   return true;
                                                                                               },
                                                                                               cancellationToken, invalidate);

            // Returning null rather than an empty list lets the caller tell a failed query from a
            // device with no activity.
            if (!queryResult.Succeeded)
            {
                // Error will be logged by delegate so no need to
                // do anything here except return null.
                return null;
            }

            return queryResult.Data;
        }

        protected override async Task<List<Activity>> FetchInitialAlertListAsync(CancellationToken cancellationToken, bool invalidate)
        {
            // Passing true as the fourth argument selects the alert variant of the same DataBroker
            // query.
            DataResult<List<Activity>> queryResult = await DataBroker.GetDeviceActivityStreamAsync(name,
                                                                                                   ownerName,
                                                                                                   null, // Activity type
                                                                                                   true,
                                                                                                   args =>
                                                                                                   {
                                                                                                       Util.LogEx(args.Ex);
                                                                                                       // The alert summary text goes into the same
                                                                                                       // ActivityErrorSummary property that activity errors
                                                                                                       // use.
                                                                                                       this.ActivityErrorSummary = I18N.String(I18N.DdAlertErrorSummary);
                                                                                                       this.ActivityErrorDetails = Util.ExToString(args.Ex);
                                                                                                       return true;
                                                                                                   },
                                                                                                   cancellationToken, invalidate);

            if (!queryResult.Succeeded)
            {
                // Error will be logged by delegate so no need to
                // do anything here except return null.
                return null;
            }

            return queryResult.Data;
        }

        protected override async Task<int?> FetchMoreActivitiesInternalAsync(CancellationToken ctoken)
        {
            DateTime? startTimestamp = null;
            long? startOrder = null;

            // The paging cursor is the timestamp and Order of the last item in the feed; an empty
            // feed leaves both null. For example, if the last item has Order 42, the query asks
            // for up to ACTIVITY_FETCH_COUNT entries from that timestamp and order.
            if (ActivityFeed.Count > 0)
            {
                // The cast assumes every feed item is an ActivityViewModel; any other item type
                // throws InvalidCastException here.
                startTimestamp = ((ActivityViewModel)ActivityFeed.Last()).Activity.LocalTimestamp;
                startOrder = ((ActivityViewModel)ActivityFeed.Last()).Activity.Order;
            }

            // The seventh argument is false here and true in FetchMoreAlertsInternalAsync, which
            // is what separates the two paged queries.
            var dataResult = await DataBroker.FindDeviceActivityStreamAsync(name, ownerName, startTimestamp, startOrder, null, null, false, ACTIVITY_FETCH_COUNT, args =>
            {
                Util.LogEx(args.Ex);
                this.ActivityErrorSummary = I18N.String(I18N.DdActivityErrorSummary);
                this.ActivityErrorDetails = Util.ExToString(args.Ex);
                return true;
            }, ctoken);

            // The nullable count in Data is returned directly, whatever the query outcome.
            return dataResult.Data;
        }

        protected override async Task<int?> FetchMoreAlertsInternalAsync(CancellationToken ctoken)
        {
            DateTime? startTimestamp = null;
            long? startOrder = null;

            if (AlertFeed.Count > 0)
            {
                startTimestamp = ((ActivityViewModel)AlertFeed.Last()).Activity.LocalTimestamp;
                startOrder = ((ActivityViewModel)AlertFeed.Last()).Activity.Order;
            }

            var dataResult = await DataBroker.FindDeviceActivityStreamAsync(name, ownerName, startTimestamp, startOrder, null, null, true, ACTIVITY_FETCH_COUNT, args =>
            {
                Util.LogEx(args.Ex);
                this.ActivityErrorSummary = I18N.String(I18N.DdAlertErrorSummary);
                this.ActivityErrorDetails = Util.ExToString(args.Ex);
                return true;
            }, ctoken);

            return dataResult.Data;
        }

        /// <summary>
        /// Additions cannot change the watched device's name, so they are ignored.
        /// </summary>
        public void ItemAdded(HomeDevice item, int index)
        {
            // Ignore, we only watch names to detect an update
        }

        public void ItemRemoved(HomeDevice item, int index)
        {
            // Ignore, we only watch names to detect an update
        }

        public void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            // The old item is matched on both name and owner username, and only the name is taken
            // from the new item. For example, if the device "Kitchen" is renamed to "Pantry", the
            // stream calls made after this point use "Pantry".
            if (oldItem.Name == name && oldItem.Owner.Username == ownerName)
            {
                name = newItem.Name;
            }
        }

        public void CollectionSet(List<HomeDevice> items)
        {
            // Ignore, we only watch names to detect an update
        }

        /// <summary>
        /// name changes in ItemReplaced, while ownerName is assigned only in the constructor.
        /// </summary>
        private string name;
        private string ownerName;
    }
}
