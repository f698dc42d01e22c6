/*
 * Owns the top-level state of one device's detail page. It loads the device detail and records
 * whether the device's API version is supported. While observing, it opens (follows) the device
 * and later closes it. Fetching, following and unfollowing share one AsyncLock, and a following
 * flag prevents open and close requests from being sent twice. Loss of access is reported through
 * OnAccessRemoved when any of these happens: the detail fetch fails with a NotFoundError, a
 * DeviceClosedMessage names this device, or the device leaves the home device list outside a
 * deletion. A DeviceLocked error on open becomes a lock view model that is handed to the supplied
 * handler. StartObservingInternalAsync depends on a prior fetch, because following requires
 * IsSupportedApiVersion.
 */
using Talratix.Model;
using Talratix.Cloud;
using Talratix.Message;
using static Talratix.DataModel;
using System;
using System.Threading;
using System.Collections.Generic;

namespace Talratix.ViewModel
{
    internal class DeviceDetailRootViewModel : ConnectedViewModel, IDataCollectionChangedHandler<HomeDevice> 
    {
        /// <summary>
        /// Null until a fetch succeeds; HandleDeviceClosedMessage compares against this fetched
        /// name, while cloud calls use the name field.
        /// </summary>
        public string Name
        {
            get { return Device?.Name; }
        }

        public event AccessRemovedEventHandler OnAccessRemoved;

        // true if the apiVersion of the device is supported
        public bool IsSupportedApiVersion { get; private set; }

        /// <summary>
        /// Key for the fetch and close requests; ItemReplaced overwrites it with the new name
        /// before reloading.
        /// </summary>
        private string name;
        private string ownerName;
        /// <summary>
        /// Set by CloseDevice so that a later ItemRemoved for the same device does not raise the
        /// access-lost event a second time.
        /// </summary>
        private bool closed = false;

        private HomeDeviceDetail Device;
        /// <summary>
        /// True between a successful open and the next close, so repeated starts or stops send no
        /// duplicate requests.
        /// </summary>
        private bool following = false;

        private System.Action<DevicesLockedViewModel> HandleDeviceLockedError;
        private System.Action HandleCloseAction;
        /// <summary>
        /// Token kept from construction for reloads triggered by list events, which receive no
        /// token of their own.
        /// </summary>
        private CancellationToken eventToken;

        private AsyncLock DeviceFetchLock = new AsyncLock();

        public DeviceDetailRootViewModel(string name, string ownerName, System.Action<DevicesLockedViewModel> handleDeviceLockedError,
                                         System.Action handleCloseAction, CancellationToken ctoken)
        {
            this.name = name;
            this.ownerName = ownerName;
            this.HandleDeviceLockedError = handleDeviceLockedError;
            this.HandleCloseAction = handleCloseAction;
            eventToken = ctoken;
        }

        protected override async System.Threading.Tasks.Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {            
            // Initialization is just a non-forced fetch.
            return await RefreshInternalAsync(cancellationToken, false);
        }

        protected override async System.Threading.Tasks.Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchDeviceAsync(cancellationToken, force);
        }

