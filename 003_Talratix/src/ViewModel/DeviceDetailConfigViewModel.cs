/*
 * Holds the configuration editor state for one device. It loads the device detail through
 * DataBroker and wraps the device's soft-panel variables and system variables in two
 * SoftPanelViewModel instances. It also collects the VariableHolder edits that the view registers.
 * Any change to a holder re-runs validation, so EnableUpdate stays false while any holder reports
 * an error. ReconfigureAsync writes each holder's value to the device in turn and then resets the
 * adapter, stopping at the first failure; CancelChange reverts the holders instead. While
 * observing, it listens to cache changes of the device's variables and to the home device list, so
 * a rename reloads the device under its new name.
 */
using Talratix.Model;
using Talratix.Message;
using static Talratix.DataModel;
using System.Collections.Generic;
using System;
using Talratix.Cloud;
using System.ComponentModel;
using Talratix.SwaggerV2.Client;
using System.Threading;

namespace Talratix.ViewModel
{
    internal class DeviceDetailConfigViewModel : ConnectedViewModel, IDataItemPropertyChangedHandler, IDataCollectionChangedHandler<HomeDevice>
    {
        /// <summary>
        /// Gates the apply action in the view; ValidateConfig recomputes it whenever a holder is
        /// added or one of them raises PropertyChanged.
        /// </summary>
        public bool EnableUpdate 
        {
            get { return enableUpdate; }
            set { enableUpdate = value; OnPropertyChanged(nameof(EnableUpdate)); }
        }
        private bool enableUpdate = true;
        /// <summary>
        /// Not fixed after construction: ItemReplaced overwrites it with the new name when this
        /// device is renamed in the home device list.
        /// </summary>
        private string Name;
        private string ownerUsername;
        /// <summary>
        /// Null until the first successful FetchDeviceAsync. ConfigService, CreatePVars and
        /// ResetAdapterAsync dereference it, so they need a completed fetch.
        /// </summary>
        private HomeDeviceDetail Device;

        public ServiceViewModel ConfigService {
            get {
                // Returns null when the soft panel names no config service, when PVars is not
                // built yet, or when the id is not a key of PVars.Services.
                if (Device.SoftPanel.ConfigService != null 
                    && PVars != null && PVars.Services.ContainsKey(Device.SoftPanel.ConfigService))
                {
                    return PVars.Services[Device.SoftPanel.ConfigService];
                }
                return null;
            }
        }

        /// <summary>
        /// The observing methods attach and detach Holder_PropertyChanged on every holder that is
        /// in this list at that moment; this class never clears the list.
        /// </summary>
        private List<VariableHolder> holders = new List<VariableHolder>();
        
        public SoftPanelViewModel PVars 
        {
            get { return pVars; }
            set { pVars = value; OnPropertyChanged(nameof(PVars)); }
        }
        private SoftPanelViewModel pVars;

        public SoftPanelViewModel SysVars
        {
            get { return sysVars; }
            set { sysVars = value; OnPropertyChanged(nameof(SysVars)); }
        }
        private SoftPanelViewModel sysVars;
        /// <summary>
        /// Serializes FetchDeviceAsync, so concurrent refreshes and rename reloads do not
        /// interleave their Device, SysVars and PVars assignments.
        /// </summary>
        private AsyncLock DeviceFetchLock = new AsyncLock();

        public DeviceDetailConfigViewModel(string name, string ownerName)
        {
            Name = name;
            ownerUsername = ownerName;
        }


        protected override async System.Threading.Tasks.Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            if (!await FetchDeviceAsync(cancellationToken, force: false))
                return false;

            return true;
        }

