/*
 * Adds a discovered device to the user's account through DataBroker, using a DdiState parsed from
 * a JSON string and a user-entered device name that is validated on change. AddStatusValue picks
 * what AddDeviceAsync does: an already-added device returns at once, an already-owned device gets
 * a share request, and any other device is created. A "DeviceOwned" error during creation moves
 * the status to AlreadyOwned, so the next AddDeviceAsync call requests access instead of creating
 * again. Only a successful creation writes the added names back into the shared state and sends a
 * dashboard navigation message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Talratix.Cloud;
using Talratix.ViewModel;

using Serilog;
using Talratix.Model;
using Talratix.Message;
using Android.Content;
using Talratix.SwaggerV2.Client;

namespace Talratix
{
    class DdiAddDeviceViewModel : ConnectedViewModel
    {
        /// <summary>
        /// Where the device stands for this user; it drives the button text, the cannot-add text
        /// and the branch taken in AddDeviceAsync.
        /// </summary>
        public enum AddStatus
        {
            Available,
            AlreadyOwned,
            AlreadyAdded
        }

        public enum AddResult
        {
            Error,
            Added,
            WasAlreadyAdded,
            AccessRequested
        }

        /// <summary>
        /// Starts at Available, the enum's first value, so a new view model tries to create the
        /// device. Within this class only AddDeviceInternalAsync changes it, to AlreadyOwned.
        /// </summary>
        private AddStatus addStatusValue;

        /// <summary>
        /// Bound to the one-argument overload, which validates the given text with validateFurther
        /// set to true.
        /// </summary>
        public Action<string> NameValidator => ValidateName;

        public BaseStringVM Name { get; } = new NormalizedStringVM();

        public AddStatus AddStatusValue
        {
            get
            {
                return addStatusValue;
            }
            // Raises change notifications for the properties computed from the status, so the UI's
            // cannot-add flag and text follow the new value.
            private set
            {
                addStatusValue = value;                
                OnPropertyChanged(nameof(AddStatusValue));
                OnPropertyChanged(nameof(CannotAdd));
                OnPropertyChanged(nameof(CannotAddText));
                OnPropertyChanged("IsNameValid");
            }
        }

        public string AddActionText
        {
            get
            {
                switch (AddStatusValue)
                {
                    case AddStatus.AlreadyOwned: return I18N.String(I18N.DdiRequestAccess);
                    case AddStatus.AlreadyAdded: return I18N.String(I18N.DdiDialogButtonGotIt);
                    default: return I18N.String(I18N.DdiAddDeviceButtonAction);
                }
            }
        }

        public bool CannotAdd => AddStatusValue != AddStatus.Available;

        public string CannotAddText
        {
            get
            {
                switch (AddStatusValue)
                {
                    case AddStatus.AlreadyOwned: return I18N.String(I18N.DdiErrorDeviceIsAlreadyOwned);
                    case AddStatus.AlreadyAdded: return I18N.String(I18N.DdiErrorDeviceAlreadyAdded);
                    default: return string.Empty;
                }
            }
        }
        
        public DdiState State { get; }
        
        /// <summary>
        /// The name starts as an empty string. The validator is attached only after that value is
        /// set.
        /// </summary>
        public DdiAddDeviceViewModel(string json)
        {
            State = new DdiState(json);
            Name.Value = string.Empty;
            Name.Validate = NameValidator;
        }

        /// <summary>
        /// The result starts as Error, and each branch raises it only when its own call succeeds.
        /// For example, with status AlreadyOwned and a failed share request, the method returns
        /// Error.
        /// </summary>
        public async Task<AddResult> AddDeviceAsync(CancellationToken ctoken)
        {
            ClearError();
            AddResult res = AddResult.Error;
            if (this.AddStatusValue == AddStatus.AlreadyAdded)
            {
                // Already added, show check in UI
                res = AddResult.WasAlreadyAdded;
            }
            else if (this.AddStatusValue == AddStatus.AlreadyOwned)
            {
                if (await this.RequestPermitAsync(ctoken))
                {
                    res = AddResult.AccessRequested;
                }
            }
            else if (await this.AddDeviceInternalAsync(ctoken))
            {
                res = AddResult.Added;
            }

            // WasAlreadyAdded and AccessRequested return without touching State or sending a
            // message. Only a new device records its names.
            if (res == AddResult.Added)
            {
                State.AddedDeviceName = this.Name.Value;
                State.AddedSoftDeviceName = State.SelectedSoftDeviceName;
                // A scan started from home devices returns to the Devices page. Any other source
                // returns to Connectivity.
                DashboardMessage.Send(State.Source == DdiScanSource.HomeDevices ? DashboardMessage.TargetPage.Devices : DashboardMessage.TargetPage.Connectivity, true);
            }

            return res;
        }

        /// <summary>
        /// Creates the device with the selected soft device name and version and the discovered
        /// hardware id and config. The error callback sorts API errors by name and returns true on
        /// every path. A false result with the flag set means the device belongs to someone else.
        /// </summary>
        private async Task<bool> AddDeviceInternalAsync(CancellationToken ctoken)
        {
            // Written inside the error callback and read only after the awaited call returns.
            bool handleOwnedByOthers;
            try
            {
                ClearError();
                handleOwnedByOthers = false;
                var name = State.SelectedSoftDeviceName;
                var version = State.SelectedSoftDeviceVersion;
                var device = State.DiscoveredDevice;

                var result = await DataBroker.CreateDeviceAsync(name, version, device.HwId, this.Name.Value, device.Config, args =>
                {
                    
                    if (args.Ex is ApiException ex)
                    {
                        string errorName = Util.GetErrorName(ex);
                        // A duplicate name sets a specific error, and the method still returns
                        // false.
                        if (errorName == "NameAlreadyExists")
                        {
                            SetError(I18N.String(I18N.ErrorNameExists), null);
                            return true;
                        }
                        else if (errorName == "DeviceOwned")
                        {
                            handleOwnedByOthers = true;
                            return true;
                        }
                    }

                    SetError(Talratix.I18N.String(Talratix.I18N.DdiFailedToAddDevice), null);
                    Util.LogEx(args.Ex);
                    return true;
                }, ctoken);

                if (result.Succeeded)
                {
                    return true;
                }
                else if (handleOwnedByOthers)
                {
                    // Switching the status here changes the UI text and makes the next
                    // AddDeviceAsync call request access. False is still returned, so this attempt
                    // yields Error.
                    this.AddStatusValue = AddStatus.AlreadyOwned;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the call itself, rather than passed to the callback, become
                // the view model's error, and the method returns false.
                SetError(ex);
            }

            return false;
        }

        /// <summary>
        /// Asks to share the discovered device by hardware id. The failure callback fills the error
        /// summary and details, and the method returns whether the broker call succeeded.
        /// </summary>
        public async Task<bool> RequestPermitAsync(CancellationToken ctoken)
        {
            var device = State.DiscoveredDevice;

            var result = await DataBroker.RequestShareDeviceAsync(device.HwId, args =>
            {
                ErrorSummary = I18N.Format(I18N.BridgeFailedToRequestPermit, this.Name);
                ErrorDetails = Util.ExToString(args.Ex);
                return true;
            }, ctoken);

            if (result.Succeeded)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ValidateName()
        {
            ValidateName(Name.Value, true);
        }

        private void ValidateName(string name)
        {
            ValidateName(name, true);
        }

        /// <summary>
        /// Validation.ValidateDeviceName returns null for a valid name, or else the error text to
        /// show. The base version ignores validateFurther. Overrides use it to stop mutual
        /// validation from recursing.
        /// </summary>
        protected virtual void ValidateName(string name, bool validateFurther)
        {
            var result = Validation.ValidateDeviceName(name, null);
            if (result == null)
            {
                Name.ErrorText = string.Empty;
                Name.IsValid = true;
                return;
            }
            Name.ErrorText = result;
            Name.IsValid = false;
        }

        public virtual void ClearValidationErrors()
        {
            Name.ClearError();
        }
    }
}
