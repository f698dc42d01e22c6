/*
 * Supplies the activity and alert feeds of one app, identified by its name and its owner's
 * username, on top of ActivityProvider. Initialising or refreshing loads activities first and
 * loads alerts only if that step succeeds, so false means one of the two stages failed. Observing
 * registers activity and alert listeners with CloudCache and then asks DataBroker to follow the
 * stream; stopping undoes both in the same order. Paging asks DataBroker for entries older than
 * the last item already in a feed. When the home app list replaces this app's entry, the stored
 * name follows the new name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;
using Talratix.SwaggerV2.Model;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;

namespace Talratix.ViewModel
{
internal class AppActivityViewModel : ActivityProvider, DataModel.IDataCollectionChangedHandler<HomeApp>
{
	/// <summary>
	/// Can change at runtime through ItemReplaced; every later DataBroker and CloudCache call uses
	/// the current value.
	/// </summary>
	private string AppName;
	private string ownerName;

	public AppActivityViewModel(String appName, string ownerName) : base()
	{
		AppName = appName;
		this.ownerName = ownerName;
	}

	protected async override Task<bool> InitInternalAsync(System.Threading.CancellationToken cancellationToken)
	{
		// A failed activity load short-circuits, so alerts are not fetched and false is returned.
		var initialized = await RefreshActivitiesAsync(cancellationToken);
		if (initialized)
			initialized = await RefreshAlertsAsync(cancellationToken);
		return initialized;
	}

	protected async override Task<bool> RefreshInternalAsync(System.Threading.CancellationToken cancellationToken, bool force)
	{
		var refreshed = await RefreshActivitiesAsync(cancellationToken, force);
		if (refreshed)
			refreshed = await RefreshAlertsAsync(cancellationToken, force);
		return refreshed;
	}

	protected async override Task<bool> StartObservingInternalAsync(System.Threading.CancellationToken cancellationToken)
	{
		// If base observing fails, no listeners are registered and no follow request is sent.
		if (!await base.StartObservingInternalAsync(cancellationToken)) return false;

		CloudCache.StartListenAppActivityStream(ActivityListener, AppName, ownerName);
		CloudCache.StartListenAppAlertStream(AlertListener, AppName, ownerName);
		// The result reflects only the follow request; both listeners are registered before it is
		// sent, whatever its outcome.
		return (await DataBroker.FollowAppActivityStreamAsync(AppName, ownerName, DefaultErrorHandler, cancellationToken)).Succeeded;
	}

	protected async override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, System.Threading.CancellationToken ctoken)
	{
		if (!await base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken))
			return false;

		CloudCache.StopListenAppActivityStream(ActivityListener, AppName, ownerName);
		CloudCache.StopListenAppAlertStream(AlertListener, AppName, ownerName);
		return (await DataBroker.UnfollowAppActivityStreamAsync(AppName, ownerName, DefaultErrorHandler, ctoken, sessionProxyDisconnection)).Succeeded;
	}

	protected async override Task<List<Activity>> FetchInitialActivityListAsync(System.Threading.CancellationToken cancellationToken, bool invalidate)
	{
		// The fourth argument is false here and true in FetchInitialAlertListAsync, which is the
		// only difference between the two fetches; null tells the caller the load failed.
		var result = await DataBroker.GetAppActivityStreamAsync(AppName, ownerName, null, false, CreateErrorHandler(I18N.String(I18N.AdpCouldNotFetchActivity)), cancellationToken, invalidate);
		if (!result.Succeeded)
			return null;

		return result.Data;
	}

	protected async override Task<List<Activity>> FetchInitialAlertListAsync(System.Threading.CancellationToken cancellationToken, bool invalidate)
	{
		var result = await DataBroker.GetAppActivityStreamAsync(AppName, ownerName, null, true, CreateErrorHandler(I18N.String(I18N.AdpCouldNotFetchAlerts)), cancellationToken, invalidate);
		if (!result.Succeeded)
			return null;

		return result.Data;
	}
	
	/// <summary>
	/// The cursor is the local timestamp and order of the feed's last entry, so an empty list sends
	/// null for both. Entries are cast to ActivityViewModel, so the feed must hold only that type.
	/// The int? from DataBroker is returned without checking Succeeded.
	/// </summary>
	async System.Threading.Tasks.Task<int?> FetchActivityListAsync(ObservableCollection<BaseViewModel> List, bool alertsOnly, System.Threading.CancellationToken ctoken)
	{
		DateTime? additionBefore = null;
		long? orderBefore = null;
		if (List.Count > 0) {
			additionBefore = ((ActivityViewModel)List.Last()).Activity.LocalTimestamp;
			orderBefore = ((ActivityViewModel)List.Last()).Activity.Order;
		}
			
		var result = await DataBroker.FindAppActivityStreamAsync(AppName, ownerName,
			additionBefore, orderBefore, null, null, alertsOnly, ACTIVITY_FETCH_COUNT,
			CreateErrorHandler(I18N.String(I18N.AdpCouldNotUpdateActivity)), ctoken);
		return result.Data;
	}
	
	protected async override Task<int?> FetchMoreActivitiesInternalAsync(System.Threading.CancellationToken ctoken)
	{
		return await FetchActivityListAsync(ActivityFeed, false, ctoken);
	}

	protected async override Task<int?> FetchMoreAlertsInternalAsync(System.Threading.CancellationToken ctoken)
	{
		return await FetchActivityListAsync(AlertFeed, true, ctoken);
	}

	public void ItemAdded(HomeApp item, int index)
	{
		// nothing to do
	}

	public void ItemRemoved(HomeApp item, int index)
	{
		// nothing to do
	}

	public void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
	{
		// Only the entry matching the current name and owner username counts; only the name is
		// updated, since the owner is part of the match.
		if (oldItem.Name == AppName && oldItem.Owner.Username == ownerName)
			AppName = newItem.Name;
	}

	public void CollectionSet(List<HomeApp> items) {
		// nothing to do
	}
}
}
