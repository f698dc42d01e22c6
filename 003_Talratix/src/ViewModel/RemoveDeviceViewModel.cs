/*
 * Drives the removal of a home device. Initialization loads the device detail and the cached home
 * device, and ownership and the confirmation dialog's title and message are derived from them.
 * DeleteDeviceAsync wraps the deletion with the RemovalInProgress flag, DeleteAsync logs any
 * exception that escapes, and DeleteHelperAsync does the work. Before any cloud call the helper
 * marks the device's saved page state with deleting = true and resets that flag when a step fails.
 * Owners unfollow debugging before removal, while other users only remove the device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using Talratix.Cloud;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix.ViewModel
{
    class RemoveDeviceViewModel : ConnectedViewModel
    {
        string Name;
        HomeDeviceDetail Device;
        string ownerName;
        HomeDevice homeDevice;

        public string ProtocolId => Device?.ProtocolId;


        bool removalInProgress;
        public bool RemovalInProgress
        {
            get { return removalInProgress; }
            set
            {
                removalInProgress = value;
                OnPropertyChanged("RemovalInProgress");
            }
        }

        string removalText;
        public string RemovalText
        {
            get { return removalText; }
            set
            {
                removalText = value;
                OnPropertyChanged("RemovalText");
            }
        }

        public bool IsOwner
        {
            get
            {
                // Ownership comes from the cached home device loaded during initialization, not
                // from the detail fetched from the server.
                return homeDevice?.Owner.Username == AppContext.CurrentUserUsername;
            }
        }

        public string DeleteDialogMessage
        {
            get
            {
                if (IsOwner)
                {
                    return I18N.String(I18N.RmdDeleteOwnerConfirmMessage);
                }
                else
                {
                    return I18N.String(I18N.RmdDeleteUserConfirmMessage);
                }
            }
        }


        public string DeleteDialogTitle
        {
            get
            {
                return I18N.Format(I18N.RmdDeleteConfirmTitle, Device?.DisplayName);
            }
        }

        public bool ShowDashboard { get; }

        public RemoveDeviceViewModel(string name, string ownerName, bool showDashboard)
        {
            Name = name;
            this.ownerName = ownerName;
            ShowDashboard = showDashboard;
        }

        protected async override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var res = await DataBroker.GetHomeDeviceDetailAsync(Name, ownerName, DefaultErrorHandler, cancellationToken);
            if (!res.Succeeded)
            {
                return false;
            }
            Device = res.Data;
            homeDevice = CloudCache.GetHomeDevice(Name, ownerName);
            // An empty property name signals that every property changed, so bindings re-read
            // IsOwner, the dialog texts and ProtocolId after loading.
            OnPropertyChanged(string.Empty);
            return res.Succeeded;
        }

        /// <summary>
        /// RemovalInProgress stays raised for the whole call. DeleteAsync catches exceptions from
        /// the helper, so the flag is also reset after a failure.
        /// </summary>
        public async Task<bool> DeleteDeviceAsync(CancellationToken ctoken)
        {
            RemovalInProgress = true;

            var result = await DeleteAsync(ctoken);

            RemovalInProgress = false;

            return result;
        }

        async Task<bool> DeleteAsync(CancellationToken ctoken)
        {
            bool deleted = false;
            try
            {
                deleted = await DeleteHelperAsync(ctoken);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }
            return deleted;
        }

        /// <summary>
        /// Returns the cloud result on every normal path. The code after the catch runs only when
        /// an exception reached SetError. It then saves a new state object holding only deleting =
        /// false, instead of re-reading the stored state.
        /// </summary>
        async Task<bool> DeleteHelperAsync(CancellationToken ctoken)
        {
            try
            {
                RemovalText = I18N.String(I18N.RmdDeleteInProgress);

                // Marks the page state before any cloud call so the device page can see that a
                // removal is under way. Each failure path below sets the flag back.
                var state = DataModel.GetDevicePageState(Name, ownerName);
                state["deleting"] = true;
                DataModel.SaveDevicePageState(Name, ownerName, state);

                if (IsOwner)
                {
                    // The owner unfollows debugging first; if that fails, the deleting flag is
                    // cleared.
                    var resultPublicInfo = await DataBroker.UnfollowDeviceDebugAsync(Name, ownerName, DefaultErrorHandler, ctoken);
                    if (!resultPublicInfo.Succeeded)
                    {
                        // Re-reads the stored state instead of reusing the earlier object, so
                        // other keys saved in the meantime are kept when the flag is cleared.
                        state = DataModel.GetDevicePageState(Name, ownerName);
                        state["deleting"] = false;
                        DataModel.SaveDevicePageState(Name, ownerName, state);
                        return false;
                    }
                    // Removal is attempted only after the unfollow succeeded. On success the
                    // deleting flag is left set.
                    var promiseResult = await DataBroker.RemoveDeviceAsync(Name, ownerName, DefaultErrorHandler, ctoken);
                    if (!promiseResult.Succeeded)
                    {
                        //undo deleting if not successful
                        state = DataModel.GetDevicePageState(Name, ownerName);
                        state["deleting"] = false;
                        DataModel.SaveDevicePageState(Name, ownerName, state);
                    }
                    return promiseResult.Succeeded;
                }
                else  //not owner, user removing self. drop device from dashboard
                {
                    // Uses the same removal call and reset-on-failure handling as the owner
                    // branch, without the unfollow step.
                    var promiseResult = await DataBroker.RemoveDeviceAsync(Name, ownerName, DefaultErrorHandler, ctoken);
                    if (!promiseResult.Succeeded)
                    {
                        //undo deleting if not successful
                        state = DataModel.GetDevicePageState(Name, ownerName);
                        state["deleting"] = false;
                        DataModel.SaveDevicePageState(Name, ownerName, state);
                    }
                    return promiseResult.Succeeded;
                }
            }
            catch (Exception ex)
            {
                SetError(ex);

            }

            JObject state1 = new JObject();
            state1["deleting"] = false;
            DataModel.SaveDevicePageState(Name, ownerName, state1);
            return false;
        }
    }
}
