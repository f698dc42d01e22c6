/*
 * Lets the user pick their own devices and apps to share with a person. The constructors record
 * which names start selected, init builds selectable lists from the cached devices and apps, and
 * SendSharesAsync sends the chosen names in one share call. Only items owned by the current user
 * and not shared with them are listed. Selection lives in each item's IsSelected, which
 * ToggleSelectedGroupItem flips.
 */
using Talratix.Cloud;
using Talratix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class AppDeviceSelectorViewModel : ConnectedViewModel
    {

        public ObservableCollection<SelectDeviceViewModel> DevicesList { get { return deviceList; } }
        public ObservableCollection<SelectAppViewModel> AppsList { get { return appList; } }

        private ObservableCollection<SelectDeviceViewModel> deviceList = new ObservableCollection<SelectDeviceViewModel>();
        private ObservableCollection<SelectAppViewModel> appList = new ObservableCollection<SelectAppViewModel>();
        /// <summary>
        /// Names preselected by a constructor. Init matches cached items against them by name only.
        /// </summary>
        private List<string> selectedDeviceNames = new List<string>();
        private List<string> selectedAppNames = new List<string>();
        /// <summary>
        /// A separate broker instance, used here only for the share call.
        /// </summary>
        private DataBroker dataBroker = new DataBroker();
        
        public AppDeviceSelectorViewModel()
        {

        }

        /// <summary>
        /// Preselects the circle's devices and apps that the current user shared. A null view model
        /// or null item lists leave nothing selected.
        /// </summary>
        public AppDeviceSelectorViewModel(MyCircleListItemViewModel vm)
        {
            if(vm?.Circle.Devices != null)
            {
                foreach(SharedCircleItem dev in vm.Circle.Devices)
                {
                    if (dev.SharedByMe)
                    {
                        selectedDeviceNames.Add(dev.Name);
                    }
                }
            }
            if (vm?.Circle.Apps != null)
            {
                foreach (SharedCircleItem app in vm.Circle.Apps)
                {
                    if (app.SharedByMe)
                    {
                        selectedAppNames.Add(app.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Preselects the given names as they are, and skips null arrays.
        /// </summary>
        public AppDeviceSelectorViewModel(string[] deviceNameList, string[] appNameList, Boolean forSharing= true)
        {
            if (deviceNameList != null)
            {
                foreach (string deviceName in deviceNameList)
                {
                    selectedDeviceNames.Add(deviceName);
                }
            }
            if (appNameList != null)
            {
                foreach (string appName in appNameList)
                {
                    selectedAppNames.Add(appName);
                }
            }
        }

        /// <summary>
        /// Builds both lists synchronously from the cache and completes at once. Running it again
        /// clears and rebuilds them, so selections made since are replaced by the preselected
        /// names.
        /// </summary>
        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            List<HomeDevice> devs = CloudCache.GetHomeDeviceList();
            // Items shared with this user are filtered out here; preselected names stay in the
            // list and get IsSelected set below.
            devs = filterDevicesForSharing(devs);
            DevicesList.Clear();
            foreach (HomeDevice dev in devs)
            {
                // Only the current user's own devices are offered.
                if (dev.Owner.Username == AppContext.CurrentUserUsername)
                {
                    SelectDeviceViewModel deviceVM = new SelectDeviceViewModel(dev);
                    deviceVM.IsSelected = selectedDeviceNames.Contains(dev.Name) ? true : false ;
                    DevicesList.Add(deviceVM);
                }
            }

            List<HomeApp> dApps = CloudCache.GetHomeAppList();
            dApps = filterAppsForSharing(dApps);
            AppsList.Clear();
            foreach (HomeApp dApp in dApps)
            {
                if (dApp.Owner.Username == AppContext.CurrentUserUsername)
                {
                    SelectAppViewModel appVM = new SelectAppViewModel(dApp);
                    appVM.IsSelected = selectedAppNames.Contains(dApp.Name) ? true : false ;
                    AppsList.Add(appVM);
                }
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Keeps devices whose dashboard view model reports them as not shared with this user. A
        /// view model is created for each device just to read that flag.
        /// </summary>
        private List<HomeDevice> filterDevicesForSharing(List<HomeDevice> devs)
        {
            var unsharedDevs = from device in devs
                               select new { device = device, ddVM = new DashboardDeviceViewModel(device, DefaultErrorHandler) } into a
                               where !a.ddVM.SharedWithMe
                               select a.device;
            return unsharedDevs.ToList();
        }

        /// <summary>
        /// Applies the same shared-with-me filter to apps.
        /// </summary>
        private List<HomeApp> filterAppsForSharing(List<HomeApp> dApps)
        {
            var unsharedApps = from dApp in dApps
                               select new { dApp = dApp, dappVM = new DashboardAppViewModel(dApp, DefaultErrorHandler) } into a
                               where !a.dappVM.SharedWithMe
                               select a.dApp;

            return unsharedApps.ToList();
        }

        /// <summary>
        /// Collects the selected device names, then the selected app names, and shares them all in
        /// one call to the given email and username.
        /// </summary>
        internal async Task<AsyncResult> SendSharesAsync(string email, string username, CancellationToken ctoken)
        {
            string Error = "";
            List<string> sendList = new List<string>();
            foreach (SelectDeviceViewModel device in DevicesList)
            {
                if (device.IsSelected)
                {
                    sendList.Add(device.Name);
                }
            }

            foreach (SelectAppViewModel app in AppsList)
            {
                if (app.IsSelected)
                {
                    // An app with a shared linked device or missing required devices is left out
                    // and sets the cannot-share message, but the remaining items are still sent.
                    if (app.HasSharedLinkedDevice || app.MissingRequiredDevices)
                    {
                        Error = I18N.String(I18N.DshCantShareAppsError);
                        
                    }
                    else
                    {
                        sendList.Add(app.Name);
                    }
                }
            }

            // A broker error replaces Error with the extracted summary, and the callback returns
            // true.
            var task = await dataBroker.ShareToCircleAsync(sendList, email, username, (error) =>
            {
                Tuple<string, string, string> extractedErr = Util.ExtractError(error.Ex, DefaultErrorSummary);
                Error = extractedErr.Item1;
                return true;
            }, ctoken);
            // Even on success, Error can hold the cannot-share text, so the caller may get it
            // together with a successful result.
            if (!task.Succeeded)
            {
                return new AsyncResult(false, Error);
            }

            return new AsyncResult(true, Error);
        }

        public void ToggleSelectedGroupItem(BaseSelectViewModel clickedItem)
        {
            clickedItem.IsSelected = !clickedItem.IsSelected;
        }

    }
}
