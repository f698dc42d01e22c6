/*
 * Backs an app's settings screen. It loads the app's detail for a given name and owner, derives
 * owner-only values such as update availability, share count and publish state, and runs the
 * delete flow with its dialog texts. Init and refresh both go through FetchApp, which runs under
 * an async lock and then notifies the view of all properties. While observing, it reacts to the
 * cached home app list: a removal outside a delete raises OnAccessRemoved, and a replace follows a
 * rename and refetches. The deleting flag is the state shared between DeleteAppAsync and the
 * removal handler.
 */
using Talratix;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.SwaggerV2.Client;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Implements the list change handler so the cache can call it back, and the delete interface
    /// so a shared delete flow can call DeleteAppAsync.
    /// </summary>
    class AppDetailSettingsViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>, IDeleteAppInterface
    {
        /// <summary>
        /// Raised when the app turns out to be gone for this user: from FetchApp on a
        /// NotFoundError, or from ItemRemoved when the app leaves the cached list while no delete
        /// is running.
        /// </summary>
        public event AccessRemovedEventHandler OnAccessRemoved;
        /// <summary>
        /// Cached list entry, read from CloudCache after each successful fetch. It is null until
        /// then, and IsOwner and IsPublishedAppDef read it.
        /// </summary>
        HomeApp homeApp;
        HomeAppDetail app;
        public string AppName { get; private set; }
        public string OwnerUsername { get { return App.Owner.Username; } }
        public HomeAppDetail App
        {
            get { return app; }
            set
            {
                // Assigning the same instance again is ignored, so no change notification is
                // raised.
                if (app == value) return;
                app = value;
                if (app != null)
                {
                    // Notifications count as enabled only when both email and mobile alerts are
                    // on, so email on with mobile off gives false. The field is written directly,
                    // and the empty-name notification below covers NotificationsEnabled.
                    notificationsEnabled = app.NotificationSettings.EmailAlerts && App.NotificationSettings.MobileAlerts;
                }
                // An empty property name tells bindings that every property may have changed,
                // which covers all values derived from App.
                OnPropertyChanged("");
            }
        }
        /// <summary>
        /// True when the cached entry's owner matches the signed-in user. It gates the owner-only
        /// values that FetchApp fills in.
        /// </summary>
        public bool IsOwner { get { return homeApp?.Owner.Username == AppContext.CurrentUserUsername; } }
        public bool ShowUpdateItem { get { return IsOwner && UpdateAvailable; } }
        public bool ShowVersionItem { get { return IsOwner && ShowVersion; } }
        string ownerName;
        public string OwnerName { get { return ownerName; } set { ownerName = value; OnPropertyChanged("OwnerName"); } }
        bool notificationsEnabled;
        public bool NotificationsEnabled { get { return notificationsEnabled; } set { notificationsEnabled = value; OnPropertyChanged("NotificationsEnabled"); } }
        /// <summary>
        /// Shown version text with a fixed priority: an available update wins, then a development
        /// version shows the creator label, and otherwise the current version string is shown. For
        /// example, an owner with an update on a development build sees the update text.
        /// </summary>
        public string Version
        {
            get
            {
                if (UpdateAvailable)
                {
                    return I18N.String(I18N.AdsVersionUpdateAvailable);
                }

                if (IsDevelopmentVersion)
                {
                    return I18N.String(I18N.AdsVersionCreatorLabel);
                }

                return App?.CurrentVersion.Version;
            }
        }
        public bool UpdatingApp { get { return updatingApp; } set { updatingApp = value; OnPropertyChanged("UpdatingApp"); } }
        /// <summary>
        /// Besides storing the flag, the setter raises ShowVersion and Version, because both are
        /// computed from UpdateAvailable. The value assigned to ShowVersion is not stored.
        /// </summary>
        public bool UpdateAvailable { get { return updateAvailable; } set { updateAvailable = value; ShowVersion = true; OnPropertyChanged("UpdateAvailable"); OnPropertyChanged("Version"); } }
        /// <summary>
        /// Computed as true only for a production version with no pending update. The setter only
        /// raises the change event.
        /// </summary>
        public bool ShowVersion { get { return IsProductionVersion && !UpdateAvailable; } set { OnPropertyChanged("ShowVersion"); } }
        public bool IsProductionVersion { get; private set; }
        public bool IsDevelopmentVersion { get; private set; }
        public bool IsPublishedAppDef { get; private set; }
        int sharesCount;
        public int SharesCount { get { return sharesCount; } set { sharesCount = value; OnPropertyChanged("SharesCount"); } }
        /// <summary>
        /// True for the owner of a development version whose studio definition is published.
        /// IsPublishedAppDef is only refreshed for owners.
        /// </summary>
        public bool IsStudioDefAndPublished { get { return IsOwner && IsDevelopmentVersion && IsPublishedAppDef; } }

        bool updatingApp = false;
        bool updateAvailable = false;

        /// <summary>
        /// Set while DeleteAppAsync runs, so that ItemRemoved does not report lost access for the
        /// user's own delete. It stays set after a successful delete.
        /// </summary>
        bool deleting = false;
        string ownerUsername;
        /// <summary>
        /// Serializes FetchApp, so overlapping init, refresh and rename-triggered fetches apply
        /// their results one after another.
        /// </summary>
        AsyncLock FetchLock = new AsyncLock();

        /// <summary>
        /// Token given at construction. The collection callbacks receive no token of their own, so
        /// ItemReplaced uses this one for its refetch.
        /// </summary>
        CancellationToken eventToken;

        // delete-specific
        public string DeleteDialogTitle { get { return I18N.Format(I18N.AdsDeleteDialogTitle, App.DisplayName); } }
        /// <summary>
        /// The owner of a non-production version is told the app leaves both home and studio. The
        /// owner of a production version is told it leaves home only, and anyone else that their
        /// access ends.
        /// </summary>
        public string DeleteDialogMessage
        {
            get
            {
                if (IsOwner)
                {
                    if (!IsProductionVersion)
                        return I18N.String(I18N.AdsAppWillBeRemovedFromHomeAndStudio);

                    return I18N.String(I18N.AdsAppWillBeRemovedFromHome);
                }
                else
                {
                    return I18N.String(I18N.AdsYouWillNoLongerHaveAccess);
                }
            }
        }
        public string UnpublishDialogTitle => I18N.String(I18N.AdsCannotRemovedPublishedAppTitle);
        public string UnpublishDialogMessage => I18N.String(I18N.AdsCannotRemovedPublishedAppContent);

        public AppDetailSettingsViewModel(string appName, string ownerName, CancellationToken ctoken)
        {
            AppName = appName;
            // This is the owner's username used for lookups, not the display name kept in
            // OwnerName.
            this.ownerUsername = ownerName;
            eventToken = ctoken;
        }

        async Task<bool> FetchApp(CancellationToken cancellationToken, bool force = false)
        {
            using (await FetchLock.LockAsync())
            {
                // The error callback singles out a NotFoundError: it logs it, raises
                // OnAccessRemoved with owner- or user-specific text, and returns true. Any other
                // error, including non-API exceptions, goes to DefaultErrorHandler.
                var appD = await DataBroker.GetHomeAppDetailAsync(AppName, ownerUsername, (DataErrorArgs err) => {
                    if (err.Ex is ApiException) {
                        ApiException apiEx = (ApiException)err.Ex;
                        string errName = Util.GetErrorName(apiEx);
                        switch (errName) {
                            case "NotFoundError":
                                Util.LogEx(apiEx);
                                OnAccessRemoved?.Invoke(this, new AccessRemovedEventArgs() { Title = I18N.String(I18N.AdpAccessLostTitle),
                                    Message = IsOwner ? I18N.String(I18N.AdpAccessLostOwnerContent) : I18N.String(I18N.AdpAccessLostUserContent)});
                                return true;
                        }
                    }
                    return DefaultErrorHandler.Invoke(err);
                }, cancellationToken, force);
                // On failure no state is changed and the caller gets false.
                if (!appD.Succeeded)
                {
                    return false;
                }

                // App is set first and homeApp next, because IsOwner, used just below, reads
                // homeApp.
                App = appD.Data;
                homeApp = CloudCache.GetHomeApp(AppName, ownerUsername);

                OwnerName = Util.GetPublicUserDisplayName(App.Owner.FullName, "");
                // Update, share and publish data are filled only for the owner. For other users
                // these keep their earlier values, which start as false and zero.
                if (IsOwner)
                {
                    UpdateAvailable = App.AvailableVersion != null;
                    SharesCount = App.Shares.Count;
                    // A missing studio entry counts as unpublished.
                    IsPublishedAppDef = homeApp.Studio?.IsPublished ?? false;
                }
                IsProductionVersion = App.IsProduction;
                IsDevelopmentVersion = App.IsDevelopment;
                // Raised again because the App setter's notification came before the version flags
                // were set.
                OnAllPropertiesChanged();
                return true;
            }
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            if (!await FetchApp(cancellationToken)) return false;
            OnAllPropertiesChanged();
            return true;
        }
        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            // Refresh passes force through to the data broker, while init never forces.
            return await FetchApp(cancellationToken, force);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Registers this object for home app list callbacks. StopObservingInternalAsync
            // unregisters it.
            CloudCache.StartListenHomeAppList(this);
            return base.StartObservingInternalAsync(cancellationToken);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }
        public async Task<AsyncResult> DeleteAppAsync(CancellationToken ctoken, bool useDefaultErrorHandler = true)
        {
            // With no app loaded there is nothing to remove, and the call reports success with an
            // empty message.
            if (AppName == null || App == null)
                return new AsyncResult(true, "");
            
            DataBroker.OnErrorHandler errHandler = null;
            string summary = null;
            // When the caller opts out of the default handler, errors are only logged and their
            // summary is kept for the returned result.
            if (!useDefaultErrorHandler)
            {
                errHandler = (DataErrorArgs args) =>
                {
                    Util.LogEx(args.Ex);
                    Tuple<string, string, string> extractedErr = Util.ExtractError(args.Ex, DefaultErrorSummary);
                    summary = extractedErr.Item1;

                    return true;
                };
            }
            
            try
            {
                // Set before the request, so the list removal it causes is not reported as lost
                // access.
                this.deleting = true;
                var task = await DataBroker.RemoveHomeAppAsync(AppName, ownerUsername, errHandler ?? DefaultErrorHandler, ctoken);
                if (!task.Succeeded)
                {
                    // Reset on failure, so a later removal from elsewhere is reported again.
                    this.deleting = false;
                    return new AsyncResult(false, summary ?? this.ErrorSummary);
                }
                else
                {
                    // The broker's returned data is used as the success flag of the result.
                    return new AsyncResult(task.Data, summary ?? this.ErrorSummary);
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                this.deleting = false;
                return new AsyncResult(false, summary ?? this.ErrorSummary);
            }
        }

        #region IDataCollectionChangedHandler
        public void ItemAdded(HomeApp item, int index)
        {
        }

        public void ItemRemoved(HomeApp item, int index)
        {
            // Matched by name and owner, so an app with the same name but another owner does not
            // trigger this.
            if (item.Name == AppName && item.Owner.Username == ownerUsername && !this.deleting)
            {
                // Uses the same event and texts as the NotFoundError path in FetchApp.
                OnAccessRemoved?.Invoke(this, new AccessRemovedEventArgs()
                {
                    Title = I18N.String(I18N.AdpAccessLostTitle),
                    Message = this.IsOwner ? I18N.String(I18N.AdpAccessLostOwnerContent) : I18N.String(I18N.AdpAccessLostUserContent)
                });
            }
        }

        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            // On a replace of this app, for example after a rename, AppName switches to the new
            // name and the app is refetched with the constructor token. ownerUsername is kept as
            // it was.
            if (oldItem.Name == AppName && oldItem.Owner.Username == ownerUsername)
            {
                AppName = newItem.Name;
                await FetchApp(eventToken);
            }
        }

        public void CollectionSet(List<HomeApp> items)
        {
        }
        #endregion
    }
}
