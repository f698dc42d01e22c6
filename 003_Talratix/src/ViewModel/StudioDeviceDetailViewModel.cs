/*
 * Backs the detail view of one studio soft device. Init and refresh both run FetchDetailsAsync,
 * which loads the detail from DataBroker and fills two lists: History holds the current user's own
 * versions plus a private working entry, and PublicHistory holds every version and is used to work
 * out the latest version strings. While observing, it listens to the studio soft device list;
 * those callbacks are serialized by eventLock and refetch, follow a rename or raise Removed.
 * Publishing validates public info through a StudioDevicePublicInfoViewModel and exposes a task
 * that completes when a matching action item arrives. The ISoftDevicePublicInfoClient members
 * forward to DataBroker and CloudCache.
 */
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;
using Talratix.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class StudioDeviceDetailViewModel : ConnectedViewModel,
        DataModel.IDataCollectionChangedHandler<ActionItem>,
        DataModel.IDataCollectionChangedHandler<StudioSoftDevice>,
        ISoftDevicePublicInfoClient
    {
        /// <summary>
        /// Last detail returned by FetchDetailsAsync. PublishAsync and
        /// ValidateSoftDeviceInfoForPublishAsync read it, so they need a successful fetch first.
        /// </summary>
        private StudioSoftDeviceDetail detail = null;
        private StudioDeviceHistoryViewModel selectedVersion = null;
        /// <summary>
        /// Set while this instance is deleting the device, so ItemRemoved does not report its own
        /// deletion back through Removed.
        /// </summary>
        private bool isDeletionOrigin = false;

        /// <summary>
        /// Pending only between PublishAsync and a matching vetting action item, a new publish, or
        /// StopObserving. While it is non-null, this instance is registered as an action item
        /// listener.
        /// </summary>
        private TaskCompletionSource<ActionItem> PublishSuccessTCS = null;

        public StudioDeviceHistoryViewModel SelectedVersion
        {
            get => selectedVersion;
            // A null value is ignored, so the previous selection stays. Otherwise every property
            // that depends on the selection is re-raised.
            set
            {
                if (value == null) return;
                selectedVersion = value;
                OnPropertyChanged(nameof(SelectedVersion));
                OnPropertyChanged(nameof(IsPrivateVersionSelected));
                OnPropertyChanged(nameof(IsVettingVersionSelected));
                OnPropertyChanged(nameof(IsPublishedVersionSelected));
                OnPropertyChanged(nameof(ShowViewInShowroomButton));
                OnPropertyChanged(nameof(VersionHelpTopic));
            }
        }

        public bool IsPrivateVersionSelected => SelectedVersion.IsPrivate;

        public bool IsVettingVersionSelected => SelectedVersion.IsVetting;

        /// <summary>
        /// Anything that is not the private entry counts as published, including vetting, abandoned
        /// or failed versions.
        /// </summary>
        public bool IsPublishedVersionSelected => !IsPrivateVersionSelected;

        public string Name
        {
            get => NameHolder.Name;
            set
            {
                NameHolder.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        public StudioNameHolder NameHolder { get; }

        public ObservableCollection<StudioDeviceHistoryViewModel> History { get; } = new ObservableCollection<StudioDeviceHistoryViewModel>();
        /// <summary>
        /// Holds every history item, whoever published it. It is never bound to the view and only
        /// feeds DetermineLatestVersions.
        /// </summary>
        private Collection<StudioDeviceHistoryViewModel> PublicHistory { get; } = new Collection<StudioDeviceHistoryViewModel>();


        public bool HasPublicVersion { get; private set; }

        public bool IsPublished { get; private set; }

        public bool HasChanges { get; private set; }

        public bool CanChangeName { get; private set; }

        public bool HasVettingVersion { get; private set; }

        public bool ShowRegenerate { get; private set; }

        public bool CanResetToPublic { get; private set; }

        /// <summary>
        /// Publishing is allowed when there are unpublished changes, when no public version exists
        /// yet, or when the device is not currently published.
        /// </summary>
        public bool CanPublish => HasChanges || !HasPublicVersion || !IsPublished;

        public string LatestPublicVersion { get; private set; }

        public string LatestVersion { get; private set; }

        public string ReleaseStatus { get; private set; }

        public string ProtocolId { get; private set; }

        /// <summary>
        /// Filled with every version number in the history on each fetch, then passed to the public
        /// info view model as numbers already in use.
        /// </summary>
        public readonly HashSet<SemVersion> UsedVersionNumbers = new HashSet<SemVersion>();

        public Talratix.Cloud.DataBroker.OnErrorHandler ErrorHandler => DefaultErrorHandler;

        public bool SharedByMe { get; private set; }

        /// <summary>
        /// Checks run in a fixed order. Private wins, then vetting, abandoned and failed, and
        /// anything left gets the public topic.
        /// </summary>
        public string VersionHelpTopic
        {
            get
            {
                if (SelectedVersion.IsPrivate)
                    return "topicStudioDetailVersionSelection";
                if (SelectedVersion.IsVetting)
                    return "topicStudioDetailVettingVersionSelection";
                if (SelectedVersion.IsAbandoned)
                    return "topicStudioDetailAbandonedVersionSelection";
                if (SelectedVersion.IsFailed)
                    return "topicStudioDetailFailedVersionSelection";
                return "topicStudioDetailPublicVersionSelection";
            }
        }

        public string LastModified { get; set; }

        public bool ShowViewInShowroomButton
        {
            get
            {
                // A vetting selection always shows the button. Any other selection shows it only
                // when its raw version equals LatestPublicVersion; the private entry shows it only
                // if its RawVersion happens to match that string.
                if (!IsVettingVersionSelected)
                    return SelectedVersion?.RawVersion == LatestPublicVersion;
                return true;
            }
        }

        /// <summary>
        /// Raised when the device disappears from the studio list. Removed means a removal this
        /// instance did not start; RemovedOrRenamed means a full list reload no longer contains the
        /// name.
        /// </summary>
        public Action<StudioRemovalReason> Removed = delegate { };

        /// <summary>
        /// Serializes the async void list callbacks so that a refetch, a rename and a removal check
        /// never run interleaved.
        /// </summary>
        private readonly AsyncLock eventLock = new AsyncLock();

        public StudioDeviceDetailViewModel(StudioNameHolder softDeviceName)
        {
            NameHolder = softDeviceName;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await FetchDetailsAsync(cancellationToken);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchDetailsAsync(cancellationToken, force);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            AppContext.DataModel.StartListenStudioSoftDeviceList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Besides leaving the device list, it cancels any pending publish wait and unregisters
        /// from action items, so PublishSuccessfulTask ends as canceled.
        /// </summary>
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            AppContext.DataModel.StopListenStudioSoftDeviceList(this);
            if (PublishSuccessTCS != null)
            {
                PublishSuccessTCS.TrySetCanceled();
                PublishSuccessTCS = null;
                CloudCache.StopListenActionItemList(this);
            }
            return Task.FromResult(true);
        }

        private async Task<bool> FetchDetailsAsync(CancellationToken ctoken, bool force = false)
        {
            // Read from the local cache before the network call, so it is set even when the fetch
            // fails.
            SharedByMe = CloudCache.IsSoftDeviceShared(Name);
            var res = await DataBroker.GetStudioSoftDeviceDetailAsync(Name, DefaultErrorHandler, ctoken, force);
            if (!res.Succeeded)
                return false;

            detail = res.Data;
            IsPublished = detail.IsPublished;
            HasPublicVersion = detail.HasPublicVersion;
            CanChangeName = detail.CanChangeName;
            ReleaseStatus = detail.ReleaseStatus;
            HasChanges = detail.HasChanges;
            ShowRegenerate = detail.CanRegenerate;
            CanResetToPublic = detail.CanResetToProd;
            ProtocolId = detail.ProtocolId;
            LastModified = Util.GenerateTimestampString(detail.LastModifiedAt);

            // The three collections are rebuilt from scratch on every fetch. If the public info
            // call below fails, History is left holding only the user's published entries, without
            // the private one.
            History.Clear();
            PublicHistory.Clear();
            UsedVersionNumbers.Clear();

            HasVettingVersion = false;
            foreach (var verHistoryItem in detail.VersionHistory)
            {
                // Only versions published by the current user get a History entry, but every
                // version goes to PublicHistory and UsedVersionNumbers. A version with release
                // status "experimental" marks a vetting version as present.
                if (verHistoryItem.PublishedBy.Username == AppContext.CurrentUserUsername)
                {
                    if (verHistoryItem.ReleaseStatus == "experimental")
                        HasVettingVersion = true;
                    // only versions published by the current user go to History
                    History.Add(new StudioDeviceHistoryViewModel(verHistoryItem, Name, ProtocolId, HasPublicVersion));
                }
                PublicHistory.Add(new StudioDeviceHistoryViewModel(verHistoryItem, Name, ProtocolId, HasPublicVersion));
                UsedVersionNumbers.Add(new SemVersion(verHistoryItem.Version));
            }
            var result = await DataBroker.ShowroomGetUserPublicInfoAsync(DefaultErrorHandler, AppContext.CurrentUserUsername,
                    null, ctoken, false);
            if (!result.Succeeded)
                return false;

            // The private working entry is built from the user's public info and initialized right
            // away, because it is the default selection.
            var privateItem = StudioDeviceHistoryItem.GetPrivateHistoryItem(result.Data);
            var privateVerHistoryVM = new StudioDeviceHistoryViewModel(detail, privateItem, HasPublicVersion);
            await privateVerHistoryVM.InitAsync(ctoken);
            History.Add(privateVerHistoryVM);
            // On a refresh, the old selection is looked up by both raw version and release status,
            // since two entries can share a version number. If it is gone, the private entry is
            // selected instead.
            if (SelectedVersion == null)
            {
                SelectedVersion = privateVerHistoryVM;
            }
            else
            {
                var selectedVersionVM = History.Where(v => v.RawVersion == SelectedVersion.RawVersion && v.ReleaseStatus == SelectedVersion.ReleaseStatus)
                    .SingleOrDefault();
                SelectedVersion = selectedVersionVM ?? privateVerHistoryVM;
            }

            // Sorting happens after selection so the selection lookup runs on the unsorted list.
            // Latest versions are computed next, because each History entry's LatestVersion is
            // written there.
            History.Sort(model => model.RawVersion, new Util.StudioVersionSortOrderComparer());
            DetermineLatestVersions();

            // A single notification for all properties covers the flags copied from detail above,
            // whose setters raise nothing themselves.
            OnAllPropertiesChanged();

            return true;
        }

        public async Task<bool> SelectVersion(string version, CancellationToken ctoken)
        {
            // Single throws unless exactly one History entry has status "development". That entry
            // is the fallback when no version is given or the given one is not found.
            var defaultSelectedVerion = History.Where(v => v.ReleaseStatus == "development")
                .Single();
            if (string.IsNullOrWhiteSpace(version))
            {
                SelectedVersion = defaultSelectedVerion;
            }
            else
            {
                var queriedVersion = History.Where(v => v.RawVersion == version)
                    .SingleOrDefault();
                SelectedVersion = queriedVersion ?? defaultSelectedVerion;
            }
            // History entries other than the private one are not initialized during the fetch, so
            // they are loaded here on first selection.
            if (SelectedVersion.Initialized)
                return true;

            return await SelectedVersion.InitAsync(ctoken);
        }

        public async Task<SoftDevicePrePublish> PrepublishAsync(CancellationToken ctoken)
        {
            var result = await DataBroker.PrepublishSoftDeviceCheckAsync(Name, DefaultErrorHandler, ctoken);
            if (result.Succeeded)
                return result.Data;
            return null;
        }

        public async Task<AsyncResult> AbandonVettingAsync(CancellationToken ctoken)
        {
            var result = await DataBroker.AbandonSoftDeviceAsync(Name, DefaultErrorHandler, ctoken);
            // The result carries only the success flag and the current ErrorSummary, not the
            // response data.
            return new AsyncResult(result.Succeeded, info: ErrorSummary);
        }

        public async Task<AsyncResult<PublishResponse>> SubmitUpdateAsync(CancellationToken ctoken)
        {
            // An update is submitted by first abandoning the version under vetting and then
            // publishing anew. If the abandon step fails, nothing is published.
            var abandonResult = await DataBroker.AbandonSoftDeviceAsync(Name, DefaultErrorHandler, ctoken);
            if (abandonResult.Succeeded)
                return await PublishAsync(ctoken);
            return new AsyncResult<PublishResponse>(null, succeeded: false, info: ErrorSummary);
        }

        /// <summary>
        /// Null until the first PublishAsync. Callers await it to learn when the server reports the
        /// vetting submission or pass.
        /// </summary>
        public Task<ActionItem> PublishSuccessfulTask => PublishSuccessTCS?.Task;

        public async Task<AsyncResult<PublishResponse>> PublishAsync(CancellationToken ctoken)
        {
            // A previous publish wait is canceled before a new one starts, so only the latest
            // publish can be completed by ItemAdded.
            if (PublishSuccessTCS != null)
            {
                PublishSuccessTCS.TrySetCanceled();
                CloudCache.StopListenActionItemList(this);
            }

            PublishSuccessTCS = new TaskCompletionSource<ActionItem>();
            // Listening starts before validation. On the early failure returns below, the wait
            // stays pending until StopObserving or the next publish.
            CloudCache.StartListenActionItemList(this);
            var args = new StudioDevicePublicInfoArgs(NameHolder, ProtocolId, detail.HasPublicVersion, detail.CanChangeName,
                            detail.PublicInfo, LatestPublicVersion, UsedVersionNumbers);
            var publishVM = new StudioDevicePublicInfoViewModel(args);
            // The same initialize and validate steps as in ValidateSoftDeviceInfoForPublishAsync.
            // Each failure returns the public info view model's error summary instead of this
            // one's.
            if (!await publishVM.InitAsync(ctoken))
                return new AsyncResult<PublishResponse>(null, succeeded: false, info: publishVM.ErrorSummary);
            if (!await publishVM.ValidatePublicInfoAsync(ctoken))
                return new AsyncResult<PublishResponse>(null, succeeded: false, info: publishVM.ErrorSummary);

            var result = await DataBroker.PublishSoftDeviceAsync(Name, publishVM.BreaksCompatibility, DefaultErrorHandler, ctoken);

            if (!result.Succeeded)
                return new AsyncResult<PublishResponse>(null, succeeded: false, info: ErrorSummary);

            // User misc data is refetched with force after a successful publish. The returned
            // success flag reflects that refetch, while Data still holds the publish response.
            var miscResult = await DataBroker.GetUserMiscAsync(DefaultErrorHandler, ctoken, true);

            return new AsyncResult<PublishResponse>(result.Data, miscResult.Succeeded, ErrorSummary);
        }

        public async Task<StudioResponseStatus> RevertToProdAsync(bool force, CancellationToken ctoken)
        {
            bool forceRequired = false;
            // A custom error handler intercepts the "SoftDeviceStillShared" API error. It logs the
            // error, marks it handled so the default handler shows nothing, and records that the
            // caller must retry with force set to true.
            var result = await DataBroker.RevertSoftDeviceChangesAsync(Name, force, (err) =>
            {
                if (err.Ex is ApiException apiException)
                {
                    string errorName = Util.GetErrorName(apiException);
                    if (errorName == "SoftDeviceStillShared")
                    {
                        Util.LogEx(apiException);
                        forceRequired = true;
                        return true;
                    }
                }
                return DefaultErrorHandler(err);
            }, ctoken);
            // ForceRequired is checked before the result flag because the intercepted error also
            // makes the call fail.
            if (forceRequired)
                return StudioResponseStatus.ForceRequired;
            return result.Succeeded ? StudioResponseStatus.Success : StudioResponseStatus.Error;
        }

        public async Task<bool> DeleteDefAsync(CancellationToken ctoken)
        {
            isDeletionOrigin = true;
            var result = await DataBroker.RemoveSoftDeviceAsync(Name, DefaultErrorHandler, ctoken);
            // If removal fails, the flag is cleared so later external removals are reported again.
            // On success it stays set and ItemRemoved stays quiet.
            isDeletionOrigin = result.Succeeded;
            return result.Succeeded;
        }

        public Tuple<bool, string> CanDelete()
        {
            // Only home devices that use this soft device in its "development" state block
            // deletion.
            var associatedDevices = CloudCache.GetHomeDeviceList()
                    .Where(d => d.SoftDeviceName == Name && d.ReleaseStatus == "development");
            string deletionMsg = string.Empty;
            if (associatedDevices != null)
            {
                int count = associatedDevices.Count();
                var associatedDeviceArray = associatedDevices.ToArray();
                // The message names up to two devices and counts the rest. For example, 5 devices
                // give the many-device text with the first two names and 5 - 2 = 3 others.
                if (count != 0)
                {
                    if (count == 1)
                        deletionMsg = I18N.Format(I18N.DcrDeleteMessageSingleDevice, associatedDeviceArray[0].Name);
                    else if (count == 2)
                        deletionMsg = I18N.Format(I18N.DcrDeleteMessageDoubleDevice, associatedDeviceArray[0].Name, associatedDeviceArray[1].Name);
                    else
                        deletionMsg = I18N.Format(I18N.DcrDeleteMessageManyDevice, associatedDeviceArray[0].Name, associatedDeviceArray[1].Name, count - 2);
                    return new System.Tuple<bool, string>(false, deletionMsg);
                }
            }
            return new Tuple<bool, string>(true, deletionMsg);
        }

        public async Task<ShowroomDeviceDetailViewModel> GetShowroomItemDetailAsync(CancellationToken ctoken)
        {
            var detail = new ShowroomDeviceDetailViewModel(Name, ReleaseStatus, null);
            return await detail.InitAsync(ctoken) ? detail : null;
        }

        private void DetermineLatestVersions()
        {
            // Both start from a default SemVersion and rise to the highest non-empty,
            // non-abandoned version. For example, 1.0.0 public, 1.2.0 not public and 1.3.0
            // abandoned give LatestPublicVersion 1.0.0 and LatestVersion 1.2.0.
            SemVersion publicVer = new SemVersion();
            SemVersion prodVer = new SemVersion();
            foreach (var item in PublicHistory)
            {
                if (string.IsNullOrEmpty(item.RawVersion) ||
                    item.ReleaseStatus == "abandoned")
                    continue;
                var curVer = new SemVersion(item.RawVersion);
                if (item.IsPublic && publicVer.CompareTo(curVer) < 0)
                    publicVer = curVer;
                if (prodVer.CompareTo(curVer) < 0)
                    prodVer = curVer;
            }
            LatestPublicVersion = publicVer.ToString();
            LatestVersion = prodVer.ToString();
            // Each History entry gets the latest public version, not LatestVersion.
            foreach (var item in History)
            {
                item.LatestVersion = LatestPublicVersion;
            }
        }

        /// <summary>
        /// Select given vetting feedback version.
        /// </summary>
        /// <param name="version">The version to select</param>
        public void LoadVettingFeedback(string version)
        {
            // Excluding "development" skips the private entry, which may share a version number
            // with a published one. If nothing matches, the selection is left unchanged.
            var selected = History.Where(v => v.RawVersion == version && v.ReleaseStatus != "development")
                .FirstOrDefault();
            if (selected != null)
            {
                SelectedVersion = selected;
            }
        }

        public void ItemAdded(ActionItem item, int index)
        {
            // Action items for other devices are ignored. Only vetting submitted or passed items
            // complete the pending publish wait, after which listening stops.
            if (item.TargetName != Name)
                return;
            if (item.Type == ActionItem.Kind.DEVICE_DEF_VETTING_SUBMITTED || item.Type == ActionItem.Kind.DEVICE_DEF_VETTING_PASSED)
            {
                if (PublishSuccessTCS != null && !PublishSuccessTCS.Task.IsCanceled)
                {
                    PublishSuccessTCS.TrySetResult(item);
                    CloudCache.StopListenActionItemList(this);
                }
            }
        }

        /// <summary>
        /// Validates the public info of the soft device and checks its name before publishing.
        /// </summary>
        /// <returns>An <see cref="AsyncResult"/> whose <see cref="AsyncResult.Success"/> is true if every validation succeeds, false if any validation fails.
        /// On failure, <see cref="AsyncResult.Info"/> holds the error summary.</returns>
        public async Task<AsyncResult> ValidateSoftDeviceInfoForPublishAsync(CancellationToken ctoken)
        {
            var args = new StudioDevicePublicInfoArgs(NameHolder, ProtocolId, detail.HasPublicVersion, detail.CanChangeName,
                            detail.PublicInfo, LatestPublicVersion, UsedVersionNumbers);
            var publishVM = new StudioDevicePublicInfoViewModel(args);
            if (!await publishVM.InitAsync(ctoken))
                return new AsyncResult(false, publishVM.ErrorSummary);
            if (!await publishVM.ValidatePublicInfoAsync(ctoken))
                return new AsyncResult(false, publishVM.ErrorSummary);

            var result = await publishVM.CheckStudioDeviceNameAsync(true, ctoken);
            // The check fails both when the name check call does not succeed and when its Item1 is
            // true.
            if (!result.Success || result.Data.Item1)
                return new AsyncResult(false, publishVM.ErrorSummary);

            return new AsyncResult(true, "");
        }

        /// <summary>
        /// Make vetting version currently selectedVersion
        /// </summary>
        public void SetVettingVersionSelected()
        {
            // If there is no vetting entry, null is passed and the setter ignores it.
            // SingleOrDefault throws if more than one vetting entry exists.
            var vettingVersion = History.Where(v => v.IsVetting).SingleOrDefault();
            SelectedVersion = vettingVersion;
        }

        public void ItemRemoved(ActionItem item, int index) { }

        public void ItemReplaced(ActionItem newItem, ActionItem oldItem, int index) { }

        public void CollectionSet(List<ActionItem> items) { }

        public void ItemAdded(StudioSoftDevice item, int index) { }

        /// <summary>
        /// async void, so it runs as a fire-and-forget event handler. The lock keeps it from
        /// overlapping a refetch started by another list event.
        /// </summary>
        public async void ItemRemoved(StudioSoftDevice item, int index)
        {
            using (await eventLock.LockAsync())
            {
                if (!isDeletionOrigin && item.Name == Name)
                    Removed?.Invoke(StudioRemovalReason.Removed);
            }
        }

        public async void ItemReplaced(StudioSoftDevice newItem, StudioSoftDevice oldItem, int index)
        {
            // Only changes to this device are handled. A renamed device is followed by writing the
            // new name into NameHolder before refreshing with EventToken.
            if (oldItem.Name != Name)
                return;
            using (await eventLock.LockAsync())
            {
                if (newItem.Name != Name)
                    Name = newItem.Name;
                await RefreshAsync(EventToken);
            }
        }

        public async void CollectionSet(List<StudioSoftDevice> items)
        {
            using (await eventLock.LockAsync())
            {
                // After a full list reload, a missing name cannot be told apart from a rename, so
                // RemovedOrRenamed is raised; otherwise the detail is refetched. SingleOrDefault
                // throws if the name appears twice.
                var myItem = items.SingleOrDefault(s => s.Name == Name);
                if (myItem == null)
                    Removed?.Invoke(StudioRemovalReason.RemovedOrRenamed);
                else
                    await FetchDetailsAsync(EventToken);
                return;
            }
        }

        /// <summary>
        /// Unlike FetchDetailsAsync, this takes any name and does not pass force, for use by the
        /// public info view model.
        /// </summary>
        public async Task<DataResult<StudioSoftDeviceDetail>> GetSoftDeviceDetailsAsync(string name, CancellationToken ctoken)
        {
            return await DataBroker.GetStudioSoftDeviceDetailAsync(name, DefaultErrorHandler, ctoken);
        }

        public Task<StudioSoftDevice> GetStudioSoftDeviceAsync(string name)
        {
            // Served from the local cache without a network call, wrapped in a completed task to
            // fit the async interface.
            return Task.FromResult(CloudCache.GetStudioSoftDevice(name));
        }

        public async Task<DataResult<Blob>> UploadImageAsync(Stream image, CancellationToken ctoken)
        {
            return await DataBroker.UploadImageAsync(image, DefaultErrorHandler, ctoken);
        }

        public async Task<DataResult<Blob>> UploadBlobAsync(Stream file, CancellationToken ctoken)
        {
            return await DataBroker.UploadBlobAsync(file, DefaultErrorHandler, ctoken);
        }

        public async Task<DataResult<StudioResponse>> SaveSoftDevicePublicInfoAsync(string name, StudioSoftDevicePublicInfo publicInfo, CancellationToken ctoken)
        {
            return await DataBroker.SaveSoftDevicePublicInfoAsync(name, publicInfo, DefaultErrorHandler, ctoken);
        }
    }
}
