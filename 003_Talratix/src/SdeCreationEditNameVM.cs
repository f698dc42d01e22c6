/*
 * Lets the user review or type the manufacturer and model that make up a new soft device's name,
 * then creates it by forking an existing soft device or generating a new one. It reads and writes
 * the SdeCreationState filled by earlier wizard steps. Init either loads the name from the cloud
 * and locks both fields, or loads editable values from the state. NameValidator runs local checks
 * as the user edits. CreateAsync asks the server to check the name and then branches on the state
 * to fork or generate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix
{
    class SdeCreationEditNameVM : ConnectedViewModel
    {
        private readonly SdeCreationState state;

        private bool isNameValid;
        private string nameErrorText;
        private bool allowManufacturerEdit;
        private bool allowModelEdit;

        public BaseStringVM Manufacturer { get; } = new NormalizedStringVM();
        public BaseStringVM Model { get; } = new NormalizedStringVM();

        /// <summary>
        /// Recomposed on every read, so it always matches the current field values. The handlers
        /// hooked in the constructor raise its change notification.
        /// </summary>
        public string Name { get { return SoftDevice.ComposeName(Manufacturer.Value, Model.Value); } }
        public bool IsNameValid { get { return isNameValid; } set { isNameValid = value; OnPropertyChanged("IsNameValid"); } }
        public string NameErrorText { get { return nameErrorText; } set { nameErrorText = value; OnPropertyChanged("NameErrorText"); } }

        public bool AllowManufacturerEdit
        {
            get => allowManufacturerEdit;
            private set
            {
                allowManufacturerEdit = value;
                OnPropertyChanged("AllowManufacturerEdit");
            }
        }

        public bool AllowModelEdit
        {
            get => allowModelEdit;
            private set
            {
                allowModelEdit = value;
                OnPropertyChanged("AllowModelEdit");
            }
        }

        /// <summary>
        /// The view calls this delegate to validate. The string it passes is not read; validation
        /// uses the current Manufacturer and Model values.
        /// </summary>
        public Action<string> NameValidator { get { return ValidateName; } }
        public bool ViaNotOnTheList { get { return state.ViaNotInTheList; } }
        public DataBroker.OnErrorHandler ErrorHandler => DefaultErrorHandler;
        public bool AlreadyCreated { get; private set; }
        public string ActionText { get; private set; }
        public bool HasNameTaken { get; private set; }

        public SdeCreationEditNameVM(SdeCreationState state)
        {
            this.state = state;
            // Name has no backing field, so any change to either part must raise Name's
            // notification here, or bound views would show a stale name.
            this.Manufacturer.PropertyChanged += delegate { OnPropertyChanged("Name"); };
            this.Model.PropertyChanged += delegate { OnPropertyChanged("Name"); };
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken ctoken)
        {
            // A published selection that is not being regenerated takes its names from the cloud
            // detail and locks both fields. Every other case takes editable names from the state.
            if (state.SelectedIsPublished && !state.ShouldGenerate)
            {
                // Use manufacturer and model from cloud
                var detailResult = await DataBroker.GetDeviceDetailAsync(DefaultErrorHandler, state.SelectedSoftDeviceName, 0, state.SelectedReleaseStatus, null, ctoken, false);

                if (detailResult.Succeeded)
                {
                    Manufacturer.Value = detailResult.Data.Manufacturer;
                    Model.Value = detailResult.Data.Model;
                    AllowManufacturerEdit = false;
                    AllowModelEdit = false;
                    ActionText = I18N.String(I18N.SdeCreationEditNameActionCreate);
                    // Init now succeeds only if the taken-name check can finish.
                    return await CheckForNameTakenAsync(ctoken);
                }
                // A failed detail fetch fails init. The error goes through DefaultErrorHandler.
                return false;
            }
            
            Manufacturer.Value = state.Manufacturer;
            Model.Value = state.Model;
            AllowManufacturerEdit = true;
            AllowModelEdit = true;
            // Editable names skip the taken-name check. CreateAsync checks the final name with the
            // server anyway.
            HasNameTaken = false;
            // Validates at once, so preset values show their errors before the user types
            // anything.
            ValidateName(Name);
            ActionText = state.ViaNotInTheList
                    ? I18N.String(I18N.SdeCreationEditNameActionNext)
                    : I18N.String(I18N.SdeCreationEditNameActionCreate);
            return true;
        }

        private async Task<bool> CheckForNameTakenAsync(CancellationToken ctoken)
        {
            // With a home device, the cloud match decides: an incompatible match counts as taken,
            // and a failed request returns false and leaves HasNameTaken as it was. Without one,
            // the composed name is looked up in the local cloud cache, and the check always
            // succeeds.
            if (state.HasHomeDevice)
            {
                // via Home
                var result = await DataBroker.GetMatchingSoftDeviceAsync(state.HomeDevice.Name, DefaultErrorHandler, ctoken, false);
                if (result.Succeeded)
                {
                    HasNameTaken = result.Data.IsIncompatible;
                }
                return result.Succeeded;
            }
            
            // via My Devices or Not-On-The-List
            HasNameTaken = CloudCache.HasSoftDeviceName(Name);
            return true;
        }

        public void ApplyName()
        {
            // Trimming is done here, so the state holds names without surrounding spaces while the
            // fields keep what the user typed.
            state.Manufacturer = Manufacturer.Value.Trim();
            state.Model = Model.Value.Trim();
            state.Name = Name.Trim();
        }

        public async Task<bool> CreateAsync(CancellationToken ctoken)
        {
            // When CheckNameAsync succeeds it overwrites IsNameValid with the server's verdict, so
            // the second test reads the server's answer, not the local validation result.
            if (!await CheckNameAsync(ctoken) || !IsNameValid)
            {
                return false;
            }

            // Branches in this order: a home device forks. Otherwise a developer discovered device
            // or ShouldGenerate generates, and anything else forks. state.DiscoveredDevice is read
            // only when there is no home device, so it must be set then.
            if (state.HasHomeDevice)
            {
                return await ForkExistingAsync(state.SelectedSoftDeviceName, state.SelectedVersion, ctoken);
            }

            if (state.DiscoveredDevice.IsDeveloper || state.ShouldGenerate)
            {
                return await GenerateAsync(ctoken);
            }
            return await ForkExistingAsync(state.SelectedSoftDeviceName, state.SelectedVersion, ctoken);
        }

        private async Task<bool> ForkExistingAsync(string softDeviceName, string version, CancellationToken ctoken)
        {
            var result = await DataBroker.ForkPublicSoftDeviceAsync(softDeviceName, version, DefaultErrorHandler, ctoken);
            // AlreadyCreated lets the caller tell that the cloud call went through.
            AlreadyCreated = result.Succeeded;
            return result.Succeeded;
        }

        private async Task<bool> GenerateAsync(CancellationToken ctoken)
        {
            var bridgeName = AppContext.DataModel.LocalBridgeName();
            // Generating needs the local bridge name. Without one a generic error is set and no
            // request is sent.
            if (string.IsNullOrEmpty(bridgeName))
            {
                Log.Debug("Local bridge not available for GenerateSoftDevice");
                SetError(I18N.String(I18N.ErrorDefaultGenericError), null);
                return false;
            }
            var hwId = state.DiscoveredDevice.HwId;
            var result = await DataBroker.GenerateSoftDeviceAsync(hwId, bridgeName, Name, Manufacturer.Value, Model.Value, state.ModelNumber, DefaultErrorHandler, ctoken);
            AlreadyCreated = result.Succeeded;
            return result.Succeeded;
        }

        private async Task<bool> CheckNameAsync(CancellationToken ctoken)
        {
            var nameCheckResult = await DataBroker.CheckSoftDeviceNameAsync(null, Name, false, DefaultErrorHandler, ctoken, false);
            if (nameCheckResult.Succeeded)
            {
                IsNameValid = nameCheckResult.Data.NameOk;
                NameErrorText = IsNameValid ? String.Empty : I18N.String(I18N.ValSoftDeviceNameErrorGeneric);
            }
            else
            {
                // If the check request itself fails, the name is marked valid and the error text
                // is cleared, so only the request error shows. The false return still stops
                // CreateAsync.
                IsNameValid = true;
                NameErrorText = string.Empty;
            }
            return nameCheckResult.Succeeded;
        }

        private void ValidateName(string name)
        {
            // A single validation result sets both the combined name flags and each field's own
            // flag and message.
            var nameResult = Validation.ValidateSoftDeviceName(Manufacturer.Value, Model.Value, null, true);
            IsNameValid = nameResult.IsNameValid;
            NameErrorText = nameResult.NameError;

            Manufacturer.IsValid = nameResult.IsManufacturerValid;
            Manufacturer.ErrorText = nameResult.ManufacturerError;
            Model.IsValid = nameResult.IsModelValid;
            Model.ErrorText = nameResult.ModelError;
        }
    }
}