        protected override async System.Threading.Tasks.Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeDeviceList(this);
            DeviceClosedMessage.Subscribe(HandleDeviceClosedMessage);
            // The observing result is the follow result, which is false when the API version is
            // unsupported or the open fails.
            return await FollowDeviceAsync(cancellationToken);
        }

        protected override async System.Threading.Tasks.Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeDeviceList(this);
            DeviceClosedMessage.Unsubscribe(HandleDeviceClosedMessage);
            // On a session proxy disconnection, no close request is sent. Only the cache is closed
            // silently and following is cleared, so a later start opens the device again.
            if (sessionProxyDisconnection)
            {
                CloudCache.ActionSilentCloseDevice(name, ownerName);
                following = false;
                return true;
            }
            else
                return await UnfollowDeviceAsync(ctoken);
        }

        public async System.Threading.Tasks.Task<bool> FetchDeviceAsync(CancellationToken cancellationToken, bool force)
        {
            using (await DeviceFetchLock.LockAsync())
            {
                // The handler returns true to mark an error as handled. A NotFoundError
                // ApiException is turned into an access-lost event and skips DefaultErrorHandler;
                // any other error goes to DefaultErrorHandler.
                var result = await DataBroker.GetHomeDeviceDetailAsync(name, ownerName, error =>
                {
                    if (error.Ex is SwaggerV2.Client.ApiException)
                    {
                        var apiEx = (SwaggerV2.Client.ApiException)error.Ex;
                        if (Util.GetErrorName(apiEx) == "NotFoundError")
                        {
                            // log error since it is one of the client error case that we have not anticipated
                            Util.LogEx(apiEx);
                            OnAccessRemoved?.Invoke(this, new AccessRemovedEventArgs
                            {
                                Title = I18N.String(I18N.DeviceAccessLostTitle),
                                Message = IsOwner ? I18N.String(I18N.DeviceAccessLostOwnerContent) :
                                         I18N.String(I18N.DeviceAccessLostUserContent)
                            });
                            return true;
                        }
                    }

                    return DefaultErrorHandler(error);
                }, cancellationToken, force);

            if (!result.Succeeded)
                    return false;

            Device = result.Data;

            // Must be set before observing starts, since FollowDeviceAsync returns false without
            // opening when this is false.
            IsSupportedApiVersion = ApiVersion.IsSupportedSoftDeviceApiVersion(Device.ApiVersion);

            // An empty property name tells bindings that every property may have changed,
            // including Name and IsSupportedApiVersion.
            OnPropertyChanged(string.Empty);
            return true;
            }
        }

        private void HandleDeviceClosedMessage(DeviceClosedMessage obj)
        {
            if (obj.Name == Name && obj.OwnerName == ownerName)
            {
                CloseDevice();
            }
        }

        void CloseDevice()
        {
            // A null deleting flag counts as false, so the access-lost event fires unless the page
            // state marks a deletion in progress.
            var state = DataModel.GetDevicePageState(Device.Name, ownerName);
            var deleting = Util.BoolOrFalse((bool?)state["deleting"]);
            if (!deleting)
            {
                OnAccessRemoved?.Invoke(this, new AccessRemovedEventArgs
                {
                    Title = I18N.String(I18N.DeviceAccessLostTitle),
                    Message = IsOwner ? I18N.String(I18N.DeviceAccessLostOwnerContent) :
                                I18N.String(I18N.DeviceAccessLostUserContent)
                });
            }
            // The deleting flag is cleared and the state is saved in both cases, so a later close
            // of the same device is again treated as loss of access.
            state.Remove("deleting");
            DataModel.SaveDevicePageState(Device.Name, ownerName, state);
            closed = true;
        }

        bool IsOwner => ownerName == AppContext.CurrentUserUsername;

        // returns false if the device becomes locked, if we succesfully locked the device
        // or no result.
        public static async System.Threading.Tasks.Task<bool> OpenDeviceAsync(string name, string ownerName,
            DataBroker dataBroker, DataBroker.OnErrorHandler errorHandler, string defaultErrorSummary,
            Action<DevicesLockedViewModel> handleDeviceLockedError, 
            Action closeAction,
            CancellationToken cancellationToken)
        {
            // Set inside the error lambda, so the return value can report a handled lock after the
            // open call completes.
            bool DeviceLocked = false;
            var result = await dataBroker.OpenDeviceAsync(name, ownerName, null, error =>
            {
                if (error.Ex is AsyncMessageHandlerErrorException)
                {
                    var asyncEx = (AsyncMessageHandlerErrorException)error.Ex;
                    // Only an AsyncMessageHandlerErrorException named DeviceLocked is intercepted
                    // here; every other error goes to the caller's errorHandler.
                    if (asyncEx.ErrorName == "DeviceLocked")
                    {
                        DeviceLocked = true;
                        // The lock view model gets two retry actions and a close action. The first
                        // action retries the open with forceLock true and the second with
                        // forceLock false. Each retry logs errors, keeps the extracted summary
                        // (falling back to defaultErrorSummary), and returns that summary with the
                        // success flag in an AsyncResult.
                        DeviceLockedViewModel vm = DeviceLockedViewModel.Build(name, asyncEx, async () =>
                        {
                            var summary = "";
                            var unlockResult = await dataBroker.OpenDeviceAsync(name, ownerName, forceLock: true, 
                            onError: args => 
                            {
                                Util.LogEx(args.Ex);
                                var errorInfo = Util.ExtractError(args.Ex, defaultErrorSummary);
                                summary = errorInfo.Item1;
                                return true;
                            }, ctoken: cancellationToken);
                            // We do not wait for the pagelockedev to arrive, so that we reload the inner view
                            (AppContext.LocalDataModel.GetDevicePageState(name, ownerName))["IsLocked"] = false;
                            // Broadcasts the cleared lock flag for this device name, so listeners
                            // refresh without waiting for the server event.
                            DeviceLockChangedMessage.Send(name, false);

                            return new AsyncResult(unlockResult.Succeeded, summary);
                        },
                        async () => 
                        {
                            var summary = "";
                            var lockResult =  await dataBroker.OpenDeviceAsync(name, ownerName, forceLock: false, 
                            onError: args =>
                            {
                                Util.LogEx(args.Ex);
                                var errorInfo = Util.ExtractError(args.Ex, defaultErrorSummary);
                                summary = errorInfo.Item1;
                                return true;
                            }, ctoken: cancellationToken);
                            // We do not wait for the pagelockedev to arrive, so that we reload the inner view
                            (AppContext.LocalDataModel.GetDevicePageState(name, ownerName))["IsLocked"] = false;
                            DeviceLockChangedMessage.Send(name, false);
                            return new AsyncResult(lockResult.Succeeded, summary);
                        },
                        () => closeAction?.Invoke());
                        handleDeviceLockedError?.Invoke(vm);
                        // Returning true marks the lock error as handled, so errorHandler never
                        // sees it.
                        return true;
                    }
                }
                return errorHandler(error);
            }, cancellationToken);

            // A handled lock counts as success. For example, an open that fails with DeviceLocked
            // still returns true, while any other failure returns false.
            return DeviceLocked || result.Succeeded;
        }


        async System.Threading.Tasks.Task<bool> FollowDeviceAsync(CancellationToken cancellationToken)
        {
            // An unsupported API version returns false without taking the lock or contacting the
            // device.
            if (IsSupportedApiVersion)
            {
                using (await DeviceFetchLock.LockAsync())
                {
                    // Checked under the lock, so two concurrent starts send only one open request.
                    if (following)
                        return true;

                    var result = await OpenDeviceAsync(Name, ownerName, DataBroker,
                                            DefaultErrorHandler, DefaultErrorSummary, HandleDeviceLockedError,
                                            HandleCloseAction, cancellationToken);
                    if (result) following = true;
                    return result;
                }
            }
            else return false;
        }

        async System.Threading.Tasks.Task<bool> UnfollowDeviceAsync(CancellationToken ctoken)
        {
            using (await DeviceFetchLock.LockAsync())
            {
                if (!following)
                    return true;
                bool result = true;

                // If the device is still in the cache, a close request is sent and its success
                // becomes the result. Otherwise only the cache is closed silently and the result
                // stays true.
                if (CloudCache.DeviceExists(name, ownerName))
                {
                    result = (await DataBroker.CloseDeviceAsync(name, ownerName,
                        DefaultErrorHandler, ctoken)).Succeeded;
                }
                else 
                {
                    CloudCache.ActionSilentCloseDevice(Name, ownerName);
                }
                // regardless of the result, we are no longer following aka it would not be safe to
                // attempt to close or follow again, because the device might in a different state
                following = false;

                return result;
            }
        }

#region IDataCollectionChangedHandler

        public void ItemAdded(HomeDevice item, int index)
        {
        }

        public void ItemRemoved(HomeDevice item, int index)
        {
            // Closes only for this device, only when no deletion is flagged in the page state, and
            // only if CloseDevice has not already run.
            if (item.Name == name && item.Owner.Username == ownerName && 
                !DataModel.GetDevicePageState(Name, ownerName).BoolOrDefault("deleting", false) && !closed)
            {
                CloseDevice();
            }
        }

        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            // On a rename, the name field changes first so the reload fetches under the new name;
            // Name follows once the fetched Device is stored.
            if ( oldItem.Name == name && oldItem.Owner.Username == ownerName )
            {
                // reload everything
                name = newItem.Name;
                await FetchDeviceAsync(eventToken, false);
            }
        }

        public void CollectionSet(List<HomeDevice> items)
        {
        }

#endregion
    }
}
