/*
 * Manages the version picker for one device. A refresh loads the user's misc data and then the
 * device detail, under a lock that serializes device fetches. From that detail it builds the
 * current version, the list of available versions and the version history, and then selects the
 * current version. The selected version controls which sections show and whether update is
 * enabled. Updating moves the device to the selected version and reports whether an early-access
 * vetting vote should follow, and device renames in the cached list trigger a refetch under the
 * new name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using static Talratix.DataModel;
using Talratix.Message;
using Talratix.Model;

namespace Talratix.ViewModel {
	internal class DeviceDetailVersionViewModel : ConnectedViewModel, IDataCollectionChangedHandler<HomeDevice> {
		public string SoftDeviceName => device.CurrentVersion.Name;
		private bool showVersionHistory;

		public bool ShowVersionHistory {
			get { return showVersionHistory; }
			set {
				showVersionHistory = value;
				OnPropertyChanged(nameof(ShowVersionHistory));
			}
		}

		/// <summary>
		/// History is shown only when it has at least two entries.
		/// </summary>
		public bool ShowVersions => VersionHistory.Count > 1;

		private bool showAvailableVersions;

		public bool ShowAvailableVersions {
			get { return showAvailableVersions; }
			set {
				showAvailableVersions = value;
				OnPropertyChanged(nameof(ShowAvailableVersions));
			}
		}

		private List<VersionViewModel> topVersion;

		public List<VersionViewModel> TopVersion {
			get { return topVersion; }
			set {
				topVersion = value;
				OnPropertyChanged(nameof(TopVersion));
			}
		}

		private VersionViewModel currentVersion;

		public VersionViewModel CurrentVersion {
			get { return currentVersion; }
			set {
				currentVersion = value;
				OnPropertyChanged(nameof(CurrentVersion));
				// Whenever current version changes, update a few things associated with it
				OnPropertyChanged(nameof(IsCurrentVersionPrivate));
				OnPropertyChanged(nameof(IsCurrentVersionUpToDate));
				// Also notifies through the new current version object itself, so bindings on that
				// object refresh.
				CurrentVersion.OnPropertyChanged(nameof(Version));
			}
		}

		private VersionViewModel selectedVersion;

		public VersionViewModel SelectedVersion {
			get { return selectedVersion; }
			set {
				// A null selection is ignored and the previous selection is kept.
				if (value == null) {
					return;
				}

				selectedVersion = value;
				// Development versions get no top entry; any other status puts the selection alone
				// in TopVersion.
				TopVersion = SelectedVersion.ReleaseStatus == "development"
					? null
					: new List<VersionViewModel> {SelectedVersion};
				ShowVersionHistory = false; // Always hide version history after selecting a version
				OnPropertyChanged(nameof(SelectedVersion));
				OnPropertyChanged(nameof(ShouldShowVersionHistorySection));
				OnPropertyChanged(nameof(ShouldShowChangeLogSection));
				OnPropertyChanged(nameof(EnableUpdate));
			}
		}

		/// <summary>
		/// Enabled once the selected object is something other than the current version object.
		/// </summary>
		public bool EnableUpdate => SelectedVersion != CurrentVersion;

		public bool ShouldShowVersionHistorySection => !SelectedVersion.IsDevelopment && ShowVersions;
		public bool ShouldShowChangeLogSection => !SelectedVersion.IsDevelopment && !String.IsNullOrEmpty(SelectedVersion.ChangeLog);

		public bool IsCurrentVersionPrivate => CurrentVersion.IsDevelopment;
		/// <summary>
		/// Requires latest and not development; for example, IsLatest true on a development version
		/// still gives false.
		/// </summary>
		public bool IsCurrentVersionUpToDate => CurrentVersion.IsLatest && !CurrentVersion.IsDevelopment;

		private bool updateAvailable;

		public bool UpdateAvailable {
			get { return updateAvailable; }
			set {
				updateAvailable = value;
				OnPropertyChanged(nameof(UpdateAvailable));
			}
		}

		public string Name { get; private set; }

		public ObservableCollection<VersionViewModel> VersionHistory { get; } =
			new ObservableCollection<VersionViewModel>();

		public ObservableCollection<VersionViewModel> AvailableVersions { get; } =
			new ObservableCollection<VersionViewModel>();

		private HomeDeviceDetail device;
		private UserMisc user;

		private AsyncLock DeviceFetchLock = new AsyncLock();
		private string ownerName;

		public DeviceDetailVersionViewModel(string name, string ownerName) {
			Name = name;
			this.ownerName = ownerName;
		}

		public enum CanUpdateReason {
			OK,
			SHARED,
			SELECT_VERSION
		}

		public CanUpdateReason CanUpdate() {
			// A device with any shares can't be updated whatever is selected, and this check comes
			// before the selection check.
			if (device.Shares.Count > 0) {
				return CanUpdateReason.SHARED;
			}
			if (SelectedVersion == CurrentVersion) {
				return CanUpdateReason.SELECT_VERSION;
			}
			return CanUpdateReason.OK;
		}

		protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken) {
			return await RefreshInternalAsync(cancellationToken, false);
		}

		protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force) {
			// User data is needed later to check existing vetting votes, and a failure here stops
			// the refresh before the device is fetched.
			var result = await DataBroker.GetUserMiscAsync(DefaultErrorHandler, cancellationToken, force);
			if (result.Succeeded) {
				user = result.Data;
			} else {
				return false;
			}

			return await FetchDevice(cancellationToken, force);
		}

		protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken) {
			CloudCache.StartListenHomeDeviceList(this);
			return base.StartObservingInternalAsync(cancellationToken);
		}

		protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection,
			CancellationToken ctoken) {
			CloudCache.StopListenHomeDeviceList(this);
			return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
		}

		private async Task<bool> FetchDevice(CancellationToken cancellationToken, bool invalidate = false) {
			// The lock keeps a refresh and a rename-triggered fetch from interleaving their
			// updates to the device and the version lists.
			using (await DeviceFetchLock.LockAsync()) {
				var softDevResult = await DataBroker.GetHomeDeviceDetailAsync(Name, ownerName, DefaultErrorHandler,
					cancellationToken, invalidate);
				if (!softDevResult.Succeeded) {
					return false;
				}

				device = softDevResult.Data;
				// The current version is built first because RefreshVersions compares every entry
				// against it.
				CurrentVersion = new VersionViewModel(device.CurrentVersion, false);
				RefreshVersions();
				OnAllPropertiesChanged();
				return true;
			}
		}

		/// <summary>
		/// Update the device using the selected version
		/// </summary>
		/// <returns>
		/// SUCCESSFUL_UPDATE:              if update is successful or nothing needed updating,
		/// SUCCESSFUL_UPDATE_WITH_EA_VOTE: if update is successful and we need to show vetting vote dialog,
		/// FAILED:                         if the update fails
		/// </returns>
		public async Task<DeviceVersionUpdateResult> UpdateDeviceVersionAsync(CancellationToken ctoken) {
			var oldVersion = CurrentVersion;
			var newVersion = SelectedVersion.DeviceVersion.Version;
			bool showVettingVoteDialogAfterUpdate = false;
			// The vote prompt applies only when leaving an experimental version; it is skipped if
			// the user already voted on that exact version or if the vote check fails or returns
			// false.
			if (oldVersion.ReleaseStatus == "experimental") {
				var devices = user.GetDevices();
				var key = oldVersion.DeviceVersion.Name;
				var voted = devices.ContainsKey(key) && devices[key].VettingVote == oldVersion.DeviceVersion.Version;
				var canVote = await DataBroker.CanVoteVettingAsync(DefaultErrorHandler, SoftDeviceName, ctoken);
				if (!voted && canVote.Succeeded && canVote.Data) {
					showVettingVoteDialogAfterUpdate = true;
				}
			}
			// The prompt decision is made before the update, from the old version.
			if (await UpdateDeviceVersionAsync(newVersion, ctoken)) {
				return showVettingVoteDialogAfterUpdate ?
					DeviceVersionUpdateResult.SUCCESSFUL_UPDATE_WITH_EA_VOTE :
					DeviceVersionUpdateResult.SUCCESSFUL_UPDATE;
			} else {
				return DeviceVersionUpdateResult.FAILED;
			}
		}

		public async Task<bool> SubmitEAVoteAsync(VettingVoteViewmodel vm, CancellationToken ctoken) {
			bool result = false;
			if (vm.UpVote) {
				// The vote targets the first experimental entry among the available versions.
				result = (await DataBroker.UpVoteVettingAsync(DefaultErrorHandler, device.CurrentVersion.Name, 
					device.AvailableVersions.Where(v => v.ReleaseStatus == "experimental").First().Version, 
					vm.FeedbackTitle.Value, vm.Feedback.Value, ctoken)).Succeeded;
			} else if (vm.DownVote) {
				result = (await DataBroker.DownVoteVettingAsync(DefaultErrorHandler, device.CurrentVersion.Name, 
					device.AvailableVersions.Where(v => v.ReleaseStatus == "experimental").First().Version, 
					vm.FeedbackTitle.Value, vm.Feedback.Value, ctoken)).Succeeded;
			}
			
			if (result) {
				// We want to wait for this to be done since it will update the vetting vote in the 
				// model and we need it for re-rendering the Bad Version Alert
				result = await RefreshAsync(ctoken);
			}
			return result;
		}

		private async Task<bool> UpdateDeviceVersionAsync(string newVersion, CancellationToken ctoken) {
			// Makes no call when the device is already on that version and counts this as success.
			if (newVersion == device.CurrentVersion.Version) {
				return true;
			}

			var result = await DataBroker.ChangeDeviceVersionAsync(device.Name, newVersion, DefaultErrorHandler, ctoken);
			return result.Succeeded;
		}

		private void RefreshVersions() {
			AvailableVersions.Clear();
			foreach (var version in device.AvailableVersions) {
				// Each available version is wrapped relative to the current version's data.
				AvailableVersions.Add(VersionViewModel.Construct(version, CurrentVersion.DeviceVersion));
			}

			// With nothing available, the current version is marked latest and the available list
			// stays hidden.
			if (AvailableVersions.Count == 0) {
				ShowAvailableVersions = false;
				CurrentVersion.IsLatest = true;
				VersionHistory.Clear();
				foreach (var version in device.VersionHistory) {
					VersionHistory.Add(VersionViewModel.Construct(version, CurrentVersion.DeviceVersion));
				}
				SelectedVersion = CurrentVersion;
				return;
			}

			ShowAvailableVersions = true;

			// SingleOrDefault expects at most one available version with the current release
			// status and throws if there are more.
			var latestInReleaseStatus =
				AvailableVersions.SingleOrDefault(v => v.ReleaseStatus == CurrentVersion.ReleaseStatus);
			// Up to date when nothing newer exists in the same status and the current version
			// isn't development; for example, an experimental current version with an experimental
			// entry available gives false.
			CurrentVersion.IsLatest = latestInReleaseStatus == null
			                          && CurrentVersion.ReleaseStatus != "development";
			OnPropertyChanged(nameof(IsCurrentVersionUpToDate));

			if (latestInReleaseStatus == null) {
				// The current version is appended so it can be picked in the list when nothing in
				// its status offers a newer one.
				AvailableVersions.Add(CurrentVersion);
			}

			// Generate history using more data on the current version.

			VersionHistory.Clear();
			foreach (var version in device.VersionHistory) {
				VersionHistory.Add(VersionViewModel.Construct(version, CurrentVersion.DeviceVersion));
			}
			// Selecting resets TopVersion, hides the history and refreshes the dependent flags.
			SelectedVersion = CurrentVersion;
		}

		// from IDataCollectionChangedHandler
		public void ItemAdded(HomeDevice item, int index) {
		}

		// from IDataCollectionChangedHandler
		public void ItemRemoved(HomeDevice item, int index) {
		}

		// from IDataCollectionChangedHandler
		public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index) {
			// On a rename with matching old name and owner, takes the new name and refetches the
			// device.
			if (oldItem.Name == Name && oldItem.Owner.Username == ownerName) {
				Name = newItem.Name;
				await FetchDevice(EventToken);
			}
		}

		// from IDataCollectionChangedHandler
		public void CollectionSet(List<HomeDevice> items) {
		}
	}
}
