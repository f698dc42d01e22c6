using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Talratix.Model;
using Talratix.Message;
using Serilog;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Carries the app status that was observed once a start transition completes.
    /// </summary>
    internal class AppStartingTransitionEventArgs
    {
        public AppStatus Status;
    }

    /// <summary>
    /// Tracks one app while it starts up and raises OnAppStartingTransition when the cached status
    /// leaves Starting after having been Starting.
    /// </summary>
    class ConnectingDevicesViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>
    {
        public delegate void AppStartingTransitionEventHandler(object sender, AppStartingTransitionEventArgs args);
        public event AppStartingTransitionEventHandler OnAppStartingTransition;

        IRunApp AppVm;
        private bool receivedStarting;

        public ConnectingDevicesViewModel(IRunApp appVm)
        {
            AppVm = appVm;
        }

        public async Task<bool> StartAppAsync(
            Action<DevicesLockedViewModel> HandleDeviceLockedError,
            bool forceStart,
            CancellationToken ctoken)
        {
            // Observing starts before the start request is sent, so no status change is missed.
            // The flag is cleared so that only a Starting status seen after this point arms the
            // transition.
            await StartObservingAsync(ctoken);
            receivedStarting = false;
            return await AppVm.StartAppAsync(HandleDeviceLockedError, forceStart, ctoken);
        }

        public async Task<AsyncResult> StopAppAsync(CancellationToken ctoken)
        {
            await StopObservingAsync(ctoken);
            return await AppVm.StopAppAsync(ctoken);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeAppList(this);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// The first update that shows Starting arms the flag. A later update with any other
        /// status then fires the event once and stops observing.
        /// </summary>
        private void UpdateStatus()
        {
            var app = CloudCache.GetHomeApp(AppVm.AppName, AppVm.OwnerUsername);
            if (app.Status == AppStatus.Starting)
            {
                receivedStarting = true;
            }
            if (receivedStarting && app.Status != AppStatus.Starting)
            {
                OnAppStartingTransition?.Invoke(this, new AppStartingTransitionEventArgs { Status = app.Status });
                Extensions.FireAndForget(StopObservingAsync(AppContext.LogoutToken));
            }
        }

        public void CollectionSet(List<HomeApp> items)
        {
        }

        public void ItemAdded(HomeApp item, int index)
        {
        }

        public void ItemRemoved(HomeApp item, int index)
        {
        }

        public void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            // The app name is taken from the new item and the owner from the old item.
            if (newItem.Name == AppVm.AppName && oldItem.Owner.Username == AppVm.OwnerUsername)
            {
                UpdateStatus();
            }
        }
    }
}
