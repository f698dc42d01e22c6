/*
 * Keeps an observable list of the user's studio soft devices in step with the data model.
 * Initialisation takes the model's current list, looks up the current user's display name once and
 * builds one item per device with it as the author. While observing, add, remove and replace
 * events are applied at the index they report, and a full reset rebuilds the list with the event
 * token.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
	internal class StudioDevicesViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<StudioSoftDevice>
	{
		public ObservableCollection<BaseObservable> Devices { get; } = new ObservableCollection<BaseObservable>();
		public string authorName;
		#region Events

		public StudioDevicesViewModel()
		{
		}

		protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
		{
			AppContext.DataModel.StartListenStudioSoftDeviceList(this);
			return Task.FromResult(true);
		}

		protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
		{
			AppContext.DataModel.StopListenStudioSoftDeviceList(this);
			return Task.FromResult(true);
		}

		protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
		{
			List<StudioSoftDevice> studioSoftDevices = AppContext.DataModel.GetStudioSoftDeviceList();
			return await PopulateWith(studioSoftDevices, cancellationToken);
		}

		#endregion

		#region Private Methods

		private async Task<bool> PopulateWith(List<StudioSoftDevice> softDevices, CancellationToken cancellationToken)
		{
			// Cleared before the lookup, so a failed author lookup leaves the list empty and
			// returns false.
			Devices.Clear();
			var authorResult = await DataBroker.UsersGetUserPublicInfoAsync(AppContext.CurrentUserUsername, 0, DefaultErrorHandler, cancellationToken, false);
			if(!authorResult.Succeeded)
            {
				return false;
            }
			// Kept so later change events can label new items without another lookup.
			authorName = authorResult.Data.DisplayName;
			Devices.Clear();
			if (softDevices.Count > 0)
			{
				foreach (var device in softDevices)
				{
					Devices.Add(new StudioDeviceItemViewModel(device, authorName));
				}
			}

			OnAllPropertiesChanged();
			return true;
		}
		#endregion

		#region IDataHandler Implementation
		public void ItemAdded(StudioSoftDevice item, int index)
		{
			// With an empty list the item is appended, whatever index is given.
			if(Devices.Count == 0)
			{
				Devices.Add(new StudioDeviceItemViewModel(item, authorName));
			}
			else
			{
				Devices.Insert(index, new StudioDeviceItemViewModel(item, authorName));
			}
		}

		public void ItemRemoved(StudioSoftDevice item, int index)
		{
			if (Devices.Count > 0)
			{
				// Relies on Devices being in the same order as the source list, since the event's
				// index is used directly.
				Devices.RemoveAt(index);
			}
		}

		public void ItemReplaced(StudioSoftDevice newItem, StudioSoftDevice oldItem, int index)
		{
			if (Devices.Count > 0)
			{
				Devices[index] = new StudioDeviceItemViewModel(newItem, authorName);
			}
		}

		public async void CollectionSet(List<StudioSoftDevice> items)
		{
			await PopulateWith(items, EventToken);
		}
		#endregion
	}
}
