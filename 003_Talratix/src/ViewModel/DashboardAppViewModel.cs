/*
 * Presents one home app as a dashboard card: status, health, media, ownership flags, and its
 * device links split into up to four preview entries and an overflow list. Assigning App
 * reconciles both link collections in place, reusing existing DashboardDeviceLinkViewModel items.
 * Start, stop and delete requests go through the inherited DataBroker. Stopping waits for a
 * PropertyChanged event that finds the app Stopped, signalled through AppStoppedTCS. Device add,
 * update and remove events are forwarded to every link entry, which decides whether it is
 * affected.
 */
using System;
using System.Collections.ObjectModel;
using Talratix.Cloud;
using Talratix.Model;
using GalaSoft.MvvmLight.Command;
using System.Threading.Tasks;
using System.Threading;

namespace Talratix.ViewModel
{
    internal class DashboardAppViewModel : IconProviderViewModel, IListItem, IDeleteAppInterface, IRunApp
    {
        /// <summary>
        /// Longest wait, in milliseconds (30 seconds), for the app to report Stopped after a
        /// successful stop request.
        /// </summary>
        const int STOP_APP_TIMEOUT = 30000;
        /// <summary>
        /// Number of links shown in PreviewDevices; links past this index go to RemainingDevices.
        /// </summary>
        const int PREVIEW_DEVICE_LIMIT = 4;

        HomeApp app;
        public HomeApp App
        {
            get
            {
                return app;
            }
            // Each collection is trimmed from the end, its remaining entries are retargeted with
            // SetDevice, and then new entries are appended, so existing items keep their identity.
            // Example with 6 links, 2 preview and 5 remaining entries: preview updates indexes 0–1
            // and adds links 2–3; remaining trims to 2 and retargets them to links 4–5.
            set
            {
                app = value;
                this.Health = App.Health;

                var deviceLinks = App.DeviceLinks;
                var previewDeviceLinkCount = Math.Min(deviceLinks.Count, PREVIEW_DEVICE_LIMIT);
                var previewDevicesCollection = PreviewDevices;
                var remainingDevicesCollection = RemainingDevices;
                bool isOwned = App.Owner.Username == AppContext.CurrentUserUsername;

                while (previewDevicesCollection.Count > previewDeviceLinkCount)
                    previewDevicesCollection.RemoveAt(previewDevicesCollection.Count - 1);
                int i = 0;
                for (; i < previewDevicesCollection.Count; i++)
                {
                    previewDevicesCollection[i].SetDevice(deviceLinks[i]);
                }
                // i continues from where the update loop stopped, so appended entries take the
                // next links in order.
                while (previewDevicesCollection.Count < previewDeviceLinkCount)
                {
                    previewDevicesCollection.Add(new DashboardDeviceLinkViewModel(deviceLinks[i], isOwned));
                    i++;
                }

                // With four or fewer links nothing overflows, so the overflow list is emptied.
                if (deviceLinks.Count > PREVIEW_DEVICE_LIMIT)
                {
                    var remainingDeviceCount = deviceLinks.Count - PREVIEW_DEVICE_LIMIT;
                    while (remainingDevicesCollection.Count > remainingDeviceCount)
                        remainingDevicesCollection.RemoveAt(remainingDevicesCollection.Count - 1);
                    i = 0;
                    for (; i < remainingDevicesCollection.Count; i++)
                    {
                        remainingDevicesCollection[i].SetDevice(deviceLinks[i + PREVIEW_DEVICE_LIMIT]);
                    }
                    while (remainingDevicesCollection.Count < remainingDeviceCount)
                    {
                        remainingDevicesCollection.Add(new DashboardDeviceLinkViewModel(deviceLinks[i + PREVIEW_DEVICE_LIMIT], App.Owner.Username == AppContext.CurrentUserUsername));
                        i++;
                    }
                }
                else
                {
                    remainingDevicesCollection.Clear();
                }

                OnAllPropertiesChanged();
            }
        }

        public AppHealth Health { get; private set; }
        public AppStatus AppStatus => App.Status;
        public AppHealth AppHealth => this.Health;