        protected override async System.Threading.Tasks.Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchDeviceAsync(cancellationToken, force);
        }

        protected override System.Threading.Tasks.Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Registers this instance as the property-change handler for the device's pvars and
            // sysvars in the cache, so updates arrive in HandlePropertyChanged.
            CloudCache.StartListenDevicePvarPropertyChanged(this, Name, ownerUsername, false);
            CloudCache.StartListenDeviceSysVarPropertyChanged(this, Name, ownerUsername, true);
            CloudCache.StartListenHomeDeviceList(this);
            // Holders are subscribed only here, so validation reacts to edits only between start
            // and stop of observing.
            foreach (var holder in holders)
                holder.PropertyChanged += Holder_PropertyChanged;
            return System.Threading.Tasks.Task.FromResult(true);
        }

        protected override System.Threading.Tasks.Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenDevicePvarPropertyChanged(this, Name, ownerUsername);
            CloudCache.StopListenDeviceSysVarPropertyChanged(this, Name, ownerUsername);
            CloudCache.StopListenHomeDeviceList(this);
            foreach (var holder in holders)
                holder.PropertyChanged -= Holder_PropertyChanged;
            return System.Threading.Tasks.Task.FromResult(true);
        }

        public void AddHolder(VariableHolder holder)
        {
            holders.Add(holder);
            // A newly added holder may already hold an invalid value, so validity is recomputed at
            // once rather than on its first change.
            EnableUpdate = ValidateConfig();
        }

        public async System.Threading.Tasks.Task<bool> FetchDeviceAsync(CancellationToken cancellationToken, bool force = false)
        {
            using (await DeviceFetchLock.LockAsync())
            {
                // The force flag maps to invalidate, so a forced refresh bypasses cached detail
                // while the initial load does not.
                var result = await DataBroker.GetHomeDeviceDetailAsync(Name,
                ownerUsername, DefaultErrorHandler, cancellationToken, invalidate: force);
                if (!result.Succeeded)
                    return false;
                Device = result.Data;
                // Both view models are replaced wholesale (SysVars first), and each setter raises
                // PropertyChanged so bound views rebind to the new instances.
                CreateSysVars();
                CreatePVars();
                return true;
            }
        }

        public async System.Threading.Tasks.Task<bool> ReconfigureAsync(CancellationToken ctoken)
        {
            var result = true;
            // Values are sent one at a time in registration order. On the first failed write the
            // method returns false without resetting the adapter, and earlier writes stay applied.
            foreach (var holder in holders)
            {
                result = await ApplyPvarsAsync(holder.VariableDef.ServiceName, holder.VariableDef.Name, holder.Value, ctoken);
                if (!result) return false;
            }

            if (result)
                result = await ResetAdapterAsync(ctoken);

            return result;
        }

        public async System.Threading.Tasks.Task<bool> ResetAdapterAsync(CancellationToken ctoken)
        {
            // Uses Device.Name, so Device must have been fetched before calling this.
            var result = await DataBroker.ResetDeviceAsync(Device.Name, ownerUsername,
                                                    DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        private async System.Threading.Tasks.Task<bool> ApplyPvarsAsync(string serviceId, string pvarId,
                                                                        object value, CancellationToken ctoken)
        {
            var result = await DataBroker.SetDevicePvarAsync(Name, ownerUsername, serviceId, pvarId, value,
                                                DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        public void CancelChange()
        {
            foreach (var holder in holders)
                holder.Reset();
        }

        private void CreatePVars()
        {
            PVars = new SoftPanelViewModel(CloudCache.GetDevicePVars(Device.Name, Device.Owner.Username),
                                           Device.SoftPanel, Device.Name);
        }

        private void CreateSysVars()
        {
            SysVars = new SoftPanelViewModel(CloudCache.GetDeviceSysVars(Name, ownerUsername),
                                            HomeDeviceDetail.SysVarsDef, Device.Name);
        }

        public void HandlePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Picks the variable set by comparing the sender by reference with the Data of the
            // current view models. In either branch, an empty property name or the PVars name
            // merges the sender's data into that view model.
            if (sender == PVars.Data)
            {
                if (string.IsNullOrEmpty(args.PropertyName) ||
                        args.PropertyName == nameof(PVars))
                {
                    PVars.Merge(sender as SoftPanelData);
                }
            } else if (sender == SysVars.Data)
            {
                if (string.IsNullOrEmpty(args.PropertyName) ||
                        args.PropertyName == nameof(PVars))
                {
                    SysVars.Merge(sender as SoftPanelData);
                }
            }
        }

        private void Holder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            EnableUpdate = ValidateConfig();
        }

        private bool ValidateConfig()
        {
            // Returns false at the first holder with an error; with no holders it returns true.
            foreach (var holder in holders)
            {
                if (holder.HasError())
                    return false;
            }
            return true;
        }
        #region IDataCollectionChangedHandler

        public void ItemAdded(HomeDevice item, int index)
        {
            // do nothing
        }

        public void ItemRemoved(HomeDevice item, int index)
        {
            // do nothing
        }

        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            // Only a replacement of this device, matched by its old name and owner, triggers a
            // reload; the owner stays the same and only Name takes the new value.
            if (oldItem.Name == Name && oldItem.Owner.Username == ownerUsername)
            {
                // reload everything
                Name = newItem.Name;
                await FetchDeviceAsync(EventToken);
            }
        }

        public void CollectionSet(List<HomeDevice> items)
        {
            // do nothing
        }
        #endregion // IDataCollectionChangedHandler

    }
}
