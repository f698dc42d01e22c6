/*
 * Shows and edits the device links of one app. FetchApp, serialised by FetchLock, loads the app
 * detail, reads the cached HomeApp, aligns Bindings with the detail's DeviceLinks, takes the
 * status, and then selects in each binding the device its stored link points to. Observing covers
 * the home app list and every binding, and a replaced entry for this app updates the name and
 * fetches again. SaveBindingsAsync writes each binding's selected device back into its link and
 * sends the whole list, passing one locked-device error to a caller callback. Bindings can be
 * edited only by the owner while the app is stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talratix.Cloud;
using Talratix.Model;
using static Talratix.Model.SoftPanelData;
using Talratix.SwaggerV2.Client;
using Talratix.SwaggerV2.Model;
using Nito.AsyncEx;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
	internal class AppDetailDeviceBindingsViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>
	{
		private HomeApp homeApp;
		private HomeAppDetail app;

		public HomeAppDetail App
		{
			get => app;
			set
			{
				app = value;
				if (app is null == false)
				{
					// Tri-state: null for LockType.NONE, true for EXCLUSIVE, and false for any
					// other lock type.
					IsLocked = App.GetLockType() is Lock.LockType.NONE ? (bool?)null : App.GetLockType() == Lock.LockType.EXCLUSIVE;
				}
				// An empty property name announces that every property changed.
				OnPropertyChanged(string.Empty);
			}
		}

		public bool IsProcessRunning => Status is AppStatus.Started;
		public bool IsProcessStopped => Status is AppStatus.Stopped;

		/// <summary>
		/// Reads the cached homeApp; when it is null, the left side is null and is compared with
		/// the current username as is.
		/// </summary>
		public bool IsOwner
			=> homeApp?.Owner.Username == AppContext.CurrentUserUsername;
			
		public AppStatus Status
		{
			get => status;
			set
			{
				status = value;
				OnPropertyChanged(nameof(Status));
				OnPropertyChanged(nameof(IsProcessStopped));
				OnPropertyChanged(nameof(IsProcessRunning));
				// CanEditBindings depends on the status, so it is re-announced here; its IsOwner
				// part changes only through homeApp.
				OnPropertyChanged(nameof(CanEditBindings));
			}
		}

		public bool CanEditBindings
			=> IsOwner && IsProcessStopped;

		public bool HasBindings => Bindings?.Count > 0;

		public bool? IsLocked
		{
			get => isLocked;
			set
			{
				isLocked = value;
				OnPropertyChanged(nameof(IsLocked));
			}
		}

		public ObservableCollection<HomeDeviceLinkViewModel> Bindings { get; } = new ObservableCollection<HomeDeviceLinkViewModel>();

		AsyncLock FetchLock = new AsyncLock();
		private bool? isLocked;
		private string appName;
		private string ownerName;
		private AppStatus status;
		private bool savingBindings;

		public AppDetailDeviceBindingsViewModel(string appName, string ownerName) : base()
		{
			this.appName = appName;
			this.ownerName = ownerName;
		}

		protected override async Task<bool> InitInternalAsync(System.Threading.CancellationToken cancellationToken)
		{
			return await RefreshInternalAsync(cancellationToken, false);
		}

		protected override async Task<bool> RefreshInternalAsync(System.Threading.CancellationToken cancellationToken, bool force)
		{
			return await FetchApp(cancellationToken, force);
		}

		private async Task<bool> FetchApp(System.Threading.CancellationToken cancellationToken, bool force = false)
		{
			using (await FetchLock.LockAsync())
			{
				var getApp = await DataBroker.GetHomeAppDetailAsync(appName, ownerName, DefaultErrorHandler, cancellationToken, force);
				if (!getApp.Succeeded)
					return false;

				App = getApp.Data;
				homeApp = CloudCache.GetHomeApp(appName, ownerName);

				// If the bindings cannot be aligned, false is returned before the status and
				// selections are applied.
				var initialized = await UpdateBindingsAsync(cancellationToken);
				if (!initialized)
					return false;

				// Keeps the previous status when the app is not in the cache.
				Status = homeApp?.Status ?? Status;

				DisplaySelectedDevices();
				OnAllPropertiesChanged();
				return true;
			}
		}

		protected override async Task<bool> StartObservingInternalAsync(System.Threading.CancellationToken cancellationToken)
		{
			CloudCache.StartListenHomeAppList(this);
			foreach (var bind in Bindings)
				await bind.StartObservingAsync(cancellationToken);
			return true;
		}

		protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, System.Threading.CancellationToken ctoken)
		{
			CloudCache.StopListenHomeAppList(this);
			foreach (var bind in Bindings)
				await bind.StopObservingAsync(ctoken);
			return true;
		}

		public async Task<AsyncResult> SaveBindingsAsync(Action HandleCannotChangeLinkError, System.Threading.CancellationToken ctoken)
		{
			// Returns success without a server call when there is nothing to save or a save is
			// already running; savingBindings is a plain flag, not a lock.
			if (!HasBindings || savingBindings)
				return new AsyncResult(true, string.Empty);

			List<HomeDeviceLink> links = new List<HomeDeviceLink>();

			savingBindings = true;
			foreach (var binding in Bindings)
			{
				// A binding with no selected device, or a device without an IdentifyingName,
				// clears both the device name and the owner name of its link.
				if (binding.SelectedDevice?.IdentifyingName != null)
				{
					binding.Link.LinkedDeviceName = binding.SelectedDevice.IdentifyingName;
					binding.Link.LinkedDeviceOwnerName = binding.SelectedDevice.OwnerName;
				}
				else
				{
					binding.Link.LinkedDeviceName = null;
					binding.Link.LinkedDeviceOwnerName = null;
				}
				links.Add(binding.Link);
			}

			if (!(await DataBroker.ChangeAppDeviceLinksAsync(appName, links,
						(args) =>
						{
							// The API error named "DeviceLockedCannotChangeAppDeviceLinks" goes to
							// the caller's callback and returns true; any other error goes to
							// DefaultErrorHandler.
							if (args.Ex is ApiException && Util.GetErrorName((ApiException)args.Ex) == "DeviceLockedCannotChangeAppDeviceLinks")
							{
								HandleCannotChangeLinkError?.Invoke();
								return true;
							}
							return DefaultErrorHandler(args);
						},
						ctoken)).Succeeded)
			{
				savingBindings = false;
				return new AsyncResult(false, ErrorSummary);
			}
			savingBindings = false;

			return new AsyncResult(true, string.Empty);
		}

		/// <summary>
		/// For each link in the detail, the binding whose InstanceName equals the LinkName selects
		/// the first device that HomeDevice.CompareForLink matches on name and owner. If no device
		/// matches, the selection is cleared, so a link pointing to a device absent from the list
		/// shows nothing selected.
		/// </summary>
		private void DisplaySelectedDevices()
		{
			if (HasBindings)
			{
				foreach (var configLink in App.DeviceLinks)
				{
					foreach (var linkViewModel in Bindings)
					{
						if (configLink.LinkName.Equals(linkViewModel.InstanceName))
						{
							bool wasMatched = false;
							foreach (var device in linkViewModel.Devices)
							{
								if (device.IdentifyingName != null &&
								    HomeDevice.CompareForLink(device.IdentifyingName, configLink.LinkedDeviceName, device.OwnerName, configLink.LinkedDeviceOwnerName))
								{
									linkViewModel.SelectedDevice = device;
									wasMatched = true;
									break;
								}
							}

							if (wasMatched == false)
								linkViewModel.SelectedDevice = null;
						}
					}
				}
			}
			// Raised even when there are no bindings.
			OnPropertyChanged("DeviceBindingUpdated");
		}

		/// <summary>
		/// Aligns by position: excess bindings are removed from the end, the rest are updated index
		/// by index, and missing ones are appended. With 3 bindings and 5 links, indexes 0 to 2 are
		/// updated and new bindings are built for links 3 and 4; with 5 bindings and 2 links, 3 are
		/// removed and 2 are updated.
		/// </summary>
		private async Task<bool> UpdateBindingsAsync(System.Threading.CancellationToken cancellationToken)
		{
			while (Bindings.Count > App.DeviceLinks.Count)
				Bindings.RemoveAt(Bindings.Count - 1);

			int i = 0;
			while (i < Bindings.Count)
			{
				Bindings[i].Update(App.DeviceLinks[i], homeApp?.SharedByMe == true || homeApp?.IsShared == true);
				i++;
			}

			while (Bindings.Count < App.DeviceLinks.Count)
			{
				// i continues from the update loop, so each new binding takes the next unused
				// link.
				var LinkInstance = new HomeDeviceLinkViewModel(app.DeviceLinks[i++], SaveBindingsAsync, IsOwner, homeApp?.SharedByMe == true || homeApp?.IsShared == true);
				// A failed init returns false at once; bindings added earlier in this loop stay in
				// the collection.
				if (await LinkInstance.InitAsync(cancellationToken))
				{
					Bindings.Add(LinkInstance);
					// Bindings added while observing must start on their own, because
					// StartObservingInternalAsync only covered those present at that time.
					if (isObserving)
						await LinkInstance.StartObservingAsync(cancellationToken);
				}
				else
				{
					return false;
				}
			}
			return true;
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
			if (oldItem.Name == appName && oldItem.Owner.Username == ownerName)
			{
				appName = newItem.Name;
				// The name changes before FetchApp, so the refetch requests the entry under its
				// new name.
				await FetchApp(EventToken);
			}
		}

		public void CollectionSet(List<HomeApp> items) {
			// nothing to do
		}
	}
}
