/*
 * Extends the add-device flow for a device that has no soft device definition. The user edits
 * manufacturer and model, a developer soft device is generated on the local bridge under the
 * composed name, and the device is then added with that definition. CreateAsync generates only
 * once and caches the name, so a retry after a failed add skips generation. Two validators check
 * the composed soft device name and the device name. Each calls the other once, guarded by the
 * validateFurther flag, and both reject a device name that matches the soft device name.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Talratix.Cloud;
using Talratix.Model;
using Serilog;
using Talratix.ViewModel;

namespace Talratix
{
    class DdiAddSoftDeviceViewModel : DdiAddDeviceViewModel
    {
        private bool isSoftDeviceNameValid;
        private string softDeviceNameErrorText;
        /// <summary>
        /// Set after a successful generation. Once it is non-empty, the soft device name counts as
        /// valid and is no longer checked.
        /// </summary>
        private string createdSoftDeviceName;

        public BaseStringVM Manufacturer { get; } = new NormalizedStringVM();
        public BaseStringVM Model { get; } = new NormalizedStringVM();

        /// <summary>
        /// Both the composed soft device name and the device name must have passed their last
        /// validation.
        /// </summary>
        public bool IsValid => IsSoftDeviceNameValid && Name.IsValid;

        public string SoftDeviceName
        {
            get
            {
                // A null manufacturer or model becomes an empty string, and both are trimmed
                // before they are composed.
                var manufacturer = Manufacturer.Value != null ? Manufacturer.Value.Trim() : string.Empty;
                var model        = Model.Value != null ? Model.Value.Trim() : string.Empty;
                return SoftDevice.ComposeName(manufacturer, model);
            }
        }

        public bool IsSoftDeviceNameValid
        {
            get
            {
                return isSoftDeviceNameValid;
            }
            set
            {
                isSoftDeviceNameValid = value;
                OnPropertyChanged(nameof(IsSoftDeviceNameValid));
            }
        }

        public string SoftDeviceNameErrorText
        {
            get
            {
                return softDeviceNameErrorText;
            }
            set
            {
                softDeviceNameErrorText = value;
                OnPropertyChanged(nameof(SoftDeviceNameErrorText));
            }
        }

        public Action<string> SoftDeviceNameValidator => ValidateSoftDeviceName;

        public string ProtocolId { get; }

        /// <summary>
        /// Prefills manufacturer and model from the discovered device. Any change to either one
        /// raises a change on SoftDeviceName, because that name is computed from both.
        /// </summary>
        public DdiAddSoftDeviceViewModel(string json) : base(json)
        {
            Manufacturer.Value = State.DiscoveredDevice.Manufacturer;
            Manufacturer.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(SoftDeviceName));
            Manufacturer.Validate = SoftDeviceNameValidator;

            Model.Value = State.DiscoveredDevice.Model;
            Model.PropertyChanged += (sender, e) => OnPropertyChanged(nameof(SoftDeviceName));
            Model.Validate = SoftDeviceNameValidator;

            this.ProtocolId = State.DiscoveredDevice.ProtocolId;
        }

        /// <summary>
        /// Example: generation succeeds but the add fails because the name exists. A second call
        /// finds createdSoftDeviceName set, skips generation and retries only the add.
        /// </summary>
        public async Task<AddResult> CreateAsync(CancellationToken ctoken)
        {
            if (string.IsNullOrEmpty(createdSoftDeviceName))
            {
                this.createdSoftDeviceName = await CreateSoftDeviceAsync(ctoken);
            }
            if (!string.IsNullOrEmpty(createdSoftDeviceName))
            {
                // The add that follows reads the selected soft device name and version from State,
                // so they must be set before AddDeviceAsync runs.
                State.WasSoftDeviceGenerated = true;
                State.SelectedSoftDeviceName = createdSoftDeviceName;
                State.SelectedSoftDeviceVersion = "(Development)";
                return await AddDeviceAsync(ctoken);
            }

            return AddResult.Error;
        }

        /// <summary>
        /// Control reaches the generic failure message only after an exception. A null returned by
        /// GenerateDeveloperDeviceAsync passes straight through without it.
        /// </summary>
        private async Task<string> CreateSoftDeviceAsync(CancellationToken ctoken)
        {
            try
            {
                ClearError();
                return await GenerateDeveloperDeviceAsync(ctoken);
            }
            catch (Exception ex)
            {
                SetError(ex);
            }

            SetError(I18N.String(I18N.DdiFailedSaveDeviceDef), null);
            return null;
        }

        /// <summary>
        /// Needs a local bridge name. Without one it sets a generic error and returns null. On
        /// success it stores the partial-generation flag in State and returns the composed
        /// SoftDeviceName as it reads at that moment.
        /// </summary>
        private async Task<string> GenerateDeveloperDeviceAsync(CancellationToken ctoken)
        { 
            var bridgeName = AppContext.DataModel.LocalBridgeName();
            if (string.IsNullOrEmpty(bridgeName))
            {
                Log.Debug("Local bridge not available for GenerateSoftDevice (developer)");
                SetError(I18N.String(I18N.ErrorDefaultGenericError), null);
                return null;
            }

            var device = State.DiscoveredDevice;
            try
            {
                var result = await DataBroker.GenerateSoftDeviceAsync(device.HwId, bridgeName, SoftDeviceName,
                    Manufacturer.Value, Model.Value, State.DiscoveredDevice.ModelNumber, DefaultErrorHandler, ctoken);
                if (result.Succeeded)
                {
                    State.PartialGeneration = result.Data.Partial;
                }
                return result.Succeeded ? SoftDeviceName : null;
            }
            catch (Exception ex)
            {
                // Broker exceptions are logged here and turned into a null result, so the caller
                // sees a failure without an exception.
                Util.LogEx(ex);
                Log.Error($"Failed to generate Device Definition for: {device.HwId}");
            }
            return null;
        }
  
        /// <summary>
        /// The argument is ignored. Validation always reads the current Manufacturer and Model
        /// values.
        /// </summary>
        void ValidateSoftDeviceName(string name)
        {
            ValidateNames(true);
        }

        public bool Validate()
        {
            return ValidateNames(true);
        }

        /// <summary>
        /// Copies each per-field result from Validation.ValidateSoftDeviceName into the
        /// manufacturer, model and combined-name error state. With validateFurther true it then
        /// runs the device-name override with false, which ends the chain. Example: editing the
        /// model calls ValidateNames(true), then ValidateName(value, false), then stops.
        /// </summary>
        bool ValidateNames(bool validateFurther)
        {
            if (string.IsNullOrEmpty(createdSoftDeviceName))
            {
                var validateResult = Validation.ValidateSoftDeviceName(Manufacturer.Value, Model.Value, null, true);
                IsSoftDeviceNameValid = validateResult.IsNameValid;
                SoftDeviceNameErrorText = validateResult.NameError;
                Manufacturer.IsValid = validateResult.IsManufacturerValid;
                Manufacturer.ErrorText = validateResult.ManufacturerError;
                Model.IsValid = validateResult.IsModelValid;
                Model.ErrorText = validateResult.ModelError;

                // The device name and the soft device name must differ. Both fields are marked
                // invalid with the same message.
                if (IsSoftDeviceNameValid && Validation.IsSameName(SoftDeviceName, Name.Value))
                {
                    IsSoftDeviceNameValid = false;
                    SoftDeviceNameErrorText = I18N.String(I18N.DdiNamesCannotBeTheSameError);
                    Name.IsValid = false;
                    Name.ErrorText = I18N.String(I18N.DdiNamesCannotBeTheSameError);
                }
            }
            else
            {
                // Once the softdevice has been created is it valid by definition
                IsSoftDeviceNameValid = true;
                SoftDeviceNameErrorText = string.Empty;
            }

            if (validateFurther)
            {
                ValidateName(Name.Value, false);
            }
            return IsValid;
        }

        /// <summary>
        /// Resets the added soft device name and field errors after the base clears the device name
        /// error.
        /// </summary>
        public override void ClearValidationErrors()
        {
            base.ClearValidationErrors();
            IsSoftDeviceNameValid = true;
            SoftDeviceNameErrorText = string.Empty;
            Manufacturer.ClearError();
            Model.ClearError();
        }

        /// <summary>
        /// The base check runs first, then the same-name rule, which applies only when the base
        /// accepted the name. With validateFurther true it revalidates the soft device fields once,
        /// passing false so they do not call back.
        /// </summary>
        protected override void ValidateName(string name, bool validateFurther)
        {
            base.ValidateName(name, validateFurther);
            if (Name.IsValid && Validation.IsSameName(SoftDeviceName, name))
            {
                IsSoftDeviceNameValid = false;
                SoftDeviceNameErrorText = I18N.String(I18N.DdiNamesCannotBeTheSameError);
                Name.IsValid = false;
                Name.ErrorText = I18N.String(I18N.DdiNamesCannotBeTheSameError);
            }

            if (validateFurther)
            {
                ValidateNames(false);
            }
        }
    }
}
