using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// The user's own activity and alert feeds (home screen), with the count of alerts that came
    /// in since the user last looked at them.
    /// </summary>
    class ActivityProviderViewModel : ActivityProvider
    {
        /// <summary>
        /// When the alerts were last looked at (ClearAlertCount); shared by every instance so the
        /// home badge and the feed screen agree. Null: never in this run, so all alerts count.
        /// </summary>
        private static DateTime? alertsSeenAt;

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await RefreshInternalAsync(cancellationToken, false);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            bool result = await RefreshActivitiesAsync(cancellationToken, force);
            if (result)
                result = await RefreshAlertsAsync(cancellationToken, force);
            if (result)
                result = await UpdateAlertCount(true, cancellationToken);
            return result;
        }

        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            if (!await base.StartObservingInternalAsync(cancellationToken))
                return false;
            CloudCache.StartListenActivityFeed(ActivityListener);
            CloudCache.StartListenAlertFeed(AlertListener);
            return true;
        }

        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            if (!await base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken))
                return false;
            CloudCache.StopListenActivityFeed(ActivityListener);
            CloudCache.StopListenAlertFeed(AlertListener);
            return true;
        }

        /// <summary>
        /// The user has seen the alerts: the count restarts from zero now.
        /// </summary>
        public Task ClearAlertCount(CancellationToken ctoken)
        {
            alertsSeenAt = DateTime.Now;
            AlertCount = 0;
            return Task.CompletedTask;
        }

        /// <summary>
        /// With fetch, asks the cloud how many alerts came in since they were last seen.
        /// </summary>
        protected override async Task<bool> UpdateAlertCount(bool fetch, CancellationToken ctoken)
        {
            if (!fetch)
                return true;
            var result = await DataBroker.CountActivityAsync(alertsSeenAt, null, null, null, true, DefaultErrorHandler, ctoken);
            if (!result.Succeeded)
                return false;
            AlertCount = result.Data;
            return true;
        }

        protected override Task<List<Activity>> FetchInitialActivityListAsync(CancellationToken cancellationToken, bool invalidate)
        {
            return FetchFeedAsync(null, I18N.DdActivityErrorSummary, cancellationToken, invalidate);
        }

        protected override Task<List<Activity>> FetchInitialAlertListAsync(CancellationToken cancellationToken, bool invalidate)
        {
            return FetchFeedAsync(true, I18N.DdAlertErrorSummary, cancellationToken, invalidate);
        }

        protected override Task<int?> FetchMoreActivitiesInternalAsync(CancellationToken ctoken)
        {
            return FetchMoreAsync(ActivityFeed.LastOrDefault() as ActivityViewModel, null, I18N.DdActivityErrorSummary, ctoken);
        }

        protected override Task<int?> FetchMoreAlertsInternalAsync(CancellationToken ctoken)
        {
            return FetchMoreAsync(AlertFeed.LastOrDefault() as ActivityViewModel, true, I18N.DdAlertErrorSummary, ctoken);
        }

        /// <summary>
        /// Null on failure (an empty list is a valid empty feed); the handler sets the error text.
        /// </summary>
        private async Task<List<Activity>> FetchFeedAsync(bool? alertsOnly, object errorSummary, CancellationToken ctoken, bool invalidate)
        {
            var result = await DataBroker.GetActivityFeedAsync(ACTIVITY_FETCH_COUNT, alertsOnly, ErrorHandler(errorSummary), ctoken, invalidate);
            return result.Succeeded ? result.Data : null;
        }

        /// <summary>
        /// Pages on from the last loaded entry (timestamp and order); an empty feed fetches from
        /// the start.
        /// </summary>
        private async Task<int?> FetchMoreAsync(ActivityViewModel last, bool? alertsOnly, object errorSummary, CancellationToken ctoken)
        {
            var result = await DataBroker.FindActivityFeedAsync(last?.Activity.LocalTimestamp, last?.Activity.Order, null, null,
                alertsOnly, ACTIVITY_FETCH_COUNT, ErrorHandler(errorSummary), ctoken);
            return result.Data;
        }

        private DataBroker.OnErrorHandler ErrorHandler(object errorSummary)
        {
            return args =>
            {
                Util.LogEx(args.Ex);
                ActivityErrorSummary = I18N.String(errorSummary);
                ActivityErrorDetails = Util.ExToString(args.Ex);
                return true;
            };
        }
    }
}
