using System;
using System.Threading.Tasks;
using System.Threading;
using Talratix.Model;
using Serilog;
using Talratix.Cloud;

namespace Talratix.ViewModel {
	// In charge of determining the state of the device by checking the version + matching SoftDevice
	internal class EditDeviceViewModel : ConnectedViewModel {

		private readonly string deviceName;
		private readonly string softDeviceName;
		private readonly string releaseStatus;  // the status of the device, not the soft device
		private readonly string version;  // the version of the device, not the softdevice

		public bool IsIncompatible { get; private set; }

		public bool IsDevelopment { get; private set; }

		public bool IsMismatch { get; private set; }

		public bool IsNoVersion { get; private set; }

		public DataBroker.OnErrorHandler ErrorHandler {
			get {
				return DefaultErrorHandler;
			}
		}

		/// <summary>
		/// A development release keeps the given version, as for any other release status.
		/// </summary>
		public EditDeviceViewModel(string deviceName, string softDeviceName, string releaseStatus, string version = null) {
			this.deviceName = deviceName;
			this.softDeviceName = softDeviceName;
			this.releaseStatus = releaseStatus;
			this.version = version;
		}

		protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken) {
			var result = await DataBroker.GetMatchingSoftDeviceAsync(deviceName, DefaultErrorHandler, cancellationToken);
			if (!result.Succeeded) {
				return false;
			}
			var match = result.Data;
			// Exactly one of the four flags ends up true after a successful lookup.
			if (match.IsIncompatible) {
				// Shown when the device firmware has been updated to a version that isn't compatible with the SoftDevice
				IsIncompatible = true;
				IsDevelopment = false;
				IsMismatch = false;
				IsNoVersion = false;
			} else if (match.IsNone) {
				// Shown when the device doesn't have a corresponding SoftDevice
				IsIncompatible = false;
				IsDevelopment = false;
				IsMismatch = false;
				IsNoVersion = true;
			} else {
				// Otherwise, show the device version
				IsIncompatible = false;
				IsNoVersion = false;
				// Any release status other than "production" is treated as in development here.
				if (releaseStatus == "production") {
					IsMismatch = true;
					IsDevelopment = false;
				} else { // assumed to be Experimental
					IsMismatch = false;
					IsDevelopment = true;
				}
			}
			return result.Succeeded;
		}

		// Depending on the device state this will fork, switch versions or do nothing
		// Mismatch: switch the device to its development version
		// No Version: Fork the version you are currently on
		// In Development: the SoftDevice already matches the device, so nothing to do
		public async Task<string> PrepareForEditAsync(CancellationToken ctoken) {
			// Flags are set only by InitInternalAsync; before it runs, or after it fails, all are
			// false and this returns null.
			if (IsDevelopment) {
				return softDeviceName;
			}

			// Returns the soft device name on success and null on failure, so callers must check
			// for null.
			if (IsNoVersion) {	// no version, so we can fork the same version number since there won't be conflict
				var forkResult = await DataBroker.ForkPublicSoftDeviceAsync(softDeviceName, version, DefaultErrorHandler, ctoken);
				return forkResult.Succeeded ? softDeviceName : null;
			} else if (IsMismatch) {
				var revertResult = await DataBroker.ChangeDeviceVersionAsync(deviceName, "Development",
					DefaultErrorHandler, ctoken);
				return revertResult.Succeeded ? softDeviceName : null;
			}
			return null;
		}
	}
}
