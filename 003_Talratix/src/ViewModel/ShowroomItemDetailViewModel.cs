/*
 * Backs the detail page of one showroom item. A refresh runs these steps in order: refresh the
 * category icon map, resolve the category icon, build and initialise the author preview, read the
 * bookmark state when a user is logged in, and initialise the post list. The first failing step
 * stops the refresh and returns false. Subclasses supply the item model, the description texts,
 * the content report type and PostListViewModel. While observing, a successful login triggers a
 * refresh so the bookmark state can be read for the new user.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using Nito.AsyncEx;

namespace Talratix.ViewModel
{
    abstract class ShowroomItemDetailViewModel : ConnectedViewModel, IContentReporter
    {
        protected const int REVIEW_PREVIEW_COUNT = 5;

        protected UserMisc UserMisc;
        protected string fetchName;

        protected abstract ShowroomItemDetail ItemModel { get; }

        public string FetchTag { get; protected set; }
        public string Title { get { return ItemModel?.Name; } }
        public string Tag { get { return ItemModel?.Tag; } }
        public string ShortDescription { get { return ItemModel?.ShortDescription; } }
        public string IconUri { get { return ItemModel?.IconURI; } }
        public string CoverImageURI { get { return ItemModel?.CoverImageURI; } }
        public UserPreviewViewModel Author { get; private set; }
        public long NumApps { get { return ItemModel?.AppCount ?? 0; } }
        /// <summary>
        /// Example: 1 app gives the single-user text. 25000 apps gives the many-users text with 25,
        /// because integer division by 1000 is used. Exactly 10000 apps still falls through to the
        /// multi-users text.
        /// </summary>
        public string NumAppsDisplayValue
        {
            get
            {
                if (NumApps == 1)
                    return I18N.String(I18N.ShwDetailSingleUserCount);
                if (NumApps > 10000)
                    return I18N.Format(I18N.ShwDetailManyUsersCount, NumApps / 1000);
                return I18N.Format(I18N.ShwDetailMultiUsersCount, NumApps);
            }
        }

        public bool IsFavorite { get; set; }
        public string Category { get { return ItemModel?.Category; } }
        public string CategoryIcon { get; private set; }
        /// <summary>
        /// When ItemModel is null the whole chain is null, and the lifted comparison null &gt; 1 is
        /// false.
        /// </summary>
        public bool HasVersionHistory { get { return ItemModel?.VersionHistory.Count > 1; } }
        public ObservableCollection<ShowroomVersionSummaryViewModel> VersionHistory { get; protected set; }
        public abstract string Description { get; }
        public abstract string WhatsNew { get; }

        /// <summary>
        /// Derived from the runtime subclass. Any subclass other than the app and device detail
        /// view models reports MakerWanted.
        /// </summary>
        public ShowroomItemType ItemType
        {
            get
            {
                if (this is ShowroomAppDetailViewModel)
                    return ShowroomItemType.App;
                if (this is ShowroomDeviceDetailViewModel)
                    return ShowroomItemType.Device;
                return ShowroomItemType.MakerWanted;
            }
        }

        /// <summary>
        /// Builds a new collection on every read, so callers see a snapshot rather than a live view
        /// of the model.
        /// </summary>
        public ObservableCollection<string> ImageUrlArray { get { return new ObservableCollection<string>(ItemModel?.ImageURIs); } }
        public ObservableCollection<string> VideoUrlArray { get { return new ObservableCollection<string>(ItemModel?.VideoURIs); } }

        /// <summary>
        /// Counts only images and ignores videos. It rebuilds the image collection each time it is
        /// read.
        /// </summary>
        public bool HasMedia { get { return ImageUrlArray.Count > 0; } }

        public PostListViewModel PostListViewModel { get; protected set; }

        /// <summary>
        /// First-time initialisation is a forced refresh, so the icon map is fetched before the
        /// category icon is looked up.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await RefreshInternalAsync(cancellationToken, true).ConfigureAwait(false);
        }

        private async Task<bool> FetchIconMap(bool force, CancellationToken cancellationToken)
        {
            var result = await DataBroker.PopulateIconMapAsync(DefaultErrorHandler, cancellationToken, force).ConfigureAwait(false);
            return result.Succeeded;
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            // A forced refresh fetches the icon map but passes false, so the map is not re-fetched
            // unless the category lookup below misses.
            if (force)
            {
                // fetch the latest icon maps
                if (!await FetchIconMap(false, cancellationToken).ConfigureAwait(false))
                    return false;
            }

            // fetch category icon
            if (!string.IsNullOrEmpty(Category))
            {
                var iconMap = ItemType == ShowroomItemType.App
                    ? AppContext.DataModel.GetAppCategoryIcons()
                    : AppContext.DataModel.GetDeviceCategoryIcons();

                // if the category isn't known by the current icon map maybe the icon map is out of date?
                if (!iconMap.ContainsKey(Category))
                {
                    // force-fetch the latest icon map and try again
                    if (!await FetchIconMap(true, cancellationToken).ConfigureAwait(false))
                        return false;

                    iconMap = ItemType == ShowroomItemType.App
                        ? AppContext.DataModel.GetAppCategoryIcons()
                        : AppContext.DataModel.GetDeviceCategoryIcons();
                }

                CategoryIcon = iconMap[Category].DefaultIcon;
            }

            // Without an author the refresh fails before the bookmark state or the posts are
            // loaded.
            if (ItemModel?.Author == null)
                return false;

            Author = new UserPreviewViewModel(ItemModel.Author);
            if (!await Author.InitAsync(cancellationToken).ConfigureAwait(false))
                return false;

            // if user is logged in, determine if this item is bookmarked
            if (AppContext.UserLoggedIn)
            {
                // UserMisc is cached after its first successful fetch. Later refreshes reuse it,
                // so the bookmark state comes from that cached copy.
                if (UserMisc == null)
                {
                    var result = await DataBroker.GetUserMiscAsync(DefaultErrorHandler, cancellationToken).ConfigureAwait(false);
                    if (!result.Succeeded)
                    {
                        ErrorSummary = I18N.String(I18N.ShwUserMiscFetchFailedError);
                        return false;
                    }

                    UserMisc = result.Data;
                }

                IsFavorite = UserMisc.IsShowroomItemBookmarked(Title);
            }

            // Subclasses must assign PostListViewModel before a refresh reaches this line, because
            // it is dereferenced without a null check.
            return await PostListViewModel.InitAsync(cancellationToken).ConfigureAwait(false);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            // Pairs with the Unsubscribe in StopObservingInternalAsync, so login refreshes only
            // happen while the page is observing.
            LoginSuccessfulMessage.Subscribe(HandleLoginMessage);
            return base.StartObservingInternalAsync(cancellationToken);
        }

        /// <summary>
        /// Makes refreshes triggered by login messages run one at a time, even if several messages
        /// arrive close together.
        /// </summary>
        private AsyncLock RefreshLock  = new AsyncLock();
        /// <summary>
        /// Runs as a message callback, so nothing awaits it. It refreshes with EventToken rather
        /// than a caller's token.
        /// </summary>
        private async void HandleLoginMessage(LoginSuccessfulMessage obj)
        {
            using (await RefreshLock.LockAsync())
            {
                await RefreshAsync(EventToken);
            }
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            LoginSuccessfulMessage.Unsubscribe(HandleLoginMessage);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        /// <summary>
        /// The flag flips only when the server call succeeds. The change notification is raised
        /// either way, so the view re-reads the current value.
        /// </summary>
        public async Task ToggleBookmarkAsync(CancellationToken ctoken)
        {
            if (IsFavorite)
            {
                var result = await DataBroker.RemoveBookmarkAsync(DefaultErrorHandler, Title, ItemType, ctoken).ConfigureAwait(false);
                if (result.Succeeded)
                    IsFavorite = !IsFavorite;
            }
            else
            {
                var result = await DataBroker.AddBookmarkAsync(DefaultErrorHandler, Title, ItemType, ctoken).ConfigureAwait(false);
                if (result.Succeeded)
                    IsFavorite = !IsFavorite;
            }

            OnPropertyChanged(nameof(IsFavorite));
        }

        public string ShareUrl
        {
            get { return ItemModel?.ShareLink; }
        }

        /// <summary>
        /// Exposes the last error summary, such as the user-misc fetch failure text, to the content
        /// report flow.
        /// </summary>
        public string ContentReportErrorMessage
        {
            get { return ErrorSummary; }
        }

        protected abstract string ContentReportType { get; }
        public async Task<bool> ReportContentAsync(ContentReportViewModel reportVm, CancellationToken ctoken)
        {
            var result = await DataBroker.ReportContentAsync(
                                             DefaultErrorHandler, reportVm.ContentReport, ctoken).ConfigureAwait(false);
            return result.Succeeded;
        }

        /// <summary>
        /// The report carries the subclass's ContentReportType and the item's Title as its target.
        /// </summary>
        public ContentReportViewModel GenerateContentReportViewModel()
        {
            return new ContentReportViewModel(ContentReportType, Title);
        }
    }
}
