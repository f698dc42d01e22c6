/*
 * Backs the soft-panel view of one app's custom values, identified by name and owner. Refreshing
 * loads the app detail, rebuilds PVars from its warm-start values plus the cached pvars, and reads
 * the cached HomeApp, whose status enables the panel only when the app is stopped. While
 * observing, pvar changes from CloudCache are merged into PVars, and home-app list replacements
 * are handled under eventLock: a newer entry triggers a full refresh, and otherwise a status
 * change just swaps HomeApp. Applying one variable and resetting all of them go straight to
 * DataBroker; commands and advanced options throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;
using Talratix.SwaggerV2.Model;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using System.ComponentModel;

namespace Talratix.ViewModel
{
	internal class AppDetailCustomValsViewModel : BaseSoftPanelViewModel, DataModel.IDataItemPropertyChangedHandler, DataModel.IDataCollectionChangedHandler<HomeApp>
	{
		HomeAppDetail app;
		public HomeAppDetail App
		{
			get => app;
			set
			{
				// Reference equality check, so assigning the same object skips the all-properties
				// notification.
				if (app == value) return;
				app = value;
				OnAllPropertiesChanged();
			}
		}

		HomeApp homeApp;
		HomeApp HomeApp
		{
			get => homeApp;
			set
			{
				// No equality guard; both dependent properties are re-announced on every
				// assignment, because both derive from Status.
				homeApp = value;
				OnPropertyChanged(nameof(AppStopped));
				OnPropertyChanged(nameof(SoftPanelEnabled));
			}
		}

		public bool AppStopped
			=> HomeApp?.Status == AppStatus.Stopped;

		public override bool SoftPanelEnabled
			=> AppStopped;

		public override bool EnableAdvanceOptions { 
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		string name;
		string ownerName;
		/// <summary>
		/// Serialises ItemReplaced handlers so that a rename and its refresh cannot interleave with
		/// a later event.
		/// </summary>
		private AsyncLock eventLock = new AsyncLock();

		public AppDetailCustomValsViewModel(string appName, string ownerName) : base()
		{
			name = appName;
			this.ownerName = ownerName;
		}

		protected override async Task<bool> InitInternalAsync(System.Threading.CancellationToken cancellationToken)
		{
			return await RefreshInternalAsync(cancellationToken, false);
		}

		protected override async Task<bool> RefreshInternalAsync(System.Threading.CancellationToken cancellationToken, bool force)
		{
			var result = await DataBroker.GetHomeAppDetailAsync(name, ownerName, DefaultErrorHandler, cancellationToken, force);
			if (!result.Succeeded)
				return false;

			App = result.Data;
			// Replaced on every refresh. StartObservingInternalAsync calls PVars.Merge, so a
			// refresh must have set PVars before observing starts.
			PVars = new SoftPanelViewModel(App.WarmStartValues, CloudCache.GetAppPVars(name, ownerName));
			HomeApp = CloudCache.GetHomeApp(name, ownerName);

			return true;
		}

		protected override Task<bool> StartObservingInternalAsync(System.Threading.CancellationToken cancellationToken)
		{
			CloudCache.StartListenAppPvarPropertyChanged(this, name, ownerName);
			// Merging after subscribing brings in cached values that changed since the last
			// refresh.
			PVars.Merge(CloudCache.GetAppPVars(name, ownerName));
			CloudCache.StartListenHomeAppList(this);
			return Task.FromResult(true);
		}

		protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, System.Threading.CancellationToken ctoken)
		{
			CloudCache.StopListenAppPvarPropertyChanged(this, name, ownerName);
			CloudCache.StopListenHomeAppList(this);
			return Task.FromResult(true);
		}

		public override Task<bool> ExecuteCommandAsync(CommandHolder holder, System.Threading.CancellationToken ctoken)
		{
			throw new NotSupportedException();
		}

		public async override Task<bool> HandleApplyAsync(VariableHolder holder, System.Threading.CancellationToken ctoken)
		{
			// holder.Value is cast to string and sent under the variable definition's name.
			return (await DataBroker.SetAppVarAsync(name, ownerName, holder.VariableDef.Name,
					(string)holder.Value, DefaultErrorHandler, ctoken)).Succeeded;
		}

		public async Task<bool> ResetCustomValuesAsync(System.Threading.CancellationToken ctoken)
		{
			return (await DataBroker.ResetAppVarsAsync(name, ownerName, DefaultErrorHandler, ctoken)).Succeeded;
		}

		public void HandlePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (sender is SoftPanelData)
			{
				// A null or empty PropertyName means all properties changed, so it also triggers a
				// merge.
				if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == nameof(PVars))
					PVars.Merge(sender as SoftPanelData);
			}
		}

		public void ItemAdded(HomeApp item, int index)
		{
			// nothing to do
		}

		public void ItemRemoved(HomeApp item, int index)
		{
			// nothing to do
		}

		public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
		{
			if (oldItem.Name == name && oldItem.Owner.Username == ownerName)
			{
				// The lock is held across RefreshAsync, so a second replacement waits until this
				// refresh finishes.
				using (await eventLock.LockAsync())
				{
					name = newItem.Name;
					// A new entry that compares greater than the old one reloads the whole detail;
					// otherwise only a status difference is applied, which re-announces AppStopped
					// and SoftPanelEnabled.
					if (newItem.CompareTo(oldItem) > 0)
					{
						await RefreshAsync(EventToken);
					}
					else if (newItem.Status != oldItem.Status)
					{
						HomeApp = newItem;
					}
				}
			}
		}

		public void CollectionSet(List<HomeApp> items) {
			// nothing to do
		}
	}
}
