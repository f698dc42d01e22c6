/*
 * Builds the list of devices that a new soft device can be created from: the user's own home
 * devices for the chosen protocol, plus devices found by live discovery through the local bridge
 * when the state asks for it. The list stays sorted by name. Home entries are sorted before they
 * are added, and discovered entries are inserted at their binary-search position as discovery
 * events arrive. When the user picks a device, ApplySelectionAsync decides the next wizard step,
 * checking the cloud for an existing matching soft device and copying manufacturer, model and
 * model number into the shared SdeCreationState.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix
{
    class SdeCreationSelectDeviceVM : DdiBaseScanViewModel
    {
        public ObservableCollection<SdeCreationDeviceVM> Devices { get; } = new ObservableCollection<SdeCreationDeviceVM>();

        private readonly SdeCreationDeviceNameComparer nameComparer = new SdeCreationDeviceNameComparer();
        private readonly AsyncLock propertyLock = new AsyncLock();
        private readonly SdeCreationState state;
        private SdeCreationDeviceVM selectedDevice;

        private CancellationToken eventToken;
        private string bridgeName;
        private bool showEmptyState;

        public SdeCreationSelectDeviceVM(SdeCreationState state, CancellationToken ctoken)
        {
            this.state = state;
            ShowNotOnTheList = state.ShowNotOnTheList;
            eventToken = ctoken;
        }

        public SdeCreationDeviceVM SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }

        public bool ShowNotOnTheList { get; private set; }
        /// <summary>
        /// The progress indicator appears only when discovery is part of this step.
        /// </summary>
        public bool ShowProgress => state.IncludeDiscovered;

        public bool ShowEmptyState
        {
            get => showEmptyState;
            set { showEmptyState = value; OnPropertyChanged("ShowEmptyState"); }
        }

        public string SoftDeviceName => state.SelectedSoftDeviceName;
        public DataBroker.OnErrorHandler ErrorHandler => DefaultErrorHandler;

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Clearing first lets init run again without leaving duplicate or stale entries.
            Devices.Clear();
            SelectedDevice = null;
            ShowEmptyState = false;

            bridgeName = AppContext.DataModel.LocalBridgeName();
            // Discovery is started later with this bridge name, so init fails without it.
            if (string.IsNullOrEmpty(bridgeName))
            {
                SetError(I18N.String(I18N.ErrorDefaultGenericError), null);
                return Task.FromResult(false);
            }

            var list = CloudCache.GetHomeDeviceList();
            // Uses the same culture comparison as nameComparer, so later binary-search inserts of
            // discovered devices land in the right places. For example, [Lamp, Blind] becomes
            // [Blind, Lamp], and a discovered "Fan" is then inserted at index 1.
            list.Sort((a, b) => String.Compare(a.Name, b.Name));

            var username = AppContext.CurrentUserUsername;
            foreach (var homeDevice in list)
            {
                // Only home devices of the selected protocol that the current user owns are
                // offered.
                if (homeDevice.ProtocolId == state.ProtocolId && homeDevice.Owner.Username == username)
                {
                    Devices.Add(new SdeCreationDeviceVM(homeDevice));
                }
            }

            if (Devices.Count > 0)
            {
                // Preselects the first entry. When no home device qualifies, nothing is selected
                // until the user picks one.
                SelectedDevice = Devices[0];
            }

            var bridge = AppContext.DataModel.LocalBridge();
            if (bridge == null)
            {
                ShowEmptyState = true;
            }
            else
            {
                bool supportsProtocol = bridge.IsProtocolSupported(state.ProtocolId);
                // The empty state shows when there are no home devices and discovery cannot add
                // any, because the bridge lacks the protocol or discovery was not requested. A
                // missing bridge object always shows it.
                if (Devices.Count == 0 && (!supportsProtocol || !state.IncludeDiscovered))
                {
                    ShowEmptyState = true;
                }
            }
            return Task.FromResult(true);
        }

        protected override async Task<bool> StartObservingInternalAsync(CancellationToken ctoken)
        {
            // Without discovery, observing succeeds at once. The callback detaches the handler
            // before attaching it, so repeated calls leave exactly one subscription.
            return !state.IncludeDiscovered || await StartDiscoveryAsync(bridgeName, state.ProtocolId, null, null, false, null, delegate
            {
                AllDiscoveredDevices.CollectionChanged -= OnDiscoveredDeviceCollectionChanged;
                AllDiscoveredDevices.CollectionChanged += OnDiscoveredDeviceCollectionChanged;
            }, ctoken);
        }

        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            if (state.IncludeDiscovered)
            {
                // Detaching before stopping keeps late discovery events from changing Devices.
                AllDiscoveredDevices.CollectionChanged -= OnDiscoveredDeviceCollectionChanged;
                return await StopDiscoveryAsync(delegate { }, ctoken);
            }
            return true;
        }

        /// <summary>
        /// Mirrors discovery collection changes into Devices. Only the first item of NewItems or
        /// OldItems is read, so each event is handled as a single-item change. Move events are
        /// ignored, because position in Devices comes from names, not from discovery order.
        /// </summary>
        private void OnDiscoveredDeviceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var addedDevice = (DdiDevice)e.NewItems[0];
                    // Devices owned by another user are never added.
                    if (ShouldInclude(addedDevice))
                    {
                        Insert(addedDevice);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    var removedDevice = (DdiDevice)e.OldItems[0];
                    Remove(removedDevice);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    var replaceWith = (DdiDevice)e.NewItems[0];
                    var replaceWhat = (DdiDevice)e.OldItems[0];
                    Replace(replaceWhat, replaceWith);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // Reset drops only discovered entries and keeps home entries. The loop runs
                    // backwards so that RemoveAt does not shift entries not yet visited.
                    for (int i = Devices.Count - 1; i >= 0; i--)
                    {
                        if (Devices[i].IsFromDiscovered)
                        {
                            Devices.RemoveAt(i);
                        }
                    }
                    break;
            }
        }

        private bool ShouldInclude(DdiDevice device)
        {
            return !device.OwnedByOther;
        }

        /// <summary>
        /// Matches on DiscoveryId, not on the object reference, so a new object for the same device
        /// is still found. Returns -1 when the device is absent.
        /// </summary>
        private int FindDevice(DdiDevice device)
        {
            var index = -1;
            for (int i = 0; i < Devices.Count; i++)
            {
                var sdeDevice = Devices[i];
                if (sdeDevice.IsFromDiscovered && sdeDevice.DiscoveredDevice.DiscoveryId == device.DiscoveryId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        private void Remove(DdiDevice device)
        {
            var index = FindDevice(device);
            if (index != -1)
            {
                Devices.RemoveAt(index);
            }
        }

        /// <summary>
        /// Replace is a remove followed by a sorted insert, so the entry moves if the name changed.
        /// If the new device is owned by someone else, the old entry is removed and nothing is
        /// added.
        /// </summary>
        private void Replace(DdiDevice oldDevice, DdiDevice newDevice)
        {
            var index = FindDevice(oldDevice);
            if (index != -1)
            {
                Devices.RemoveAt(index);
            }

            if (ShouldInclude(newDevice))
            {
                Insert(newDevice);
            }
        }

        private void Insert(DdiDevice device)
        {
            var sdeDevice = new SdeCreationDeviceVM(device);
            // A negative result is treated as the bitwise complement of the insertion point. For
            // example, inserting "Fan" into [Blind, Lamp] gives -2, and ~(-2) is 1. On an equal
            // name the entry goes in at the found index.
            var index = Devices.BinarySearch(sdeDevice, nameComparer);
            if (index < 0)
            {
                Devices.Insert(~index, sdeDevice);
            }
            else
            {
                Devices.Insert(index, sdeDevice);
            }
        }

        /// <summary>
        /// Success(true) means the selection already maps to a soft device the user can continue
        /// with, and the selection is recorded in the state. Success(false) means creation should
        /// go on. Fail means the cloud match request failed. Home devices are judged by the IsSame
        /// match. For discovered devices, developer or multi-soft-device devices give false;
        /// otherwise the first soft device's private version decides.
        /// </summary>
        public async Task<AsyncResult<bool>> TryFromStudioAsync(CancellationToken ctoken)
        {
            if (SelectedDevice.IsFromHome)
            {
                var homeDevice = SelectedDevice.HomeDevice;
                var matchResult = await DataBroker.GetMatchingSoftDeviceAsync(homeDevice.Name, DefaultErrorHandler, ctoken, false);
                if (matchResult.Succeeded)
                {
                    if (matchResult.Data.IsSame)
                    {
                        state.SelectFromHome(homeDevice);
                    }
                    return AsyncResult<bool>.FromSuccess(matchResult.Data.IsSame);
                }
                return AsyncResult<bool>.FromFail("");
            }
            else
            {
                var device = SelectedDevice.DiscoveredDevice;
                if (device.IsDeveloper)  // Make mode support
                {
                    return AsyncResult<bool>.FromSuccess(false);
                }
                if (device.HasMultipleSoftDevices)   // Z-Wave
                {
                    return AsyncResult<bool>.FromSuccess(false);
                }

                // Only the first soft device is checked, so SoftDevices must hold at least one
                // entry here.
                var hasPrivateVersion = device.SoftDevices[0].HasPrivateVersion;
                if (hasPrivateVersion)
                {
                    state.SelectFromDiscovered(device);
                }
                return AsyncResult<bool>.FromSuccess(hasPrivateVersion);
            }
        }

        public void SetViaNotOnTheList()
        {
            state.SetViaNotOnTheList();
        }

        /// <summary>
        /// Decides in this order. For a discovered device, a Z-Wave note, multiple soft devices, or
        /// a protocol that lets the user pick (non-developer only) each return right after the
        /// state is filled. Next, an existing match gives AlreadyExists. Otherwise the state is
        /// filled and the result is ShouldCreate. Any failed fill or failed match gives Error.
        /// </summary>
        public async Task<ApplyResult> ApplySelectionAsync(CancellationToken ctoken)
        {
            if (SelectedDevice.IsFromDiscovered)
            {
                var discoveredDevice = SelectedDevice.DiscoveredDevice;
                if (discoveredDevice.ShowZWaveNote)
                {
                    return await PopulateFromSelectionAsync(ctoken) ?
                        ApplyResult.ShowZWaveNote :
                        ApplyResult.Error;
                }

                if (discoveredDevice.HasMultipleSoftDevices)
                {
                    return await PopulateFromSelectionAsync(ctoken) ?
                        ApplyResult.SelectSoftDevice :
                        ApplyResult.Error;
                }

                if (!discoveredDevice.IsDeveloper &&
                    ProtocolConfig.For(discoveredDevice.ProtocolId).AllowUserSelectSoftDevice)
                {
                    return await PopulateFromSelectionAsync(ctoken) ?
                        ApplyResult.SelectSoftDevice :
                        ApplyResult.Error;
                }
            }

            var result = await TryFromStudioAsync(ctoken);
            if (!result.Success)
            {
                return ApplyResult.Error;
            }

            if (result.Data)
            {
                return ApplyResult.AlreadyExists;
            }

            return await PopulateFromSelectionAsync(ctoken) ?
                ApplyResult.ShouldCreate :
                ApplyResult.Error;
        }

        /// <summary>
        /// Copies manufacturer, model and model number into the state and records the selection. A
        /// discovered device supplies them directly with no network call. A home device in
        /// development reads them from the studio detail's PublicInfo; other home devices read the
        /// curated detail for their release status. If the fetch fails, the state is left as it was
        /// and false is returned.
        /// </summary>
        private async Task<bool> PopulateFromSelectionAsync(CancellationToken ctoken)
        {
            if (SelectedDevice.IsFromDiscovered)
            {
                var device = SelectedDevice.DiscoveredDevice;
                state.Manufacturer = device.Manufacturer;
                state.Model = device.Model;
                state.ModelNumber = device.ModelNumber;
                state.SelectFromDiscovered(device);
                return true;
            }
            else
            {
                var homeDevice = SelectedDevice.HomeDevice;
                if (homeDevice.ReleaseStatus == "development")
                {
                    var softDeviceDetail = await DataBroker.GetStudioSoftDeviceDetailAsync(homeDevice.SoftDeviceName,
                        DefaultErrorHandler, ctoken, false);
                    if (softDeviceDetail.Succeeded)
                    {
                        var publicInfo = softDeviceDetail.Data.PublicInfo;
                        state.Manufacturer = publicInfo.Manufacturer;
                        state.Model = publicInfo.Model;
                        state.ModelNumber = publicInfo.ModelNumber;
                        state.SelectFromHome(homeDevice);
                    }
                    return softDeviceDetail.Succeeded;
                }
                else
                {
                    var softDeviceDetail = await DataBroker.GetDeviceDetailAsync(
                        DefaultErrorHandler,
                        homeDevice.SoftDeviceName,
                        0,
                        homeDevice.ReleaseStatus,
                        null,
                        ctoken, false);
                    if (softDeviceDetail.Succeeded)
                    {
                        var curated = softDeviceDetail.Data;
                        state.Manufacturer = curated.Manufacturer;
                        state.Model = curated.Model;
                        state.ModelNumber = curated.ModelNumber;
                        state.SelectFromHome(homeDevice);
                    }
                    return softDeviceDetail.Succeeded;
                }
            }
        }

        /// <summary>
        /// Tells the caller which wizard step comes next, or that an error occurred.
        /// </summary>
        public enum ApplyResult
        {
            Error,
            AlreadyExists,
            ShouldCreate,
            SelectSoftDevice,
            ShowZWaveNote
        }
    }
}
