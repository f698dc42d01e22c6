/*
 * Keeps an observable list of the user's studio apps in step with the cloud cache. Starting to
 * observe subscribes to the cache's app list and rebuilds the list from the current studio apps.
 * The change handlers then patch the list, adding only apps flagged as studio and matching
 * existing items by their title against the app name. New apps, and apps that become studio apps,
 * go to the top, not to the index the cache reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
	internal class StudioAppsViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>
	{
		public ObservableCollection<BaseViewModel> Apps { get; } = new ObservableCollection<BaseViewModel>();

		#region Events

		public StudioAppsViewModel()
		{
		}

		protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
		{
			CloudCache.StartListenHomeAppList(this);
			// Populates right after subscribing so the list reflects the cache before the first
			// change event.
			Refresh();
			return base.StartObservingInternalAsync(cancellationToken);
		}

		protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
		{
			CloudCache.StopListenHomeAppList(this);
			return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
		}

		protected override Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
		{
			Refresh();
			return base.RefreshInternalAsync(cancellationToken, force);
		}

		#endregion

		#region Private Methods

		public void StartObserving()
		{
			CloudCache.StartListenHomeAppList(this);
		}

		public void StopObserving()
		{
			CloudCache.StopListenHomeAppList(this);
		}

		public void Refresh()
		{
			List<HomeApp> studioApps = CloudCache.GetStudioAppList();
			PopulateWith(studioApps);
		}

		private void PopulateWith(List<HomeApp> studioApps)
		{
			Apps.Clear();
			// Apps not flagged as studio are skipped, so Apps can be shorter than the cached list
			// and their indexes differ.
			if (studioApps.Count > 0)
			{
				foreach (var app in studioApps)
				{
					if(app.IsStudio)
                        Apps.Add(new StudioAppItemViewModel(app));
				}
			}

			OnAllPropertiesChanged();
		}
		#endregion

		#region IDataHandler Implementation
		public void ItemAdded(HomeApp item, int index)
		{
			if (item.IsStudio)
			{
				Apps.Insert(0, new StudioAppItemViewModel(item));
			}
		}

		public void ItemRemoved(HomeApp item, int index)
		{
			if(item.IsStudio && Apps.Count > 0)
			{
				BaseViewModel viewModel = Apps.FirstOrDefault(a => a is StudioAppItemViewModel && (a as StudioAppItemViewModel).Title == item.Name);
				if (viewModel != null) Apps.Remove(viewModel);
			}
		}

		public void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
		{
			// Four cases follow: studio to studio replaces in place, studio to non-studio removes,
			// non-studio to studio inserts at the top, and any other pair changes nothing.
			BaseViewModel viewModel = oldItem.IsStudio ? Apps.FirstOrDefault(a => a is StudioAppItemViewModel && (a as StudioAppItemViewModel).Title == oldItem.Name) : null;
			if (viewModel != null)
			{
				if (newItem.IsStudio)
				{
					int i = Apps.IndexOf(viewModel);
					Apps[i] = new StudioAppItemViewModel(newItem);
				}
				else
				{
					Apps.Remove(viewModel);
				}
			}
			else if (newItem.IsStudio)
			{
				Apps.Insert(0, new StudioAppItemViewModel(newItem));
			}
		}

		public void CollectionSet(List<HomeApp> items)
		{
			PopulateWith(items);
		}
		#endregion
	}
}
