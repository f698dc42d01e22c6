/*
 * Lets the user pick which of their own home devices built from a given soft device should have
 * its device definition regenerated, then asks the cloud to regenerate it through the local
 * bridge. Initialization fills Targets with the devices whose soft device name matches and which
 * the cloud reports as the same soft device. SelectedTarget must be set before
 * RegenerateDeviceDefAsync is called, because that method reads SelectedTarget.Name. The outcome
 * comes back as a RegenerationResult that separates success, partial success, a cloud error and
 * the case where a forced save is needed.
 */
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Serilog;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;

namespace Talratix.ViewModel
{
    internal class DeviceDefRegenerationViewModel : ConnectedViewModel
    {
        private HomeDevice selectedTarget;
        /// <summary>
        /// Also notifies RegenNote, since that text is built from the selected device's name.
        /// </summary>
        public HomeDevice SelectedTarget { get => selectedTarget; set { selectedTarget = value; OnPropertyChanged("SelectedTarget"); OnPropertyChanged("RegenNote"); } }

        public ObservableCollection<HomeDevice> Targets { get; } = new ObservableCollection<HomeDevice>();

        public string RegenNote { get {
                if (SelectedTarget == null)
                    return string.Empty;

                var name = SelectedTarget.Name;
                // The name is passed twice, once for each of two placeholders in the message.
                return I18N.Format(I18N.DcrRegenMessage, name, name);
            }
        }

        private string softDeviceName;

        public DeviceDefRegenerationViewModel(string softDeviceName)
        {
            this.softDeviceName = softDeviceName;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken ctoken)
        {
            var matchingDevices = await GetMatchingHomeDevicesAsync(softDeviceName, ctoken);

            foreach (var dev in matchingDevices)
            {
                Targets.Add(dev);
            }

            return true;
        }


        /// <summary>
        /// Candidates are checked one after another. Only devices that match by soft device name
        /// and are owned by the current user cost an awaited cloud call; the others are skipped.
        /// </summary>
        private async Task<List<HomeDevice>> GetMatchingHomeDevicesAsync(string softDeviceName, CancellationToken ctoken)
        {
            var allDevices = CloudCache.GetHomeDeviceList();
            var choices = new List<HomeDevice>();

            foreach (var dev in allDevices)
            {
                if (dev.SoftDeviceName == softDeviceName && dev.Owner.Username == AppContext.CurrentUserUsername)
                {
                    // A failed call leaves the device out of the list; Data is read only on success.
                    var matchResult = await DataBroker.GetMatchingSoftDeviceAsync(dev.Name, DefaultErrorHandler, ctoken);
                    bool same = matchResult.Succeeded && matchResult.Data.IsSame;

                    if (same)
                    {
                        choices.Add(dev);
                    }
                }
            }
            return choices;
        }

        public async Task<RegenerationResult> RegenerateDeviceDefAsync(CancellationToken ctoken, bool force = false)
        {
            // Without a local bridge the request cannot be made, so it is reported as a cloud
            // error before any call.
            string localBridgeName = AppContext.DataModel.LocalBridgeName();
            if (string.IsNullOrEmpty(localBridgeName))
            {
                Log.Debug("Local bridge not available for RegenerateSoftDevice");
                SetError(I18N.String(I18N.ErrorDefaultGenericError));
                return new RegenerationResult { CloudError = true };
            }

            bool forceRequired = false;

            // A "SoftDeviceStillShared" failure is logged and marked handled, and sets
            // forceRequired so the caller can retry with force set. Every other error goes to the
            // default handler.
            var result = await DataBroker.RegenerateSoftDeviceAsync(SelectedTarget.Name, localBridgeName, force, (err) => 
            {
                if (err.Ex is ApiException apiEx && Util.GetErrorName(apiEx) == "SoftDeviceStillShared")
                {
                    Util.LogEx(apiEx);
                    forceRequired = true;
                    return true;
                }

                return DefaultErrorHandler(err);
            }, ctoken);

            if (result.Succeeded)
                return new RegenerationResult { Partial = result.Data.Partial };

            // ForceSaveRequired is true only when the failure came from the still-shared case.
            return new RegenerationResult { ForceSaveRequired = forceRequired, CloudError = true };
        }

    }

    /// <summary>
    /// CloudError is set on any failure, while Partial is set only on success.
    /// </summary>
    internal class RegenerationResult
    {
        public bool CloudError;
        public bool Partial; // Some things might have been updated based on this regeneration, whereas other things had conflicts.
        public bool ForceSaveRequired;
    }
}