        public override string IconUrl => App.IconUri;
        public string CoverImageUrl => App.CoverImageUri;
        public string VideoUrl => App.VideoUrl;
        public bool HasVideo => !String.IsNullOrEmpty(this.VideoUrl);
        public string ShortDescription => App.ShortDescription;
        public string Author => App.Author.DisplayName;

        public string ExtraLinksHint
        {
            get
            {
                if (RemainingDevices.Count == 0)
                    return null;

                // Example: two overflow links give "+2"; with none the hint is null.
                return $"+{RemainingDevices.Count}";
            }
        }

        public string RemainingDevicesText
        {
            get
            {
                return I18N.Format(I18N.CommonCardAdditionalDevicesLabel, RemainingDevices.Count);
            }
        }

        public string Name => App.Name;

        public bool? ProcessRunning
        {
            get
            {
                // Null when no app is set; otherwise true only for the Started status.
                return app == null ? (bool?)null : (App.Status == AppStatus.Started);
            }
        }

        /// <summary>
        /// Only the owner sees an app as in development.
        /// </summary>
        public bool IsDevelopment => App != null && App.IsDevelopment && IsOwner;

        bool isExpanded;


        public bool IsOwner => App.Owner.Username == AppContext.CurrentUserUsername;
        public bool SharedWithMe => !IsOwner;
        public bool SharedByMe => App.SharedByMe;

        public string OwnerIcon => App.Owner.IconURI;
        /// <summary>
        /// Keeps at most the first 5 characters of the owner's full name: a 9-character name is cut
        /// to 5, a 3-character name is kept whole.
        /// </summary>
        public string OwnerFullNameSharedTag => App?.Owner.FullName.Substring(0, Math.Min(App.Owner.FullName.Length, 5));

        /// <summary>
        /// True only for a development app owned by the current user whose Studio entry is
        /// published; a null Studio counts as unpublished.
        /// </summary>
        public bool IsStudioDefAndPublished
        {
            get
            {
                if (IsDevelopment)
                {
                    return App.Studio?.IsPublished ?? false;
                }
                return false;
            }
        }

        public ReentrancyGuard RunGuard { get; } = new ReentrancyGuard();
        public ReentrancyGuard StopGuard { get; } = new ReentrancyGuard();
        public ReentrancyGuard DeleteGuard { get; } = new ReentrancyGuard();
        public ReentrancyGuard ShareGuard { get; } = new ReentrancyGuard();
        public ReentrancyGuard LinkGuard { get; } = new ReentrancyGuard();
        DataBroker.OnErrorHandler ErrorHandler;

        public ObservableCollection<DashboardDeviceLinkViewModel> PreviewDevices { get; } = new ObservableCollection<DashboardDeviceLinkViewModel>();
        public ObservableCollection<DashboardDeviceLinkViewModel> RemainingDevices { get; } = new ObservableCollection<DashboardDeviceLinkViewModel>();

        /// <summary>
        /// Created by StopAppAsync and completed by the PropertyChanged handler once App.Status is
        /// Stopped; a newer StopAppAsync cancels the pending one.
        /// </summary>
        TaskCompletionSource<bool> AppStoppedTCS;

        public string DeleteDialogTitle => I18N.Format(I18N.AdsDeleteDialogTitle, App.DisplayName);

        /// <summary>
        /// Owners get a message that depends on whether the app is production; users the app is
        /// shared with are told they lose access.
        /// </summary>
        public string DeleteDialogMessage
        {
            get
            {
                if (IsOwner)
                {
                    if (App.IsProduction)
                        return I18N.String(I18N.AdsAppWillBeRemovedFromHome);
                    else
                        return I18N.String(I18N.AdsAppWillBeRemovedFromHomeAndStudio);
                }
                else
                {
                    return I18N.String(I18N.AdsYouWillNoLongerHaveAccess);
                }
            }
        }

        public string UnpublishDialogTitle => I18N.String(I18N.AdsCannotRemovedPublishedAppTitle);

        public string UnpublishDialogMessage => I18N.String(I18N.AdsCannotRemovedPublishedAppContent);

        public string AppName { get { return app.Name; } }
        public string OwnerUsername { get { return App.Owner.Username; } }

