/*
 * Builds per-link view models for an app's device bindings. Each link is matched against the home
 * devices by device definition name, and the matches fill its Devices collection.
 * GetBindingInfoListAsync takes one copy of the home device list, shares it across all links, and
 * reports success only if every link initializes.
 */
#nullable enable annotations

namespace Talratix.ViewModel;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using Serilog;

using Talratix.Cloud;
using Talratix.Model;

class ShowroomDeviceLinkItemViewModel
{
    public string? Name { get; }
    public string? IconUrl { get; }

    public ShowroomDeviceLinkItemViewModel(string? name, string? iconUrl)
    {
        Name = name;
        IconUrl = iconUrl;
    }
}

class ShowroomDeviceLinkViewModel : ConnectedViewModel
{
    ShowroomDeviceLink model;
    readonly IList<HomeDevice> dashboardDevices;

    public string? InstanceName => model.LinkName;
    public string? DeviceDefIconUrl => model.SoftDeviceIconURI;
    public string? Name => model.LinkName;
    public string? DefName => model.SoftDeviceName;
    public string? Desc => model.Description;
    /// <summary>
    /// Example: no matches gives an empty title, one match gives the singular string, and three
    /// matches give the plural string formatted with 3.
    /// </summary>
    public string? SelectionTitle => Devices.Count switch
        {
            0 => string.Empty,
            1 => I18N.String(I18N.AdpOneCompatDevice),
            _ => I18N.Format(I18N.AdpManyCompatDevices, Devices.Count),
        };
    public ObservableCollection<ShowroomDeviceLinkItemViewModel> Devices { get; } = new ObservableCollection<ShowroomDeviceLinkItemViewModel>();

    /// <summary>
    /// Serializes CountDevicesAsync, so overlapping calls can't interleave their clear-and-refill
    /// of Devices.
    /// </summary>
    AsyncLock populateLock = new AsyncLock();
    

    public ShowroomDeviceLinkViewModel(ShowroomDeviceLink model, IList<HomeDevice> dashboardDevices)
    {
        this.model = model;
        this.dashboardDevices = dashboardDevices;
    }

    /// <summary>
    /// Initialization reduces to counting matching devices in the list given at construction.
    /// </summary>
    public async Task<bool> InitAsync(DataBroker dataBroker, DataBroker.OnErrorHandler errorHandler, CancellationToken cancellationToken)
    {
        return await CountDevicesAsync(dashboardDevices);
    }
    
    private async Task<bool> CountDevicesAsync(IList<HomeDevice> dashboardDevices)
    {
        using (await populateLock.LockAsync())
        {
            // Cleared under the lock, so a repeat call rebuilds the collection instead of
            // appending to it.
            Devices.Clear();

            foreach (var dashboardDevice in dashboardDevices)
            {
                // A device matches when its definition name equals the link's by ordinal string
                // comparison. Each match adds the device's display name and icon.
                if (dashboardDevice.SoftDeviceName == model.SoftDeviceName)
                    Devices.Add(new ShowroomDeviceLinkItemViewModel(dashboardDevice.DisplayName, dashboardDevice.IconUri));
            }
        }

        return true;
    }

    public static async Task<AsyncResult<List<ShowroomDeviceLinkViewModel>?>> GetBindingInfoListAsync(List<ShowroomDeviceLink>? links, DataBroker dataBroker, DataBroker.OnErrorHandler errorHandler, CancellationToken cancellationToken)
    {
        // A null link list returns a null result object itself, which the caller must check for.
        if (links is not {} linkList)
            return null;

        bool allSucceeded = true;
        var linkViewModels = new List<ShowroomDeviceLinkViewModel>();
        
        // A missing home device list becomes an empty one, so every link then ends up with zero
        // devices.
        var dashboardDevices = Talratix.AppContext.DataModel.GetHomeDeviceList() ?? [];
        // This single copy is shared by every link view model created below.
        var bindingDevices = new List<HomeDevice>(dashboardDevices);

        foreach (var link in linkList)
        {
            var linkViewModel = new ShowroomDeviceLinkViewModel(link, bindingDevices);
            var success = await linkViewModel.InitAsync(dataBroker, errorHandler, cancellationToken);

            if (success)
                linkViewModels.Add(linkViewModel);
            
            allSucceeded &= success;
        }
        
        // Any failed link makes the whole result unsuccessful with null data, discarding the links
        // that did succeed.
        return allSucceeded ? new AsyncResult<List<ShowroomDeviceLinkViewModel>?>(linkViewModels, true, "") : new AsyncResult<List<ShowroomDeviceLinkViewModel>?>(null, false);
    }

}
