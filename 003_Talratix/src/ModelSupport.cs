/*
 * View models and JSON-mapped data types for the discovery flow. The three Ddi view models each
 * rebuild a DdiState from a JSON string. One lists studio soft devices to pick from, one shows the
 * outcome of an add, and one chooses a version of the selected soft device and records it in the
 * state before moving to the Add step. BridgeResult wraps either a bridge call's data or its
 * exception, turning the exception into a summary message. The Bridge* classes map the bridge's
 * discovery fields onto read-only properties, and BridgeComparer orders bridges with local ones
 * first and then by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix {
	/// <summary>
	/// An immutable entry for the studio picker, copied from the data model's studio soft device
	/// list.
	/// </summary>
	class DdiStudioSoftDevice {
		public string Name { get; }
		public string IconUrl { get; }
		public string ReleaseStatus { get; }

		public DdiStudioSoftDevice(string name, string iconUrl, string releaseStatus) {
			Name = name;
			IconUrl = iconUrl;
			ReleaseStatus = releaseStatus;
		}
	}

	class DdiStudioViewModel : BaseObservable {
		public List<DdiStudioSoftDevice> SoftDevices { get; } = new List<DdiStudioSoftDevice>();

		DdiStudioSoftDevice selectedSoftDevice;
		public DdiStudioSoftDevice SelectedSoftDevice {
			get { return selectedSoftDevice; }
			// Raises a change notification on every set, even when the same entry is assigned
			// again.
			set { selectedSoftDevice = value; OnPropertyChanged(nameof(SelectedSoftDevice)); }
		}

		public DdiState State { get; }

		/// <summary>
		/// Copies each studio soft device in list order and preselects the first. An empty list
		/// leaves SelectedSoftDevice null.
		/// </summary>
		public DdiStudioViewModel(string json) {
			State = new DdiState(json);
			foreach (StudioSoftDevice snode in AppContext.DataModel.GetStudioSoftDeviceList())
				SoftDevices.Add(new DdiStudioSoftDevice(snode.Name, snode.CoverImageUri, snode.ReleaseStatus));
			if (SoftDevices.Count > 0)
				SelectedSoftDevice = SoftDevices[0];
		}
	}

	class DdiSuccessViewModel {
		public string SoftDeviceName { get; private set; }
		public string DeviceName { get; private set; }
		/// <summary>
		/// Partial and WasSoftDeviceGenerated read through to State on each access, while the two
		/// names are copied once at construction.
		/// </summary>
		public bool Partial { get { return State.PartialGeneration; } }
		public bool WasSoftDeviceGenerated { get { return State.WasSoftDeviceGenerated; } }
		public DdiState State { get; }

		public DdiSuccessViewModel(string json) {
			State = new DdiState(json);
			SoftDeviceName = State.AddedSoftDeviceName;
			DeviceName = State.AddedDeviceName;
		}
	}

	class DdiVersionViewModel : ConnectedViewModel {
		public DdiState State;
		public List<DdiSoftDeviceVersion> Versions { get; }

		DdiSoftDeviceVersion selectedVersion;
		public DdiSoftDeviceVersion SelectedVersion {
			get { return selectedVersion; }
			set { selectedVersion = value; OnPropertyChanged(nameof(SelectedVersion)); }
		}

		/// <summary>
		/// The versions come from wrapping the state's discovered device and asking for the
		/// selected soft device name, so the JSON must carry both.
		/// </summary>
		public DdiVersionViewModel(string json) {
			State = new DdiState(json);
			var d = new DdiDevice(State.DiscoveredDevice);
			Versions = d.GetVersions(State.SelectedSoftDeviceName);
		}

		/// <summary>
		/// Picks a preferred release status by source. Showroom uses the target's status, so it
		/// needs a target. For example, a Studio source with production and development versions
		/// selects development. With no match the first version is used, which needs a non-empty
		/// list. SingleOrDefault throws if two versions share the preferred status.
		/// </summary>
		protected override System.Threading.Tasks.Task<bool> InitInternalAsync(System.Threading.CancellationToken cancellationToken) {
			string preferred = null;
			switch (State.Source) {
			case DdiScanSource.HomeApps:
			case DdiScanSource.HomeDevices:
				preferred = "production";
				break;
			case DdiScanSource.Showroom:
				preferred = State.Target.ReleaseStatus;
				break;
			case DdiScanSource.Studio:
				preferred = "development";
				break;
			}

			DdiSoftDeviceVersion version = Versions.SingleOrDefault(s => s.ReleaseStatus == preferred);
			SelectedVersion = version ?? Versions[0];

			return System.Threading.Tasks.Task.FromResult(true);
		}

		/// <summary>
		/// Writes the chosen version into the shared state, so SelectedVersion must already be set,
		/// as InitInternalAsync does.
		/// </summary>
		public DdiStep GetNextStep() {
			State.SelectedSoftDeviceVersion = SelectedVersion.Version;
			return DdiStep.Add;
		}
	}

	sealed class BridgeResult<T> {
		public T Data { get; private set; }
		public string ErrorSummary { get; private set; }
		public string ErrorDetails { get; private set; }
		public bool WasCancelled { get; private set; }
		/// <summary>
		/// Success and failure depend only on ErrorSummary. The data constructor leaves it null,
		/// and the exception constructor always sets it, so every exception-built result is Failed,
		/// including a cancellation.
		/// </summary>
		public bool Failed { get { return ErrorSummary != null; } }
		public bool Succeeded { get { return ErrorSummary == null; } }
		public string ErrorName { get; private set; } = String.Empty;

		public BridgeResult(T data) {
			Data = data;
			ErrorSummary = null;
			ErrorDetails = null;
			WasCancelled = false;
		}

		/// <summary>
		/// Every exception is logged. Data is left at its default, and ErrorDetails always holds
		/// the exception text.
		/// </summary>
		public BridgeResult(Exception ex) {
			Util.LogEx(ex);
			Data = default(T);
			if (ex is AsyncMessageHandlerErrorException) {
				var amhe = (AsyncMessageHandlerErrorException)ex;
				// Only handler errors carry an ErrorName, and the summary is mapped from that
				// name. The other branches leave ErrorName empty.
				ErrorName = amhe.ErrorName;
				ErrorSummary = ErrorExceptionToSummary(amhe);
				ErrorDetails = Util.ExToString(ex);
				WasCancelled = false;
			} else if (ex is System.Threading.Tasks.TaskCanceledException) {
				// https://docs.microsoft.com/en-us/dotnet/api/system.threading.tasks.task#Anchor_5
				ErrorSummary = I18N.String(I18N.BridgeErrorRequestWasCanceled);
				ErrorDetails = Util.ExToString(ex);
				// Cancellation is the only branch that sets WasCancelled. Callers can tell it
				// apart from real failures even though Failed is also true.
				WasCancelled = true;
			} else {
				ErrorSummary = I18N.String(I18N.BridgeErrorInternal);
				ErrorDetails = Util.ExToString(ex);
				WasCancelled = false;
			}
		}

		static string ErrorExceptionToSummary(AsyncMessageHandlerErrorException ex) {
			// The summary comes entirely from the error name mapping, with null passed as the
			// second argument.
			return Util.MapErrorName(ex.ErrorName, null);
		}
	}

	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
	sealed class LanriLioInfo {
		/// <summary>
		/// Properties have private setters, so values arrive only through JSON deserialization of
		/// the named fields.
		/// </summary>
		[JsonProperty("hwId")]
		public JObject HwId { get; private set; }

		[JsonProperty("platform")]
		public string Platform { get; private set; }

		[JsonProperty("loggedIn")]
		public bool LoggedIn { get; private set; }

		[JsonProperty("username")]
		public string Username { get; private set; }

		[JsonProperty("bridgeId")]
		public string BridgeId { get; private set; }
	}

	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
	class BridgeDiscoveredSoftDeviceVersion {
		[JsonProperty(PropertyName = "version")]
		public string Version { get; private set; }

		[JsonProperty(PropertyName = "changeLog")]
		public string ChangeLog { get; private set; }

		[JsonProperty(PropertyName = "coverImageURI")]
		public string CoverImageURI { get; private set; }
	}

	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
	class BridgeDiscoveredSoftDevice {
		[JsonProperty(PropertyName = "name")]
		public string Name { get; private set; }

		[JsonProperty(PropertyName = "makerWantedName")]
		public string MakerWantedName { get; private set; }

		/// <summary>
		/// The three version slots are fields and may each be absent from the JSON. The Has*
		/// properties test them for null.
		/// </summary>
		[JsonProperty(PropertyName = "publicVersion")]
		public BridgeDiscoveredSoftDeviceVersion PublicVersion;
		public bool HasPublicVersion { get { return PublicVersion != null; } }

		[JsonProperty(PropertyName = "vettingVersion")]
		public BridgeDiscoveredSoftDeviceVersion VettingVersion;
		public bool HasVettingVersion { get { return VettingVersion != null; } }

		[JsonProperty(PropertyName = "privateVersion")]
		public BridgeDiscoveredSoftDeviceVersion PrivateVersion;
		public bool HasPrivateVersion { get { return PrivateVersion != null; } }

		/// <summary>
		/// Counts the non-null version slots, from 0 to 3. For example, a public and a private
		/// version with no vetting version give 2.
		/// </summary>
		public int VersionCount {
			get {
				int c = 0;
				if (HasPublicVersion)
					c++;
				if (HasVettingVersion)
					c++;
				if (HasPrivateVersion)
					c++;
				return c;
			}
		}

		/// <summary>
		/// An entry counts as wanted whenever MakerWantedName is non-empty.
		/// </summary>
		public bool IsWanted { get { return !String.IsNullOrEmpty(MakerWantedName); } }
	}

	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
	class BridgeDiscoveredDevice {
		const string FailReasonUnprovisioned = "unprovisioned";

		[JsonProperty(PropertyName = "discoveryId")]
		public string DiscoveryId { get; private set; }

		[JsonProperty(PropertyName = "protocolId")]
		public string ProtocolId { get; private set; }

		[JsonProperty(PropertyName = "displayName")]
		public string DisplayName { get; private set; }

		[JsonProperty(PropertyName = "hwId")]
		public JObject HwId { get; private set; }

		[JsonProperty(PropertyName = "softDevices")]
		public List<BridgeDiscoveredSoftDevice> SoftDevices { get; private set; }

		/// <summary>
		/// A null or empty list gives false, and so does a list whose single entry is wanted.
		/// [wanted, other] gives true, [other] gives true and [wanted] gives false.
		/// </summary>
		public bool HasSoftDeviceMatches {
			get {
				if (SoftDevices == null)
					return false;
				// If we ever want to assume a specific MSD implicitly (like the way we previously implicitly assumed the MSD for lock gen lock),
				// The following code must be changed.
				BridgeDiscoveredSoftDevice wanted = SoftDevices.FirstOrDefault(item => item.IsWanted);
				if ((wanted != null) && (SoftDevices.Count == 1))
					return false;
				return SoftDevices.Count > 0;
			}
		}

		/// <summary>
		/// True when any entry in the list is wanted, and false for a null list.
		/// </summary>
		public bool IsWanted {
			get {
				if (SoftDevices == null)
					return false;
				// If we ever want to assume a specific MSD implicitly (like the way we previously implicitly assumed the MSD for lock gen lock),
				// The following code must be changed.
				BridgeDiscoveredSoftDevice wanted = SoftDevices.FirstOrDefault(item => item.IsWanted);
				return wanted != null;
			}
		}

		[JsonProperty(PropertyName = "ownedByOther")]
		public bool? OwnedByOther { get; private set; }

		[JsonProperty(PropertyName = "ownerUser")]
		public string OwnerUsername { get; private set; }

		[JsonProperty(PropertyName = "ownerFullName")]
		public string OwnerFullName { get; private set; }

		/// <summary>
		/// These nullable JSON flags read as false when the field is missing or null.
		/// </summary>
		public bool AccessAlreadyRequested { get { return RequestSent ?? false; } }

		public bool IsOwnedByOther { get { return OwnedByOther ?? false; } }

		[JsonProperty(PropertyName = "requestSent")]
		public bool? RequestSent { get; private set; }

		[JsonProperty(PropertyName = "config")]
		public JObject Config { get; private set; }

		[JsonProperty(PropertyName = "manufacturer")]
		public string Manufacturer { get; private set; }

		[JsonProperty(PropertyName = "model")]
		public string Model { get; private set; }

		[JsonProperty(PropertyName = "modelNumber")]
		public string ModelNumber { get; private set; }

		[JsonProperty(PropertyName = "alreadyAdded")]
		public bool AlreadyAdded { get; private set; }

		[JsonProperty(PropertyName = "failReason")]
		public string FailReason { get; private set; }
		public bool HasFailReason { get { return !String.IsNullOrEmpty(FailReason); } }
		/// <summary>
		/// A null or empty reason maps to None, and the exact, case-sensitive "unprovisioned" maps
		/// to Unprovisioned. Any other text maps to Unknown.
		/// </summary>
		public DiscoveredDeviceFailReason GetFailReason() {
			if (!HasFailReason)
				return DiscoveredDeviceFailReason.None;
			if (FailReason == FailReasonUnprovisioned)
				return DiscoveredDeviceFailReason.Unprovisioned;
			return DiscoveredDeviceFailReason.Unknown;
		}
	}

	class BridgeComparer : IComparer<BridgeVM> {
		/// <summary>
		/// A local bridge sorts first, checking x before y. Two non-local bridges are ordered by
		/// String.Compare on their names, which is culture-sensitive.
		/// </summary>
		int IComparer<BridgeVM>.Compare(BridgeVM x, BridgeVM y) {
			if (x.IsLocal)
				return -1;
			if (y.IsLocal)
				return 1;
			return String.Compare(x.BridgeName, y.BridgeName);
		}
	}
}