        /// <summary>
        /// True if any link is bound to a device whose owner name is set and differs from the
        /// current user.
        /// </summary>
        public bool HasSharedLinkedDevice
        {
            get
            {
                foreach (var link in App.DeviceLinks)
                {
                    if (!String.IsNullOrEmpty(link.LinkedDeviceOwnerName) && link.LinkedDeviceOwnerName != AppContext.CurrentUserUsername)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// True when no link names a linked device, including when the app has no links at all; one
        /// bound link makes it false.
        /// </summary>
        public bool MissingRequiredDevices
        {
            get
            {

                foreach (var link in App.DeviceLinks)
                {
                    if (!String.IsNullOrEmpty(link.LinkedDeviceName))
                        return false;
                }

                return true;
            }
        }

        public bool IsExpanded {
            get {
                return isExpanded;
            }
            private set {
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public DashboardAppViewModel(HomeApp app, DataBroker.OnErrorHandler errorHandler)
        {
            this.App = app;
            this.ErrorHandler = errorHandler;
            // Checked on every PropertyChanged event; the first one seen while a stop is pending
            // and App.Status is Stopped completes the wait in StopAppAsync.
            this.PropertyChanged += (sender, args) =>
            {
                // Try to catch when the app goes back to stopped.
                if (AppStoppedTCS != null && App.Status == AppStatus.Stopped)
                {

                    AppStoppedTCS.TrySetResult(true);
                }

            };
        }

        protected override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<bool>(true);
        }


        public void ToggleExpand()
        {
            IsExpanded = !IsExpanded;
        }



        /// <summary>
        /// Sends a normal start with no lock type. A DeviceLocked AsyncMessageHandlerErrorException
        /// is counted as handled: the caller's callback gets a DevicesLockedViewModel offering two
        /// forced retries, one with an exclusive lock and one with a shared lock. Any other error
        /// goes to ErrorHandler. Returns only whether this first request succeeded.
        /// </summary>
        public async Task<bool> StartAppAsync(Action<DevicesLockedViewModel> HandleDeviceLockedError, bool? forceStart, CancellationToken ctoken)
        {
            return (await DataBroker.StartAppAsync(App.Name, App.Owner.Username, null, forceStart, null, (error) =>
            {
                if (error.Ex is AsyncMessageHandlerErrorException && ((AsyncMessageHandlerErrorException)error.Ex).ErrorName == "DeviceLocked")
                {
                    var exception = (AsyncMessageHandlerErrorException)error.Ex;

                    HandleDeviceLockedError?.Invoke(DevicesLockedViewModel.GetLockedAppList(
                        exception, 
                        async () =>
                        {
                            return await StartAppAsync(HandleDeviceLockedError, true, "exclusive", ctoken);
                        }, async () => 
                        {
                            return await StartAppAsync(HandleDeviceLockedError, true, "shared", ctoken);
                        }    
                    ));
                    return true;
                }
                return ErrorHandler(error);
            }, ctoken)).Succeeded;
        }

        /// <summary>
        /// Forced retry with an explicit lock type; its errors go straight to ErrorHandler, so a
        /// second DeviceLocked error produces no new retry offer.
        /// </summary>
        private async Task<AsyncResult> StartAppAsync(Action<DevicesLockedViewModel> HandleDeviceLockedError, bool force, string lockType, CancellationToken ctoken)
        {
            return AsyncResult<bool>.FromDataResult(await DataBroker.StartAppAsync(App.Name, App.Owner.Username, lockType, force, null, ErrorHandler, ctoken), "");
        }

        /// <summary>
        /// Success needs both a successful stop request and a Stopped status within
        /// STOP_APP_TIMEOUT. Cancel is returned when the delay ends first, including when ctoken
        /// cancels it early, or when a newer call canceled this wait; AppStoppedTCS is then left
        /// set. If the first stop request fails, the request is sent a second time and that outcome
        /// is returned.
        /// </summary>
        public async Task<AsyncResult> StopAppAsync(CancellationToken ctoken)
        {
            if (AppStoppedTCS != null)
                AppStoppedTCS.TrySetCanceled();

            AppStoppedTCS = new TaskCompletionSource<bool>();

            if ((await DataBroker.StopAppAsync(App.Name, App.Owner.Username, ErrorHandler, ctoken)).Succeeded)
            {
                if (await Task.WhenAny(AppStoppedTCS.Task, Task.Delay(STOP_APP_TIMEOUT, ctoken)) != AppStoppedTCS.Task || AppStoppedTCS.Task.IsCanceled)
                {
                    // Operation timed out. The app failed to get into a stopped state.
                    return new AsyncResult(AsyncResult.Status.Cancel, "");
                }
                AppStoppedTCS = null;
                return new AsyncResult(true, "");
            }

            AppStoppedTCS = null;

            return new AsyncResult((await DataBroker.StopAppAsync(App.Name, App.Owner.Username, ErrorHandler, ctoken)).Succeeded, "");
        }

        /// <summary>
        /// Forwards to every entry in both lists; each DashboardDeviceLinkViewModel checks whether
        /// the device concerns its own link.
        /// </summary>
        public void UpdateDevices(HomeDevice oldDevice, HomeDevice newDevice)
        {
            foreach (DashboardDeviceLinkViewModel linkViewModel in PreviewDevices)
            {
                linkViewModel.UpdateDevice(oldDevice, newDevice);
            }
            foreach (DashboardDeviceLinkViewModel linkViewModel in RemainingDevices)
            {
                linkViewModel.UpdateDevice(oldDevice, newDevice);
            }
        }

        public void AddDevice(HomeDevice device)
        {
            foreach (DashboardDeviceLinkViewModel linkViewModel in PreviewDevices)
            {
                linkViewModel.AddDevice(device);
            }
            foreach (DashboardDeviceLinkViewModel linkViewModel in RemainingDevices)
            {
                linkViewModel.AddDevice(device);
            }
        }

        public void RemoveDevice(HomeDevice device)
        {
            foreach (DashboardDeviceLinkViewModel linkViewModel in PreviewDevices)
            {
                linkViewModel.RemoveDevice(device);
            }
            foreach (DashboardDeviceLinkViewModel linkViewModel in RemainingDevices)
            {
                linkViewModel.RemoveDevice(device);
            }
        }

        /// <summary>
        /// With useDefaultErrorHandler false, a local handler logs the error and keeps only its
        /// summary, leaving the view model's ErrorSummary untouched. Otherwise the inherited
        /// DefaultErrorHandler records it. The returned message is that local summary if set, else
        /// the current ErrorSummary. Cancellation gives Cancel with an empty message, and a thrown
        /// exception is logged and reported as Error.
        /// </summary>
        public async Task<AsyncResult> DeleteAppAsync(CancellationToken ctoken, bool useDefaultErrorHandler = true)
        {
            DataBroker.OnErrorHandler errorHandler = null;
            string summary = null;

            if (!useDefaultErrorHandler)
            {
                errorHandler = (args) =>
                {
                    Util.LogEx(args.Ex);
                    (string s, _, _) = Util.ExtractError(args.Ex, this.DefaultErrorSummary);
                    summary = s;
                    return true;
                };
            }

            try
            {
                var result = await DataBroker.RemoveHomeAppAsync(App.Name, App.Owner.Username, errorHandler ?? DefaultErrorHandler, ctoken);
                if (result.Succeeded)
                {
                    // The success status follows result.Data, the broker's answer for the removal.
                    return new AsyncResult(result.Data, summary ?? this.ErrorSummary);
                }
                else if (result.Cancelled)
                {
                    return new AsyncResult(AsyncResult.Status.Cancel, "");
                }
                else
                {
                    return new AsyncResult(AsyncResult.Status.Error, summary ?? this.ErrorSummary);
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                return new AsyncResult(AsyncResult.Status.Error, summary ?? this.ErrorSummary);
            }
        }

        /// <summary>
        /// Both dialog checks apply AppDetailViewModel's static rules to this app's links.
        /// </summary>
        public bool ShouldShowEmptyLinksDialog()
        {
            return AppDetailViewModel.ShouldShowEmptyLinksDialog(App.DeviceLinks);
        }
        public bool ShouldShowConnectingDevicesDialog()
        {
            return AppDetailViewModel.ShouldShowConnectingDevicesDialog(App.DeviceLinks);
        }
    }
}
