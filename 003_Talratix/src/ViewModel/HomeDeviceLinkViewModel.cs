/*
 * Builds and maintains the list of devices that a home device link can be bound to, with one
 * HomeDeviceLinkItemViewModel per row wrapping an optional HomeDevice. HomeDeviceLinkViewModel
 * fills Devices from CloudCache in PopulateBindingList and keeps only devices whose soft device
 * name matches the link. It keys rows by identifying name plus owner, so updates replace rows in
 * place. Once observing starts it registers itself with CloudCache and reacts to item added,
 * removed, replaced and set events. A single selected row has its IsSelected flag kept in step,
 * and the Selection* properties mirror it, with defaults when nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
    /// <summary>
    /// One row in the device list; every device-derived property falls back to a neutral default
    /// (false, 0 or UNKNOWN) when no HomeDevice is attached, as for access-removed rows and a
    /// non-owner's link row.
    /// </summary>
    class HomeDeviceLinkItemViewModel : BaseViewModel
    {
        public string Name { get; private set; }
        public string IconUrl { get; private set; }
        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string IdentifyingName { get; private set; }
        public string OwnerName { get; private set; }

        /// <summary>
        /// Nullable; rows built from the link itself or relabelled as access removed carry null
        /// here.
        /// </summary>
        HomeDevice HomeDevice;

        public bool InHomeMap { get { return this.HomeDevice != null && this.HomeDevice.VisibleToUser; } }
        public DeviceHealth Health { get
            {
                if (this.HomeDevice == null)
                {
                    return DeviceHealth.UNKNOWN;
                }
                return this.HomeDevice.Health;
            }
        }
        public long AvailableStartTime { get
            {
                if (this.HomeDevice == null)
                {
                    return 0;
                }
                return this.HomeDevice.HealthCountdownStart;
            }
        }
        public long AvailableEndTime { get
            {
                if (this.HomeDevice == null)
                {
                    return 0;
                }
                return this.HomeDevice.HealthCountdownEnd;
            }
        }
        public bool IsShared { get
            {
                if (HomeDevice == null)
                {
                    return false;
                }
                return HomeDevice.IsShared;
            }
        }

        /// <summary>
        /// True only when NumInUse is above 1, so a count of exactly 1 gives false.
        /// </summary>
        public bool InUseByMany { get
            {
                if (HomeDevice == null)
                {
                    return false;
                }
                return HomeDevice.NumInUse > 1;
            }
        }

        public HomeDeviceLinkItemViewModel(string name, string idName, string ownerName, string iconUrl, HomeDevice homeDevice)
        {
            Update(name, idName, ownerName, iconUrl, homeDevice);
        }

        /// <summary>
        /// Replaces every field, including setting HomeDevice to null when null is passed, and
        /// raises change notifications for all properties so bound views refresh the whole row.
        /// </summary>
        public void Update(string name, string idName, string ownerName, string iconUrl, HomeDevice homeDevice)
        {
            this.Name = name;
            this.IdentifyingName = idName;
            this.OwnerName = ownerName;
            this.IconUrl = iconUrl;
            this.HomeDevice = homeDevice;

            this.OnAllPropertiesChanged();
        }

        /// <summary>
        /// Check whether this device is VisibileToUserApp
        /// uses logic in corresponding HomeDevice object
        /// </summary>
        public bool VisibleToUserApp(bool appOwnedByUser)
        {
            if (HomeDevice == null)
            {
                return false;
            }
            return HomeDevice.VisibleToUserApp(appOwnedByUser);
        }


        /// <summary>
        /// Two rows are equal when both are exactly this type, have equal Name, and either both
        /// have a null IdentifyingName or equal ones; OwnerName, IconUrl and HomeDevice are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(HomeDeviceLinkItemViewModel))
            {
                return false;
            }
            var other = (HomeDeviceLinkItemViewModel)obj;
            return other.Name.Equals(this.Name) && ((other.IdentifyingName == null && this.IdentifyingName == null) || (other.IdentifyingName != null && other.IdentifyingName.Equals(this.IdentifyingName)));
        }

        /// <summary>
        /// Mixes Name, IdentifyingName and IconUrl, with a null IdentifyingName or IconUrl
        /// contributing 0.
        /// </summary>
        public override int GetHashCode()
        {
            return 1 + 37 * Name.GetHashCode() + 37 * (IdentifyingName?.GetHashCode() ?? 0) + 37 * (IconUrl?.GetHashCode() ?? 0);
        }
    }


    /// <summary>
    /// Parent view model for one HomeDeviceLink; it receives CloudCache home device list events
    /// through the handler interface between StartObservingInternalAsync and
    /// StopObservingInternalAsync.
    /// </summary>
    class HomeDeviceLinkViewModel : ConnectedViewModel,
        DataModel.IDataCollectionChangedHandler<HomeDevice>
    {
        /// <summary>
        /// Handler that should be called by owner of HomeDeviceLinkViewModel, after the user saves the bindings
        /// </summary>
        /// <param name="HandleCannotChangeLinkError">Should HomeDeviceLinkPageViewModel deal with the specific, device binding disallowed exception</param>
        public delegate Task<AsyncResult> BindingsSavedHandler(Action HandleCannotChangeLinkError, CancellationToken ctoken);

        /// <summary>
        /// Represents directly if this studio panel has what we need
        /// can make request to cloud if this is false
        /// </summary>
        public bool SoftDeviceAccessible { get; private set; }


        public string InstanceName { get { return Link.LinkName; } }

        public string DeviceDefIconUrl { get { return Link.Icon; } }

        public string Name { get { return Link.LinkName; } }
        public string DefName
        {
            get
            {
                if (!String.IsNullOrEmpty(Link.SoftDeviceName))
                {
                    return Link.SoftDeviceName;
                }
                // Shown when the link carries no soft device name.
                return I18N.String(I18N.AdpDeviceDefUnkown);
            }
        }
        public string DefReleaseStatus { get { return Link.ReleaseStatus; } }
        public string Desc { get { return Link.Description; } }

        /// <summary>
        /// Release status is matched as exact lowercase strings; any other value, including null,
        /// makes both IsEarlyAccess and IsProduction false.
        /// </summary>
        public bool IsEarlyAccess
        {
            get { return DefReleaseStatus == "experimental"; }
        }

        public bool IsProduction
        {
            get { return DefReleaseStatus == "production"; }
        }

        private HomeDeviceLinkItemViewModel selectedDeviceBindingItem;

        /// <summary>
        /// Rows enter only through AddOrReplaceDevice, so each has the link's soft device name and
        /// at most one row exists per IdentifyingName and OwnerName pair.
        /// </summary>
        public ObservableCollection<HomeDeviceLinkItemViewModel> Devices { get; } = new ObservableCollection<HomeDeviceLinkItemViewModel>();

        /// <summary>
        /// Chosen in order: the selected row's name; for non-owners a fixed no-linked-devices text;
        /// otherwise a text by row count, e.g. 3 rows gives the many-devices format filled with 3.
        /// </summary>
        public string SelectionTitle {
            get {
                if (SelectedDevice != null)
                {
                    return SelectedDevice.Name;
                }
                if (!IsOwner)
                {
                    return I18N.String(I18N.AdpNoLinkedDevices);
                }
                switch (Devices.Count) {
                    case 0:
                        return I18N.String(I18N.AdpNoCompatDevices);
                    case 1:
                        return I18N.String(I18N.AdpOneCompatDevice);
                    default:
                        return I18N.Format(I18N.AdpManyCompatDevices, Devices.Count);
                }
            }
        }

        /// <summary>
        /// The Selection* properties forward to the selected row and return false, 0 or UNKNOWN
        /// when nothing is selected; the SelectedDevice setter refreshes them all through
        /// OnAllPropertiesChanged.
        /// </summary>
        public bool SelectionAccessible { get {
                if (SelectedDevice == null)
                {
                    return false;
                }
                return SelectedDevice.InHomeMap;
            } }
        public DeviceHealth SelectionHealth { get {
                if (SelectedDevice == null)
                {
                    return DeviceHealth.UNKNOWN;
                }
                return SelectedDevice.Health;
            } }
        public bool SelectionInUseByMany
        {
            get
            {
                if (SelectedDevice == null)
                {
                    return false;
                }
                return SelectedDevice.InUseByMany;
            }
        }
        public long SelectionAvailableStartTime
        {
            get
            {
                if (SelectedDevice == null)
                {
                    return 0;
                }
                return SelectedDevice.AvailableStartTime;
            }
        }
        public long SelectionAvailableEndTime
        {
            get
            {
                if (SelectedDevice == null)
                {
                    return 0;
                }
                return SelectedDevice.AvailableEndTime;
            }
        }

        public BindingsSavedHandler HandleBindingsSaved { get; }

        /// <summary>
        /// Are we the owner of this HomeDeviceLink?
        /// </summary>
        public bool IsOwner { get; }

        /// <summary>
        /// Is this HomeDeviceLink shared from a studio panel we don't own?
        /// </summary>
        public bool IsShared { get; private set; }


        /// <summary>
        /// The setter clears IsSelected on the previous row, then accepts the new value only if it
        /// has a non-null IdentifyingName; anything else, such as the extra entry from
        /// GetLinkItemList, leaves no selection. It then notifies every property because the
        /// Selection* values and SelectionTitle all depend on it.
        /// </summary>
        public HomeDeviceLinkItemViewModel SelectedDevice {
            get {
                return selectedDeviceBindingItem;
            }
            set
            {
                if (selectedDeviceBindingItem != null)
                {
                    selectedDeviceBindingItem.IsSelected = false;
                }
                if (value != null && value.IdentifyingName != null)
                {
                    selectedDeviceBindingItem = value;
                }
                else
                {
                    selectedDeviceBindingItem = null;
                }
                if (selectedDeviceBindingItem != null)
                {
                    selectedDeviceBindingItem.IsSelected = true;
                }

                OnAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Replaced by Update; most display properties read through it on every get.
        /// </summary>
        public HomeDeviceLink Link { get; private set; }
        /// <summary>
        /// Development-status links allow linking only when CloudCache returns a studio soft device
        /// of the same name; every other status allows it.
        /// </summary>
        public bool AllowLinking { get; private set; }

        AsyncLock populateLock = new AsyncLock();

        /// <summary>
        /// A null link is rejected here because nearly every property dereferences Link.
        /// </summary>
        public HomeDeviceLinkViewModel(HomeDeviceLink deviceLink, BindingsSavedHandler handler, bool isOwner, bool isShared)
        {
            if (deviceLink == null)
            {
                throw new ArgumentNullException(nameof(deviceLink));
            }
            this.Link = deviceLink;
            if (Link.ReleaseStatus == "development")
            {
                var softDev = CloudCache.GetStudioSoftDevice(Link.SoftDeviceName);
                AllowLinking = softDev != null;
            }
            else
            {
                AllowLinking = true;
            }
            this.HandleBindingsSaved = handler;
            this.IsOwner = isOwner;
            this.IsShared = isShared;

            // Computed once from the initial link: true only for production or experimental
            // status.
            this.SoftDeviceAccessible = this.DefReleaseStatus == "production" || this.DefReleaseStatus == "experimental";
        }

        /// <summary>
        /// Swaps in a new link, recomputes AllowLinking and IsShared, then rebuilds the row list;
        /// IsOwner, the handler and SoftDeviceAccessible stay as the constructor set them.
        /// </summary>
        public void Update(HomeDeviceLink deviceLink, bool isShared)
        {
            this.Link = deviceLink;
            if (Link.ReleaseStatus == "development")
            {
                var softDev = CloudCache.GetStudioSoftDevice(Link.SoftDeviceName);
                AllowLinking = softDev != null;
            }
            else
            {
                AllowLinking = true;
            }
            this.IsShared = isShared;
            PopulateBindingList();
        }

        /// <summary>
        /// Fills the list from the current cache before base initialization runs.
        /// </summary>
        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            this.PopulateBindingList();
            return base.InitInternalAsync(cancellationToken);
        }

        /// <summary>
        /// Registers for list events first and then rebuilds, so the list matches the cache as of
        /// registration and later changes arrive as events.
        /// </summary>
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeDeviceList(this);
            this.PopulateBindingList();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Unregisters only; the existing rows are left as they are.
        /// </summary>
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeDeviceList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Ignores devices for a different soft device name. Otherwise it looks for the row with
        /// the same IdentifyingName and OwnerName; SingleOrDefault would throw if two matched,
        /// which this method prevents by never adding a second. A match is updated in place so the
        /// row object, and any selection pointing to it, survives; no match appends a new row.
        /// </summary>
        void AddOrReplaceDevice(string displayName, string idName, string ownerName, string softDeviceName, string icon, HomeDevice homeDevice)
        {
            if (softDeviceName != Link.SoftDeviceName)
            {
                return;
            }
            var idx = -1;
            var foundItem = this.Devices.SingleOrDefault(d => d.IdentifyingName == idName && d.OwnerName == ownerName);
            if (foundItem != null)
            {
                idx = this.Devices.IndexOf(foundItem);
            }
            if (idx >= 0)
            {
                this.Devices[idx].Update(displayName, idName, ownerName, icon, homeDevice);
                // If the item we're referring to has been replaced, we need to recurse through to the selectiontitle
                OnPropertyChanged(nameof(SelectedDevice));
            }
            else
            {
                var item = new HomeDeviceLinkItemViewModel(displayName, idName, ownerName, icon, homeDevice);
                this.Devices.Add(item);
            }
            // Always raised because an append can change the count-based title.
            OnPropertyChanged(nameof(SelectionTitle));

        }

        /// <summary>
        /// Rows from a HomeDevice use the device's Name as IdentifyingName and its owner's username
        /// as OwnerName.
        /// </summary>
        void AddOrReplaceDevice(HomeDevice device)
        {
            AddOrReplaceDevice(device.DisplayName, device.Name, device.Owner.Username, device.SoftDeviceName, device.IconUri, device);
        }

        /// <summary>
        /// Clears and rebuilds Devices. Because cached devices are added after the non-owner's link
        /// row, a cached device with the same name and owner replaces that row in place rather than
        /// duplicating it.
        /// </summary>
        void PopulateBindingList()
        {
            var displayNameToSet = Link.LinkedDeviceName;
            this.Devices.Clear();
            if (!IsOwner)
            {
                // Non-owners see the linked device from the link itself.
                AddOrReplaceDevice(displayNameToSet, displayNameToSet, Link.LinkedDeviceOwnerName, Link.SoftDeviceName, Link.Icon, null);
            }
            // VisibleToUserApp is asked with IsOwner, so owners and non-owners can see different
            // subsets of the cache.
            var devices = CloudCache.GetHomeDeviceList().Where(d => d.VisibleToUserApp(IsOwner));
            foreach (HomeDevice d in devices)
            {
                this.AddOrReplaceDevice(d);
            }
            var cachedList = CloudCache.GetHomeDeviceList();
            // If the owner's linked device is no longer visible in the cache, an "access removed" entry
            // keeps it in the list so the current link can still be shown.
            if (IsOwner && !string.IsNullOrEmpty(displayNameToSet) && cachedList.Where(d => d.CompareForLink(Link) && d.SoftDeviceName == Link.SoftDeviceName && d.VisibleToUserApp(IsOwner)).Count() == 0)
            {
                // No HomeDevice is attached, so this row reports not in the home map and UNKNOWN
                // health.
                this.AddOrReplaceDevice(I18N.String(I18N.AdpDeviceAccessRemoved), displayNameToSet, Link.LinkedDeviceOwnerName, Link.SoftDeviceName, Link.Icon, null);
            }
        }

        /// <summary>
        /// Name waiting to be selected once a row with that IdentifyingName appears; null when
        /// nothing is pending.
        /// </summary>
        string targetSelectedId;

        /// <summary>
        /// Selects the first row whose IdentifyingName equals name, regardless of owner, and clears
        /// the pending target; with no match the name is stored so ItemAdded can retry after each
        /// new device.
        /// </summary>
        public void SetTargetDevice(string name)
        {
            var itemsWithName = this.Devices.Where(d => d.IdentifyingName == name).Select(d => d);
            if (itemsWithName.Any())
            {
                this.SelectedDevice = itemsWithName.First();
                this.targetSelectedId = null;
            }
            else
            {
                this.targetSelectedId = name;
            }
        }

        public List<HomeDeviceLinkItemViewModel> GetLinkItemList()
        {
            var list = this.Devices.ToList();
            // Appends an extra entry with a null IdentifyingName, titled no-link when nothing is
            // linked and unlink otherwise; because its id is null, picking it makes the
            // SelectedDevice setter clear the selection. Devices itself is not changed.
            list.Add(new HomeDeviceLinkItemViewModel(String.IsNullOrEmpty(Link.LinkedDeviceName) ? I18N.String(I18N.DlcNoLinkItemTitle) : I18N.String(I18N.DlcUnlinkItemTitle), null, null, null, null));
            return list;
        }

        /// <summary>
        /// Adds or updates the row, then retries any pending target; when none is pending the call
        /// searches for a row whose IdentifyingName is null.
        /// </summary>
        public void ItemAdded(HomeDevice item, int index)
        {
            AddOrReplaceDevice(item);
            SetTargetDevice(this.targetSelectedId);
        }

        /// <summary>
        /// Only the first matching row is relabelled; passing the link's soft device name lets it
        /// through the name filter in AddOrReplaceDevice. Nothing happens if no row matches.
        /// </summary>
        public void ItemRemoved(HomeDevice item, int index)
        {
            var foundItems = this.Devices.Where(d => item.CompareForLink(d.IdentifyingName, d.OwnerName)).Select(d => d);
            if (foundItems.Any())
            {
                // The row stays but is relabelled as access removed, keyed by its IdentifyingName.
                AddOrReplaceDevice(I18N.String(I18N.AdpDeviceAccessRemoved), foundItems.First().IdentifyingName, foundItems.First().OwnerName, Link.SoftDeviceName, Link.Icon, null);
            }
        }

        /// <summary>
        /// Keyed by the new item's name and owner; oldItem and index are not used, so a changed
        /// name or owner appends a row instead of replacing the old one.
        /// </summary>
        public void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            AddOrReplaceDevice(newItem);
        }

        /// <summary>
        /// A whole new list triggers a full rebuild from CloudCache, not from items.
        /// </summary>
        public void CollectionSet(List<HomeDevice> items)
        {
            this.PopulateBindingList();
        }
    }
}
