/*
 * Holds the state of the device discovery flow and carries it between steps as JSON. Each step
 * rebuilds it from a JSON string through the string constructor, and ToJson or ToString writes it
 * back. A state built from a soft device name and release status must be completed by awaiting
 * InitAsync. InitAsync fetches the device detail through a DataBroker, fills Target and picks
 * InitialStep. A state built from the source alone only checks the studio soft device list.
 * DetermineDiscoveryType then turns the target's presence and auto-discoverability into the kind
 * of scan to run.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix {
	class DdiState {
		// dictionary keys
		const string SourceKey = "source";
		/// <summary>
		/// These key names are shared by ToJson and the JSON constructor, so renaming one stops
		/// state written under the old name from being read back.
		/// </summary>
		const string TargetKey = "target";
		const string DiscoveredDeviceKey = "discoveredDevice";
		const string SelectedSoftDeviceNameKey = "selectedSoftDeviceName";
		const string SelectedSoftDeviceVersionKey = "selectedSoftDeviceVersion";
		const string DiscoveryConfigKey = "discoveryConfig";
		const string AllowOwnedByOthersKey = "allowOwnedByOthers";
		const string ShowKnownDevicesKey = "showKnownDevices";
		const string ShowSelectFromStudioKey = "showSelectFromStudio";
		const string InitialStepKey = "initialStep";
		const string AddedDeviceNameKey = "addedDeviceName";
		const string AddedSoftDeviceNameKey = "addedSoftDeviceName";
		const string WasSoftDeviceGeneratedKey = "wasSoftDeviceGenerated";
		const string BridgeNameKey = "bridgeName";
		const string NeedsConfigKey = "needsConfig";
		const string InterruptedReasonKey = "interruptedReason";
		const string AllowScanOnAllBridgesKey = "allowScanOnAllBridges";

		/// <summary>
		/// True only for the name-and-status constructor, and it tells InitAsync to fetch the
		/// target detail. It is not serialized, so a state rebuilt from JSON has it false and never
		/// fetches again.
		/// </summary>
		readonly bool fetchInit;
		readonly string fetchSoftDeviceName;
		/// <summary>
		/// This field is not readonly because the showroom path switches it to "production" for a
		/// retry and restores it if that retry fails.
		/// </summary>
		string fetchReleaseStatus;

		public DdiScanSource Source { get; }
		public DdiScanTarget Target { get; private set; }
		public bool HasTarget { get { return Target != null; } }
		/// <summary>
		/// Without a target this and ConnectionInstructions return an empty string, never null.
		/// </summary>
		public string ProtocolId { get { if (!HasTarget) return String.Empty; return Target.ProtocolId; } }
		public string ConnectionInstructions { get { if (!HasTarget) return String.Empty; return Target.ConnectionInstructions; } }

		public BridgeDiscoveredDevice DiscoveredDevice { get; set; }
		public bool HasDiscoveredDevice { get { return DiscoveredDevice != null; } }

		public string SelectedSoftDeviceName { get; set; }
		public string SelectedSoftDeviceVersion { get; set; }

		/// <summary>
		/// These defaults match the fallbacks the JSON constructor uses when the keys are missing.
		/// </summary>
		public bool AllowOwnedByOthers { get; private set; } = true;
		public bool ShowKnownDevices { get; private set; } = true;
		public bool ShowSelectFromStudio { get; private set; }

		public JObject DiscoveryConfig { get; set; }
		public bool HasDiscoveryConfig { get { return DiscoveryConfig != null; } }

		public DdiStep InitialStep { get; private set; }

		public bool WasSoftDeviceGenerated { get; set; }
		public string AddedSoftDeviceName { get; set; }
		public string AddedDeviceName { get; set; }
		/// <summary>
		/// This property is neither written by ToJson nor read by the JSON constructor, so a state
		/// rebuilt from JSON has it false.
		/// </summary>
		public bool PartialGeneration { get; set; }

		public string BridgeName { get; set; } = String.Empty;
		/// <summary>
		/// An empty BridgeName, which is the default and what a missing key deserializes to, means
		/// the scan runs on every bridge.
		/// </summary>
		public bool ScanOnAllBridges { get { return String.IsNullOrEmpty(BridgeName); } }
		/// <summary>
		/// ApiVersion is set only by the fetch paths and is not serialized.
		/// </summary>
		public int ApiVersion { get; private set; }
		public bool NeedsConfig { get; private set; }
		public bool AllowScanOnAllBridges { get; private set; } = true;

		/// <summary>
		/// The debug log is offered only to studio-sourced flows whose target is not
		/// auto-discoverable.
		/// </summary>
		public bool ShowDebugLog { get { return Source == DdiScanSource.Studio && HasTarget && !Target.IsAutoDiscoverable; } }

		public ScanInterruptedReason InterruptedReason { get; set; }

		public DdiState(DdiScanSource source) {
			Source = source;
			fetchInit = false;
		}

		public DdiState(string softDeviceName, string releaseStatus, DdiScanSource source) {
			Source = source;
			fetchInit = true;
			fetchSoftDeviceName = softDeviceName;
			fetchReleaseStatus = releaseStatus;
		}

		/// <summary>
		/// Source and initialStep are stored as enum integers and cast back directly. The other
		/// scalar keys go through helpers that fall back to defaults when a key is absent.
		/// </summary>
		public DdiState(string json) {
			JObject o = JsonConvert.DeserializeObject<JObject>(json);

			Source = (DdiScanSource)(int)o[SourceKey];
			InitialStep = (DdiStep)(int)o[InitialStepKey];
			SelectedSoftDeviceName = o.StringOrEmpty(SelectedSoftDeviceNameKey);
			SelectedSoftDeviceVersion = o.StringOrEmpty(SelectedSoftDeviceVersionKey);
			AllowOwnedByOthers = o.BoolOrDefault(AllowOwnedByOthersKey, true);
			ShowKnownDevices = o.BoolOrDefault(ShowKnownDevicesKey, true);
			ShowSelectFromStudio = o.BoolOrDefault(ShowSelectFromStudioKey, false);
			AddedDeviceName = o.StringOrEmpty(AddedDeviceNameKey);
			AddedSoftDeviceName = o.StringOrEmpty(AddedSoftDeviceNameKey);
			WasSoftDeviceGenerated = o.BoolOrDefault(WasSoftDeviceGeneratedKey, false);
			BridgeName = o.StringOrEmpty(BridgeNameKey);
			NeedsConfig = o.BoolOrDefault(NeedsConfigKey, false);
			// The interrupted reason is stored by enum name. A missing key falls back to Unknown,
			// while a name the enum lacks makes Enum.Parse throw.
			InterruptedReason = (ScanInterruptedReason)Enum.Parse(typeof(ScanInterruptedReason), o.StringOrDefault(InterruptedReasonKey, ScanInterruptedReason.Unknown.ToString()));
			AllowScanOnAllBridges = o.BoolOrDefault(AllowScanOnAllBridgesKey, true);

			// The three nested objects are optional because ToJson omits them when unset. When one
			// is absent here, its property stays null.
			if (o[TargetKey] != null)
				Target = new DdiScanTarget((JObject)o[TargetKey]);
			if (o[DiscoveredDeviceKey] != null)
				DiscoveredDevice = ((JObject)o[DiscoveredDeviceKey]).ToObject<BridgeDiscoveredDevice>();
			if (o[DiscoveryConfigKey] != null)
				DiscoveryConfig = (JObject)o[DiscoveryConfigKey];
		}

		/// <summary>
		/// Writes the same keys the JSON constructor reads, so a state round-trips through ToString
		/// and the string constructor, except for the unserialized members.
		/// </summary>
		public JObject ToJson() {
			JObject o = new JObject {
				[SourceKey] = (int)Source,
				[InitialStepKey] = (int)InitialStep,
				[SelectedSoftDeviceNameKey] = SelectedSoftDeviceName,
				[SelectedSoftDeviceVersionKey] = SelectedSoftDeviceVersion,
				[AllowOwnedByOthersKey] = AllowOwnedByOthers,
				[ShowKnownDevicesKey] = ShowKnownDevices,
				[ShowSelectFromStudioKey] = ShowSelectFromStudio,
				[AddedDeviceNameKey] = AddedDeviceName,
				[AddedSoftDeviceNameKey] = AddedSoftDeviceName,
				[WasSoftDeviceGeneratedKey] = WasSoftDeviceGenerated,
				[BridgeNameKey] = BridgeName,
				[NeedsConfigKey] = NeedsConfig,
				[InterruptedReasonKey] = InterruptedReason.ToString(),
				[AllowScanOnAllBridgesKey] = AllowScanOnAllBridges
			};
			// Optional objects are left out rather than written as null, which matches the null
			// checks on the reading side.
			if (HasTarget)
				o[TargetKey] = Target.ToJson();
			if (HasDiscoveredDevice)
				o[DiscoveredDeviceKey] = JObject.FromObject(DiscoveredDevice);
			if (HasDiscoveryConfig)
				o[DiscoveryConfigKey] = DiscoveryConfig;

			return o;
		}

		public override string ToString() {
			return JsonConvert.SerializeObject(ToJson());
		}

		/// <summary>
		/// Returns false only when a fetch fails. The flags are still set after a failed fetch. A
		/// Source outside the three cases leaves the result true and nothing set.
		/// </summary>
		public async Task<bool> InitAsync(DataBroker.OnErrorHandler onError, CancellationToken ctoken) {
			var broker = new DataBroker();
			bool ok = true;
			if (fetchInit) {
				switch (Source) {
				case DdiScanSource.HomeApps:
				case DdiScanSource.HomeDevices:
					ok = await InitTargetForHomeAsync(broker, onError, ctoken);
					AllowOwnedByOthers = true;
					ShowKnownDevices = true;
					ShowSelectFromStudio = false;
					break;
				case DdiScanSource.Showroom:
					ok = await InitTargetForShowroomAsync(broker, onError, ctoken);
					AllowOwnedByOthers = true;
					ShowKnownDevices = true;
					ShowSelectFromStudio = false;
					break;
				case DdiScanSource.Studio:
					ok = await InitTargetForStudioAsync(true, broker, onError, ctoken);
					AllowOwnedByOthers = true;
					ShowKnownDevices = true;
					ShowSelectFromStudio = false;
					break;
				}
			} else {
				// Without a soft device to fetch, the flow starts at discovery. Picking from
				// studio is offered only when the studio list has at least one entry.
				List<StudioSoftDevice> sds = AppContext.DataModel.GetStudioSoftDeviceList();
				AllowOwnedByOthers = true;
				ShowKnownDevices = true;
				ShowSelectFromStudio = sds.Count > 0;
				InitialStep = DdiStep.Discover;
			}

			return ok;
		}

		/// <summary>
		/// Home flows route a "development" release status to the studio detail without forcing
		/// bridge selection. Any other status goes to the showroom detail.
		/// </summary>
		async Task<bool> InitTargetForHomeAsync(DataBroker broker, DataBroker.OnErrorHandler onError, CancellationToken ctoken) {
			if (fetchReleaseStatus == "development")
				return await InitTargetForStudioAsync(false, broker, onError, ctoken);
			return await InitTargetForShowroomAsync(broker, onError, ctoken);
		}

		async Task<bool> InitTargetForShowroomAsync(DataBroker broker, DataBroker.OnErrorHandler onError, CancellationToken ctoken) {
			bool notFound = false;
			// The handler takes over a NotFoundError only when the experimental status was
			// requested. It marks notFound and returns true instead of passing the error on. Every
			// other error goes to the caller's onError.
			DataResult<ShowroomDeviceDetail> res = await broker.GetDeviceDetailAsync((err) => {
				Tuple<string, string, string> e = Util.ExtractError(err.Ex, I18N.String(I18N.DdiDialogFailedToInitialize));
				if (fetchReleaseStatus == "experimental" && e.Item3 == "NotFoundError") {
					notFound = true;
					return true;
				}
				return onError(err);
			}, fetchSoftDeviceName, 0, fetchReleaseStatus, null, ctoken);
			if (fetchReleaseStatus == "experimental" && notFound) {
				// Technically, we haven't atomically checked that this device exists in experimental - but since experimental doesn't have history, it's safe to fall back to production and retry.
				fetchReleaseStatus = "production";
				// The retry runs with "production". If it fails, the requested status is restored;
				// if it succeeds, Target records "production".
				bool ok = await InitTargetForShowroomAsync(broker, onError, ctoken);
				if (!ok)
					fetchReleaseStatus = "experimental";
				return ok;
			}
			if (res.Succeeded) {
				ShowroomDeviceDetail detail = res.Data;
				ApiVersion = detail.ApiVersion;
				DataModel m = AppContext.DataModel;
				bool autoDiscoverable = detail.Attrs.AutoDiscoverable;
				// Only auto-discoverable devices may be scanned on every bridge.
				AllowScanOnAllBridges = autoDiscoverable;
				// The first match wins. An unsupported API version leads to ApiMismatch, and an
				// unscannable protocol leads to ConnectionInfo. A device that is not
				// auto-discoverable and has config leads to SelectBridge with NeedsConfig.
				// Otherwise the step is Progress or Debug. For example, a supported, scannable,
				// auto-discoverable device gets Progress.
				if (!Talratix.ApiVersion.IsSupportedSoftDeviceApiVersion(ApiVersion))
					InitialStep = DdiStep.ApiMismatch;
				else if (m.CanScan(detail.ProtocolId) != ScanAvailability.Available)
					InitialStep = DdiStep.ConnectionInfo;
				else if (!autoDiscoverable && detail.HasConfig) {
					InitialStep = DdiStep.SelectBridge;
					NeedsConfig = true;
				} else
					InitialStep = autoDiscoverable ? DdiStep.Progress : DdiStep.Debug;

				// The version shown is the first history entry whose status matches the status
				// being fetched, so after the production fallback it is the production version.
				string version = System.Linq.Enumerable.FirstOrDefault(detail.VersionHistory, v => v.ReleaseStatus == fetchReleaseStatus).Version;
				Target = new DdiScanTarget(detail.Name, version, detail.ProtocolId, autoDiscoverable, detail.ConnectionInstructions, detail.ConfigPVars, detail.ConfigServiceName, fetchReleaseStatus, detail.GetAndroidPlayStoreLink());

				return true;
			}
			return false;
		}

		/// <summary>
		/// This follows the same step order as the showroom path. When alwaysSelectBridge is true,
		/// which comes from a Studio source, a Progress or Debug result becomes SelectBridge, while
		/// ApiMismatch and ConnectionInfo stay as they are.
		/// </summary>
		async Task<bool> InitTargetForStudioAsync(bool alwaysSelectBridge, DataBroker broker, DataBroker.OnErrorHandler onError, CancellationToken ctoken) {
			DataResult<StudioSoftDeviceDetail> res = await broker.GetStudioSoftDeviceDetailAsync(fetchSoftDeviceName, onError, ctoken);
			if (res.Succeeded) {
				StudioSoftDeviceDetail detail = res.Data;
				ApiVersion = detail.ApiVersion;
				DataModel m = AppContext.DataModel;
				bool autoDiscoverable = detail.Attrs.AutoDiscoverable;
				AllowScanOnAllBridges = autoDiscoverable;
				if (!Talratix.ApiVersion.IsSupportedSoftDeviceApiVersion(ApiVersion))
					InitialStep = DdiStep.ApiMismatch;
				else if (m.CanScan(detail.ProtocolId) != ScanAvailability.Available)
					InitialStep = DdiStep.ConnectionInfo;
				else if (!detail.Attrs.AutoDiscoverable && detail.HasConfig) {
					InitialStep = DdiStep.SelectBridge;
					NeedsConfig = true;
				} else {
					InitialStep = autoDiscoverable ? DdiStep.Progress : DdiStep.Debug;
					if (alwaysSelectBridge)
						InitialStep = DdiStep.SelectBridge;
				}

				// A studio target gets a fixed "(Development)" label, no connection instructions,
				// no store link and status "development".
				Target = new DdiScanTarget(detail.Name, "(Development)", detail.ProtocolId, autoDiscoverable, String.Empty, detail.ConfigPVars, detail.ConfigServiceName, "development", null);

				return true;
			}
			return false;
		}

		/// <summary>
		/// No target means scanning for all auto-discoverable devices. A target that is not
		/// auto-discoverable gives NonDiscoverable; otherwise results are filtered to the target.
		/// </summary>
		public DiscoveryType DetermineDiscoveryType() {
			if (!HasTarget)
				return DiscoveryType.AllAutoDiscoverable;
			if (!Target.IsAutoDiscoverable)
				return DiscoveryType.NonDiscoverable;
			return DiscoveryType.FilteredAutoDiscoverable;
		}
	}
}
