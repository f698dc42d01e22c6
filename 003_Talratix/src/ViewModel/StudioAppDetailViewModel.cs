using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;

namespace Talratix.ViewModel
{
    /**
     * View model contains:
     * a) top-level studio app info
     * b) concrete details of single version and its preview.
     */
    class StudioAppDetailViewModel : 
        ConnectedViewModel, 
        DataModel.IDataCollectionChangedHandler<HomeApp>, 
        IAppPublicInfoClient
    {
        // The version selected from the history list.
        private StudioAppDetail privateVersionDetail;
        public ObservableCollection<StudioAppHistoryViewModel> History { get; } =
            new ObservableCollection<StudioAppHistoryViewModel>();
        private StudioAppHistoryViewModel selectedVersion;
        public StudioAppHistoryViewModel SelectedVersion
        {
            get => selectedVersion;
            set
            {
                if (value == null)
                {
                    return;
                }
                selectedVersion = value;
                OnPropertyChanged(nameof(SelectedVersion));
                OnPropertyChanged(nameof(IsPrivateVersionSelected));
                OnPropertyChanged(nameof(SelectedPreview));
                OnPropertyChanged(nameof(SelectedPublicInfo));
                OnPropertyChanged(nameof(ShowViewInShowroomButton));
            }
        }
        public bool IsPrivateVersionSelected =>
            SelectedVersion?.IsPrivate ?? false;

        public string SelectedPreview =>
            SelectedVersion?.CodePreview;

        /// <summary>
        /// Unlike the properties above, this dereferences SelectedVersion without a null check, so
        /// it must not be read before a version is selected.
        /// </summary>
        public StudioAppPublicInfo SelectedPublicInfo =>
             SelectedVersion.PublicInfo;

        public bool SelectedPublicInfoVisible =>
            IsPrivateVersionSelected;

        public StudioNameHolder NameHolder { get; }

        public string Name
        {
            get => NameHolder.Name;
            set
            {
                NameHolder.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool HasPublicVersion { get; private set; }
        public bool IsPublished { get; private set; }
        public bool HasChanges { get; private set; }
        public string LatestVersion { get; private set; }

        public string DeleteDialogTitle =>
            I18N.Format(I18N.AcrDeleteDialogTitle, Name);

        public string DeleteDialogMessage => 
            I18N.String(I18N.AcrDeleteDialogContent);

        public string CantDeletePublishedDialogTitle =>
            I18N.Format(I18N.AcrCantDeletePublishedDialogTitle, Name);

        public string CantDeletePublishedDialogMessage =>
            I18N.String(I18N.AcrCantDeletePublishedDialogContent);

        public string UnpublishDialogTitle =>
            I18N.Format(I18N.AcrUnpublishDialogTitle, Name);

        public string UnpublishDialogMessage =>
            I18N.String(I18N.AcrUnpublishDialogContent);

        /// <summary>
        /// With no changes and already published, publishing is blocked. With HasChanges=false and
        /// IsPublished=false it is still allowed.
        /// </summary>
        public bool CanPublish 
            => HasChanges || !IsPublished;

        private bool loading = false;
        public bool Loading
        {
            get => loading;
            set
            {
                loading = value;
                OnPropertyChanged(nameof(Loading));
            }
        }

        public string LastModified { get; set; }
        /// <summary>
        /// True only when the latest history entry is selected and the app is published.
        /// </summary>
        public bool ShowViewInShowroomButton =>
            (SelectedVersion?.IsLatest ?? false) && IsPublished;

        public bool SharedByMe { get; private set; }

        // allow us to determine if the session went away due to the
        // removal of the object in question.
        private bool isDeletionOrigin;

        /// <summary>
        /// Defaults to an empty delegate so invoking it never needs a listener.
        /// </summary>
        public Action<StudioRemovalReason> Removed = (StudioRemovalReason reason) => {};

        private readonly AsyncLock eventLock = new AsyncLock();
        private readonly AsyncLock fetchLock = new AsyncLock(); // Used to prevent racing with event fetches.

        public int ApiVersion { get; private set; }

        // Used only to cache the passed in cancellation token for particular app.
        private CancellationToken eventToken;
        public StudioAppDetailViewModel(
            StudioNameHolder appName, 
            CancellationToken ctoken)
        {
            NameHolder = appName;
            eventToken = ctoken;
        }

        protected override async Task<bool> InitInternalAsync(
            CancellationToken cancellationToken)
        {
            return await RefreshInternalAsync(cancellationToken, false);
        }

        protected override async Task<bool> RefreshInternalAsync(
            CancellationToken cancellationToken, bool force)
        {
            try
            {
                // Loading is reset in finally so it clears on failure or cancellation too.
                Loading = true;
                return await FetchDetailsAsync(cancellationToken, force);
            }
            finally
            {
                Loading = false;
            }
        }

        protected override Task<bool> StartObservingInternalAsync(
            CancellationToken cancellationToken)
        {
            // Listening starts only while observed; stopping it below detaches this instance from
            // the cache.
            CloudCache.StartListenHomeAppList(this);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(
            bool sessionProxyDisconnection,
            CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return Task.FromResult(true);
        }

        /**
         * Most app activities like edit, duplicate -> deep link back to studio list responder relies on info.
         */
        private async Task<bool> FetchDetailsAsync(
            CancellationToken ctoken, 
            bool force = false)
        {
            using (var xLocked = await fetchLock.LockAsync())
            {
                // GetHomeApp may return null elsewhere in this class; here the result is used
                // without a check, so the app must already be in the cache.
                HomeApp theApp = CloudCache.GetHomeApp(Name, AppContext.CurrentUserUsername);
                SharedByMe = theApp.SharedByMe;

                DataResult<StudioAppDetail> result = await DataBroker.GetStudioAppDetailAsync(
                    Name,
                    DefaultErrorHandler,
                    ctoken, 
                    invalidate: force);
                if (!result.Succeeded)
                {
                    return false;
                }

                privateVersionDetail = result.Data;
                LastModified = Util.GenerateTimestampString(privateVersionDetail.LastUpdated);
                HasPublicVersion = privateVersionDetail.HasPublicVersion;
                IsPublished = privateVersionDetail.IsPublished;
                HasChanges = privateVersionDetail.HasChanges;
                ApiVersion = privateVersionDetail.ApiVersion;

                // Loop through newest version to oldest to determine 
                // which _list item_ in dropdown is marked latest when
                // populating history list.
                bool isFirst = true;
                // The list is rebuilt from scratch on every fetch. Only the first item received is
                // flagged as latest, before sorting, so the cloud is expected to send the newest
                // version first.
                History.Clear();
                foreach (StudioAppHistoryItem historyItem in privateVersionDetail.VersionHistory)
                {
                    StudioAppHistoryViewModel appHistoryModel = new StudioAppHistoryViewModel(historyItem, Name, isFirst);
                    History.Add(appHistoryModel);
                    isFirst = false;
                }

                // The first item in the history list is always the private version. This is used to enable
                // the user to switch between preview representations for the unpublished, but previously
                // published apps with new private changes.
                StudioAppHistoryItem privateHistoryItem = StudioAppHistoryItem.GetPrivateHistoryItem(privateVersionDetail.PreviewImageURI);
                StudioAppHistoryViewModel privateVM = new StudioAppHistoryViewModel(privateHistoryItem, privateVersionDetail);
                History.Add(privateVM);

                // Sort list so we end up with our desired order regardless of what order we are receiving versions
                // from cloud.
                History.Sort(
                    model => model.RawVersion,
                    new Util.StudioVersionSortOrderComparer());

                // Default selected version is the private (unpublished changes) version
                SelectedVersion = privateVM;

                // needs to go after history creation.
                LatestVersion = DetermineLatestVersion(History);

                // History has two different levels of granularity we need to reflect:
                // 
                // 1. A history VM which encapsulates a single version and reflects what is present
                // in the dropdown list.
                // 2. A second level (inside each history VM) corresponding to [Preview] tag.
                OnAllPropertiesChanged();
            }
            return true;
        }

        public async Task<bool> SelectVersion(string version, CancellationToken ctoken)
        {
            // Single throws unless History holds exactly one private item, so this must not run
            // before the first successful fetch.
            StudioAppHistoryViewModel privateVM = History.Where(v => v.IsPrivate).Single();
            if (string.IsNullOrWhiteSpace(version))
            {
                SelectedVersion = privateVM;
            }
            else
            {
                StudioAppHistoryViewModel publicVersion = History.Where(v => v.RawVersion == version).SingleOrDefault();
                // An unknown version falls back to the private item instead of leaving the old
                // selection.
                SelectedVersion = publicVersion ?? privateVM;
            }
            // Each history item is initialised lazily, the first time it is selected.
            return SelectedVersion.Initialized || await SelectedVersion.InitAsync(ctoken);
        }

        public async Task<bool> DeleteAppAsync(CancellationToken ctoken)
        {
            isDeletionOrigin = true;
            DataResult<bool> result = await DataBroker.RemoveAppAsync(Name, DefaultErrorHandler, ctoken);

            // The only way we can find out for sure if the request was 
            // ack'd and the event is significant is to check the status code.
            isDeletionOrigin = result.Succeeded;

            return result.Succeeded;
        }

        public async Task<AsyncResult<PublishResponse>> PublishAsync(CancellationToken ctoken)
        {
            // Uses privateVersionDetail from the last fetch, so a fetch must have succeeded before
            // publishing.
            StudioAppPublicInfoArgs args = new StudioAppPublicInfoArgs(
                NameHolder,
                hasPublicVersion: privateVersionDetail.HasPublicVersion,
                publicInfo: privateVersionDetail.PublicInfo,
                latestVersion: LatestVersion);

            // Validate public info data within a publishing session - the published data should not
            // [apply to new version being published]. This is a warn-only path though, as we are not
            // prohibiting publish from proceeding in cases where information is missing or invalid.
            StudioAppPublicInfoViewModel publishVM = new StudioAppPublicInfoViewModel(args);
            // A failed init or validation stops the publish, and the info view model's errors are
            // returned.
            if (!await publishVM.InitAsync(ctoken))
            {
                return new AsyncResult<PublishResponse>(null, false, publishVM.ErrorSummary);
            }

            if (!await publishVM.ValidatePublicInfoAsync(ctoken))
            {
                return new AsyncResult<PublishResponse>(null, false, publishVM.ErrorSummary);
            }

            DataResult<PublishResponse> resp = await DataBroker.PublishAppAsync(
                Name,
                DefaultErrorHandler,
                ctoken);

            if (!resp.Succeeded)
            {
                // After the publish call fails, DefaultErrorHandler has already recorded the
                // error, so this instance's ErrorSummary is returned.
                return new AsyncResult<PublishResponse>(null, false, ErrorSummary);
            }

            // Refetch private version to sync latest changes.
            await RefreshAsync(ctoken);

            // Older apps may not have saved tag names yet so this could cause us to publish without
            // initial tag name set (and it not get auto-assigned in cloud).
            DataResult<UserMisc> miscResult = await DataBroker.GetUserMiscAsync(
                DefaultErrorHandler,
                ctoken,
                true);

            return new AsyncResult<PublishResponse>(resp.Data, miscResult.Succeeded, ErrorSummary);
        }

        public async Task<bool> UnpublishAsync(CancellationToken ctoken)
        {
            DataResult<bool> resp = await DataBroker.UnpublishAppAsync(
                Name,
                DefaultErrorHandler,
                ctoken);
            return resp.Succeeded;
        }

        public async Task<bool> DuplicateAsync(CancellationToken ctoken)
        {
            // Determine non-colliding name and populate it as the default text in dialog.
            string proposedName = CloudCache.DuplicateAppName(Name);
            DataResult<StudioResponse> redResult =
                await DataBroker.CloneAppAsync(
                    Name,
                    "(Development)",
                    proposedName,
                    DefaultErrorHandler,
                    ctoken);

            return redResult.Succeeded;
        }

        public async Task<StudioResponseStatus> ResetToPublishedVersionAsync(bool force, CancellationToken ctoken)
        {
            bool forceRequired = false;
            DataResult<StudioResponse> result = await DataBroker.RevertAppChangesAsync(
                Name, 
                force, 
                err => {
                    if (err.Ex is ApiException apiEx &&
                        Util.GetErrorName(apiEx) == "AppStillShared")
                    {
                        Util.LogEx(apiEx);
                        // The revert is refused while the app is still shared. The error is logged
                        // and marked handled so no default error is shown, and the caller gets
                        // ForceRequired to ask again with force set.
                        forceRequired = true;
                        return true;
                    }
                    return DefaultErrorHandler(err);
            }, 
            ctoken);

            // Checked before Succeeded because the handled AppStillShared error still leaves the
            // result unsuccessful.
            if (forceRequired)
            {
                return StudioResponseStatus.ForceRequired;
            }
            return result.Succeeded ? StudioResponseStatus.Success : StudioResponseStatus.Error;
        }

        // Streamlined version of AppLinkViewModel.SetAppForApp that only checks the AppName and
        // skips other validators not relevant in publish CheckNameAndPublish case.
        public async Task<AsyncResult> ValidateAppInfoForPublishAsync(
            CancellationToken ctoken)
        {
            StudioAppPublicInfoArgs args = new StudioAppPublicInfoArgs(
                NameHolder,
                hasPublicVersion: privateVersionDetail.HasPublicVersion,
                publicInfo: privateVersionDetail.PublicInfo,
                latestVersion: LatestVersion);

            // Validate public info data within publishing session - the published data should not
            // [apply to new version being published]. This is a warn-only path though, as we are not
            // prohibiting publish from proceeding in cases where information is missing or invalid.
            StudioAppPublicInfoViewModel publishVM = new StudioAppPublicInfoViewModel(args);
            if (!await publishVM.InitAsync(ctoken))
            {
                return new AsyncResult(false, publishVM.ErrorSummary);
            }
            if (!await publishVM.ValidatePublicInfoAsync(ctoken))
            {
                return new AsyncResult(false, publishVM.ErrorSummary);
            }

            AsyncResult<Tuple<bool, bool>> properName = 
                await publishVM.CheckStudioAppNameAsync(forPublish: true, ctoken);

            // Item1 of the name check decides whether the name is acceptable; a failed check or a
            // false Item1 both fail validation.
            if (!properName.Success || !properName.Data.Item1)
            {
                return new AsyncResult(false, publishVM.ErrorSummary);
            }
            // Success carries an empty error string.
            return new AsyncResult(true, "");
        }

        public async Task<AsyncResult<AppPrePublishCheckResult>> PreparePublishAsync(CancellationToken ctoken)
        {
            List<StudioAppDeviceViewModel> needsUpgradeList = new List<StudioAppDeviceViewModel>();
            List<StudioAppDeviceViewModel> needsPublishList = new List<StudioAppDeviceViewModel>();

            // Get previous published channel for given app to compare with prospective.
            DataResult<StudioAppPrePublish> result = 
                await DataBroker.PrepublishAppCheckAsync(Name, DefaultErrorHandler, ctoken);

            if (result.Succeeded)
            {
                StudioAppPrePublish prepublishInfo = result.Data;
                // Device links are resolved only when an upgrade is needed; otherwise both lists
                // stay empty and still yield Success.
                if (prepublishInfo.NeedsUpgrade)
                {
                    HomeApp app = CloudCache.GetHomeApp(Name, AppContext.CurrentUserUsername);
                    if (app == null)
                    {
                        // The message puts a literal "$" before the name because it sits inside an
                        // interpolated string.
                        SetError(new Exception($"App ${Name} not found from HomeMap"));
                        return new AsyncResult<AppPrePublishCheckResult>(
                            new AppPrePublishCheckResult(),
                            AsyncResult.Status.Error,
                            ErrorSummary);
                    }

                    foreach (string linkName in prepublishInfo.BindingsNeedingUpgrade)
                    {
                        // Any binding with no matching device link aborts the whole check with an
                        // error rather than skipping that binding.
                        StudioAppDeviceViewModel linkInfo = GetLinkInfo(app, linkName);
                        if (linkInfo == null)
                        {
                            SetError(new Exception($"SoftDevice for binding '{linkName}' was not found"));
                            return new AsyncResult<AppPrePublishCheckResult>(
                                new AppPrePublishCheckResult(),
                                AsyncResult.Status.Error,
                                ErrorSummary);
                        }
                        needsUpgradeList.Add(linkInfo);
                    }
                    foreach (string linkName in prepublishInfo.BindingsNeedingPublish)
                    {
                        StudioAppDeviceViewModel linkInfo = GetLinkInfo(app, linkName);
                        if (linkInfo == null)
                        {
                            SetError(new Exception($"SoftDevice for binding '{linkName}' was not found"));
                            return new AsyncResult<AppPrePublishCheckResult>(
                                new AppPrePublishCheckResult(),
                                AsyncResult.Status.Error,
                                ErrorSummary
                            );
                        }
                        needsPublishList.Add(linkInfo);
                    }

                }
                return new AsyncResult<AppPrePublishCheckResult>(
                    new AppPrePublishCheckResult(
                        needsUpgradeList,
                        needsPublishList,
                        prepublishInfo.UsesVettingSoftDevice,
                        prepublishInfo.VideoUploadPending
                    ),
                    AsyncResult.Status.Success,
                    "");
            }

            // Cancellation is reported separately from errors so the caller can stay silent.
            if (result.Cancelled)
            {
                return new AsyncResult<AppPrePublishCheckResult>(
                    new AppPrePublishCheckResult(),
                    AsyncResult.Status.Cancel,
                    ErrorSummary);
            }

            return new AsyncResult<AppPrePublishCheckResult>(
                new AppPrePublishCheckResult(),
                AsyncResult.Status.Error,
                ErrorSummary);
        }

        private StudioAppDeviceViewModel GetLinkInfo(HomeApp app, string linkName)
        {
            // SingleOrDefault throws if two links share a name; null means none matched.
            HomeDeviceLink link = app.DeviceLinks.SingleOrDefault(s => s.LinkName == linkName);
            if (link != null)
            {
                return new StudioAppDeviceViewModel(link.SoftDeviceName, link.Icon);
            }
            return null;
        }

        public static string DetermineLatestVersion(IList<StudioAppHistoryViewModel> history)
        {
            // Starts from a default SemVersion, so the result is its string form when no item has
            // a RawVersion. Given "1.2.0" and "1.10.0", this returns "1.10.0" by semantic version
            // comparison, not string order.
            SemVersion latest = new SemVersion();
            foreach (StudioAppHistoryViewModel v in history)
            {
                if (v.RawVersion == null)
                {
                    continue;
                }
                SemVersion subject = new SemVersion(v.RawVersion);
                if (latest.CompareTo(subject) < 0)
                {
                    latest = subject;
                }
            }
            return latest.ToString();
        }

        // -- START DataModel.IDataCollectionChangedHandler --
        public void ItemAdded(HomeApp item, int index) {}

        // If current app is deleted elsewhere, notify listeners of the removal.
        public async void ItemRemoved(HomeApp item, int index)
        {
            using (var xLocked = await eventLock.LockAsync())
            {
                // Removals this instance started itself are not reported through Removed; only a
                // studio app with the current name counts.
                if (!isDeletionOrigin && item.Name == Name && item.IsStudio)
                {
                    // A top-level list deletion event will also trigger us 
                    // to cancel this session.
                    Removed?.Invoke(StudioRemovalReason.Removed);
                }
            }
        }

        /// <summary>
        /// async void, as the handler interface requires, so exceptions here do not reach the
        /// caller.
        /// </summary>
        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            // Don't do anything (e.g. need to invoke new fetch) if event is for a different app.
            if (!StudioUtil.IsStudioAppMatch(Name, newItem, oldItem))
            {
                return;
            }

            // Event handlers share eventLock so a replace, set or remove is handled one at a time;
            // FetchDetailsAsync also takes fetchLock, so an event refetch never interleaves with a
            // refresh.
            using (var xLocked = await eventLock.LockAsync())
            {   // Update name so it is current in instance.
                // The name is updated before the fetch because FetchDetailsAsync looks the app up
                // by Name.
                Name = newItem.Name;
                // eventToken is the token given at construction; events arrive without a token of
                // their own.
                await FetchDetailsAsync(eventToken, force: true);
            }
        }

        public async void CollectionSet(List<HomeApp> items)
        {
            using (var xLocked = await eventLock.LockAsync())
            {
                HomeApp existingApp = (from s in items
                                       where s.Name == Name && s.IsStudio
                                       select s).SingleOrDefault();
                if (existingApp == null)
                {
                    // No studio app with this exact name is left in the new list, so a rename
                    // cannot be told apart from a delete; both report RemovedOrRenamed and skip
                    // the refetch.
                    Removed?.Invoke(StudioRemovalReason.RemovedOrRenamed);
                    return;
                }
                await FetchDetailsAsync(eventToken, force: true);
            }
        }
        // -- END DataModel.IDataCollectionChangedHandler --

        // -- START IAppPublicInfoClient --
        public async Task<DataResult<StudioAppDetail>> GetStudioAppDetailAsync(
            string name,
            CancellationToken ctoken)
        {
            return await DataBroker.GetStudioAppDetailAsync(name, DefaultErrorHandler, ctoken, false);
        }

        public Task<HomeApp> GetHomeAppAsync(
            string name,
            string username)
        {
            HomeApp theApp = CloudCache.GetHomeApp(name, username);
            return Task.FromResult(theApp);
        }

        // Uploads app preview image.
        public async Task<DataResult<Blob>> UploadImageAsync(Stream image, CancellationToken ctoken)
        {
            return await DataBroker.UploadImageAsync(image, DefaultErrorHandler, ctoken);
        }

        public async Task<DataResult<Blob>> UploadBlobAsync(Stream file, CancellationToken ctoken)
        {
            return await DataBroker.UploadBlobAsync(file, DefaultErrorHandler, ctoken);
        }

        public async Task<DataResult<StudioResponse>> SaveAppPublicInfoAsync(
            string name,
            StudioAppPublicInfo publicInfo,
            CancellationToken ctoken)
        {
            return await DataBroker.SaveAppPublicInfoAsync(
                name,
                publicInfo,
                DefaultErrorHandler,
                ctoken);
        }
        // -- END IAppPublicInfoClient --
    }
}
