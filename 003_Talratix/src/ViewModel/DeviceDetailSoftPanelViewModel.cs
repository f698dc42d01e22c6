/*
 * Drives the soft-panel page for one device identified by name and owner. Initialization refreshes
 * the device detail, rebuilds the system and regular variable panels from the cache, and then
 * restores the saved debug and advanced toggles from the per-device page state. While observing,
 * it listens for variable changes, which are merged into PVars, for debug-state and lock messages
 * and for device-list replacements, and it runs a timer that refreshes timestamps. Stopping undoes
 * each of these. Variable writes and command execution go to the data broker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Talratix.Cloud;
using static Talratix.DataModel;
using Talratix.Message;
using Talratix.Model;

namespace Talratix.ViewModel {
	internal class DeviceDetailSoftPanelViewModel : BaseSoftPanelViewModel, IDataItemPropertyChangedHandler,
	    IDataCollectionChangedHandler<HomeDevice> {
		private HomeDevice HomeDevice;

		public HomeDeviceDetail Device { get; private set; }
		/// <summary>
		/// Falls back to UNKNOWN when no cached device is set.
		/// </summary>
		public DeviceHealth Health => HomeDevice?.Health ?? DeviceHealth.UNKNOWN;

		/// <summary>
		/// Only AVAILABLE and IN_USE count as connected, so a device with UNKNOWN health is treated
		/// as disconnected.
		/// </summary>
		public bool Connected => Health == DeviceHealth.AVAILABLE || Health == DeviceHealth.IN_USE;

		/// <summary>
		/// Requires the device to be both unlocked and connected; the IsLocked setter raises this
		/// property.
		/// </summary>
		public override bool SoftPanelEnabled => !IsLocked && Connected;

		private SoftPanelViewModel sysVars;

		public SoftPanelViewModel SysVars {
			get { return sysVars; }
			set {
				sysVars = value;
				OnPropertyChanged(nameof(SysVars));
			}
		}

		private bool debugEnabled;

		/// <summary>
		/// Each change is saved at once through SavePageState, which also writes the current
		/// advanced flag.
		/// </summary>
		public bool DebugEnabled {
			get { return debugEnabled; }
			set {
				debugEnabled = value;
				SavePageState();
				OnPropertyChanged(nameof(DebugEnabled));
			}
		}

		/// <summary>
		/// Advanced options are offered only to the device owner, and only when the loaded panel
		/// has advanced services.
		/// </summary>
		public bool EnableAdvanced => Device != null && PVars != null
		                                             && HomeDevice.Owner.Username == AppContext.CurrentUserUsername
		                                             && PVars.HasAdvanced;

		private bool advancedEnabled;

		public override bool EnableAdvanceOptions {
			get { return advancedEnabled; }
			set {
				// Saves only on an actual change but always raises notifications, including
				// ShowEmptyState, which depends on this flag.
				if (value != advancedEnabled) {
					advancedEnabled = value;
					SavePageState();
				}

				OnPropertyChanged(nameof(EnableAdvanceOptions));
				OnPropertyChanged(nameof(ShowEmptyState));
			}
		}

		/// <summary>
		/// The page is empty when there is no panel, no services, or only advanced services while
		/// advanced options are off.
		/// </summary>
		public bool ShowEmptyState => PVars == null
		                              || !PVars.HasServices
		                              || (!PVars.HasBasicServices && !EnableAdvanceOptions);

		/// <summary>
		/// Updates only the two keys on the state returned by the data model and then saves that
		/// same state back.
		/// </summary>
		protected void SavePageState() {
			var state = DataModel.GetDevicePageState(name, ownerName);
			state["debug"] = DebugEnabled;
			state["advanced"] = EnableAdvanceOptions;
			DataModel.SaveDevicePageState(name, ownerName, state);
		}

		private bool isLocked;

		public bool IsLocked {
			get { return isLocked; }
			set {
				isLocked = value;
				OnPropertyChanged("IsLocked");
				OnPropertyChanged(nameof(SoftPanelEnabled));
			}
		}

		private string name;
		private string ownerName;
		private Timer timestampTimer;

		public DeviceDetailSoftPanelViewModel(string name, string ownerName) {
			this.name = name;
			this.ownerName = ownerName;
		}

		protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken) {
			// The page state is restored only after a successful refresh; setting these properties
			// goes through their setters, which save the state again.
			bool result = await RefreshInternalAsync(cancellationToken, false);
			if (result) {
				var state = DataModel.GetDevicePageState(name, ownerName);
				// A missing or null key becomes false through the nullable cast.
				DebugEnabled = Util.BoolOrFalse((bool?) state["debug"]);
				EnableAdvanceOptions = Util.BoolOrFalse((bool?) state["advanced"]);
			}

			OnAllPropertiesChanged();
			return result;
		}

		protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force) {
			var result = await DataBroker.GetHomeDeviceDetailAsync(name, ownerName, DefaultErrorHandler,
				cancellationToken, false);
			if (!result.Succeeded) {
				return false;
			}

			// On success, stores the detail, looks up the cached device for health and owner
			// checks, and rebuilds both variable panels before notifying all bindings.
			Device = result.Data;
			HomeDevice = CloudCache.GetHomeDevice(name, ownerName);
			HandleFetchPvars();
			OnAllPropertiesChanged();
			return true;
		}

		protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken) {
			CloudCache.StartListenDevicePvarPropertyChanged(this, name, ownerName);
			DeviceDebugStateMessage.Subscribe(HandleDebugStateMessage);
			CloudCache.StartListenHomeDeviceList(this);

			// cause timestamps to be refreshed every minute
			timestampTimer = new Timer(state => {
				// Timer callbacks run on a thread-pool thread, so the refresh is dispatched
				// through AppContext.
				AppContext.Dispatch(() => {
					PVars.RefreshTimestamps();
				});
			}, null, Constants.TIMESTAMP_UPDATE_INTERVAL_MS, Constants.TIMESTAMP_UPDATE_INTERVAL_MS);
			DeviceLockChangedMessage.Subscribe(HandleDeviceLockChanged);
			return Task.FromResult(true);
		}

		private void HandleDeviceLockChanged(DeviceLockChangedMessage obj) {
			// Messages for other devices are ignored, and only the name is compared, not the
			// owner.
			if (obj.Name == name) {
				IsLocked = obj.IsLocked;
			}
		}

		private void HandleDebugStateMessage(DeviceDebugStateMessage obj) {
			if (obj.Id == name) {
				DebugEnabled = obj.EnableDebug;
				// Turning debug off also turns advanced options off, while turning it on leaves
				// advanced unchanged.
				EnableAdvanceOptions = DebugEnabled && EnableAdvanceOptions;
			}
		}

		protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection,
			CancellationToken ctoken) {
			CloudCache.StopListenDevicePvarPropertyChanged(this, name, ownerName);
			DeviceDebugStateMessage.Unsubscribe(HandleDebugStateMessage);
			CloudCache.StopListenHomeDeviceList(this);
			// The null check lets stop run when no timer was started, and clearing the field lets
			// a later start create a new one.
			if (timestampTimer != null) {
				timestampTimer.Dispose();
				timestampTimer = null;
			}

			DeviceLockChangedMessage.Unsubscribe(HandleDeviceLockChanged);
			return Task.FromResult(true);
		}

		private void HandleFetchPvars() {
			RebuildSysVars();
			RebuildPvars();
		}

		private void RebuildPvars() {
			// Built from the cached variables each time, so the previous PVars instance is
			// replaced rather than merged.
			PVars = new SoftPanelViewModel(CloudCache.GetDevicePVars(Device.Name, Device.Owner.Username),
				Device.SoftPanel, Device.Name);
			OnAllPropertiesChanged();
		}

		private void RebuildSysVars() {
			// System variables are read with the constructor's name and owner, and PVars with the
			// fetched device's name and owner.
			SysVars = new SoftPanelViewModel(CloudCache.GetDeviceSysVars(name, ownerName),
				Device.SoftPanel, Device.Name);
		}

		public override async Task<bool> HandleApplyAsync(VariableHolder holder, CancellationToken ctoken) {
			// Variables without the "w" operation are rejected here, before any broker call.
			if (!holder.AllowedOps.Contains("w")) {
				return false;
			}

			var result = await DataBroker.SetDevicePvarAsync(name, ownerName, holder.VariableDef.ServiceName,
				holder.VariableDef.Name, holder.Value, DefaultErrorHandler, ctoken);
			return result.Succeeded;
		}

		public override async Task<bool> ExecuteCommandAsync(CommandHolder holder, CancellationToken ctoken) {
			return await DeviceDetailUtil.ExecuteCommandAsync(holder, Device.Name, Device.Owner.Username, DataBroker,
				DefaultErrorHandler, DataModel, ctoken);
		}

		// from IDataItemPropertyChangedHandler
		public void HandlePropertyChanged(object sender, PropertyChangedEventArgs args) {
			if (sender is SoftPanelData) {
				// Merges into the existing panel without rebuilding it when all properties or
				// PVars changed.
				if (String.IsNullOrEmpty(args.PropertyName) || args.PropertyName == nameof(PVars)) {
					PVars.Merge((SoftPanelData) sender);
				}
			}
		}

		// from IDataCollectionChangedHandler
		public void ItemAdded(HomeDevice item, int index) {
		}

		// from IDataCollectionChangedHandler
		public void ItemRemoved(HomeDevice item, int index) {
		}

		// from IDataCollectionChangedHandler
		public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index) {
			// A rename arrives as a replacement: if the old name and owner match, the new name is
			// adopted and the page is reinitialized, which re-reads the page state under the new
			// name.
			if (oldItem.Name == name && oldItem.Owner.Username == ownerName) {
				name = newItem.Name;
				await InitInternalAsync(EventToken);
			}
		}

		// from IDataCollectionChangedHandler
		public void CollectionSet(List<HomeDevice> items) {
		}
	}
}
