/*
 * Gathers the signed-in user's studio profile page. It shows a preview of their reviews through
 * the PostListViewModel base, four badges with icons and subtitles, publish and add counts, and
 * per-app and per-device stats. A refresh fetches the posts, then the public profile, the badge
 * icon map and the studio stats, in that order. It stops with false at the first failure and
 * leaves the remaining properties as they were. A change notification for all properties is raised
 * only after every step succeeds.
 */
using Talratix.Cloud;
using static Talratix.DataModel;
using Talratix.Message;
using Talratix.Model;
using Talratix.Droid;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Talratix.ViewModel
{
    internal class StatsViewModel : PostListViewModel, IStatsProvider
    {
        public bool HasCreatorBadge { get; private set; }

        public string CreatorBadgeIcon { get; private set; }

        public string CreatorSubTitle { get; private set; }

        public bool HasMakerBadge { get; private set; }

        public string MakerBadgeIcon { get; private set; }

        public string MakerSubTitle { get; private set; }

        public bool HasEarlyAccessBadge { get; private set; }

        public string EarlyAccessBadgeIcon { get; private set; }

        public string EarlyAccessSubTitle { get; private set; }

        public bool HasInnovatorBadge { get; private set; }

        public string InnovatorBadgeIcon { get; private set; }

        public string InnovatorSubTitle { get; private set; }

        public ObservableCollection<StudioAppStatsViewModel> AppStats { get; } =
            new ObservableCollection<StudioAppStatsViewModel>();

        public ObservableCollection<StudioDeviceStatsViewModel> DeviceStats { get; } =
            new ObservableCollection<StudioDeviceStatsViewModel>();

        public long AppAddCount { get; private set; }
        public long DeviceAddCount { get; private set; }
        public long PublishedAppCount { get; private set; }
        public long PublishedDeviceCount { get; private set; }
        public long MakerWantedFulfilledCount { get; private set; }
        public long AppsPublishedForDevicesCount { get; private set; }

        /// <summary>
        /// True when at least one app or one device has been published.
        /// </summary>
        public bool HasPublished => PublishedAppCount > 0 || PublishedDeviceCount > 0;

        public UserPublicInfo UserProfile { get; private set; }

        public override string PostListType => TYPE_USER_REVIEWS;

        /// <summary>
        /// Number of newest reviews kept for the preview; the full count is still reported to the
        /// list.
        /// </summary>
        private const int REVIEWS_PREVIEW_COUNT = 3;

        protected override bool ShouldShowDefInfo => true;

        /// <summary>
        /// Keys into the badge icon map, one for each badge shown.
        /// </summary>
        private const string CreatorKey = "Creator";
        private const string MakerKey = "Maker";
        private const string InnovationCircleKey = "Innovation Circle";
        private const string EarlyAccessKey = "Early Access";

        public StatsViewModel() : base(0) { }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await RefreshInternalAsync(cancellationToken, false);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            if (!await FetchPostsAsync(cancellationToken, force))
            {
                return false;
            }

            return await RefreshStats(cancellationToken, force);
        }

        /// <summary>
        /// The profile and icon map are fetched before any badge field is set. Each badge takes its
        /// active icon when the user holds it and its default icon otherwise. The studio stats
        /// request is awaited at once, so the three calls run one after another.
        /// </summary>
        public async Task<bool> RefreshStats(CancellationToken cancellationToken, bool force)
        {
            var userName = AppContext.LocalDataModel.Session.Username;
            var userProfileAsyncTask = await DataBroker.UsersGetUserPublicInfoAsync(userName,
                    null, DefaultErrorHandler, cancellationToken, force);

            if (!userProfileAsyncTask.Succeeded)
            {
                return false;
            }
            UserProfile = userProfileAsyncTask.Data;

            var iconMapResult = await DataBroker.PopulateIconMapAsync(DefaultErrorHandler, cancellationToken);

            if (!iconMapResult.Succeeded)
            {
                return false;
            }

            var badgeIcons = CloudCache.GetBadgeIcons();

            HasCreatorBadge = UserProfile.IsCreator;
            CreatorSubTitle = GetBadgeSubtitle(UserProfile.IsCreator, UserProfile.CreatorTimestamp);
            CreatorBadgeIcon = UserProfile.IsCreator ? badgeIcons[CreatorKey].ActiveIcon : badgeIcons[CreatorKey].DefaultIcon;

            HasMakerBadge = UserProfile.IsMaker;
            MakerSubTitle = GetBadgeSubtitle(UserProfile.IsMaker, UserProfile.MakerTimestamp);
            MakerBadgeIcon = UserProfile.IsMaker ? badgeIcons[MakerKey].ActiveIcon : badgeIcons[MakerKey].DefaultIcon;

            HasEarlyAccessBadge = UserProfile.IsEarlyAccess;
            EarlyAccessSubTitle = GetBadgeSubtitle(UserProfile.IsEarlyAccess, UserProfile.EarlyAccessTimestamp);
            EarlyAccessBadgeIcon = UserProfile.IsEarlyAccess ? badgeIcons[EarlyAccessKey].ActiveIcon : badgeIcons[EarlyAccessKey].DefaultIcon;

            HasInnovatorBadge = UserProfile.IsInnovator;
            InnovatorSubTitle = GetBadgeSubtitle(UserProfile.IsInnovator, UserProfile.InnovatorTimestamp);
            InnovatorBadgeIcon = UserProfile.IsInnovator ? badgeIcons[InnovationCircleKey].ActiveIcon : badgeIcons[InnovationCircleKey].DefaultIcon;

            var studioStatsAsyncTask = DataBroker.GetStudioStatsAsync(DefaultErrorHandler, cancellationToken);
            var studioStatsTaskResult = await studioStatsAsyncTask;

            if (!studioStatsTaskResult.Succeeded)
            {
                return false;
            }

            var studioStats = studioStatsTaskResult.Data;

            AppAddCount = studioStats.AppAddCount;
            DeviceAddCount = studioStats.DeviceAddCount;
            PublishedAppCount = studioStats.AppPublishedCount;
            PublishedDeviceCount = studioStats.DevicePublishedCount;
            MakerWantedFulfilledCount = studioStats.DeviceWantedFulfilledCount;
            AppsPublishedForDevicesCount = studioStats.AppsPublishedForDevicesCount;

            // Both stats lists are rebuilt from fresh view models in name order on every
            // successful refresh.
            var sortedAppStats = studioStats.AppStats.OrderBy(a => a.Name);
            AppStats.Clear();
            foreach (var appStat in sortedAppStats)
            {
                var appStatVM = new StudioAppStatsViewModel(appStat);
                AppStats.Add(appStatVM);
            }

            var sortedDeviceStats = studioStats.DeviceStats.OrderBy(d => d.Name);
            DeviceStats.Clear();
            foreach (var deviceStat in sortedDeviceStats)
            {
                var deviceStatVM = new StudioDeviceStatsViewModel(deviceStat);
                DeviceStats.Add(deviceStatVM);
            }

            // The properties here are auto-properties with private setters and no notifications of
            // their own. This single call is what lets bound views see the new values.
            OnAllPropertiesChanged();

            return true;
        }

        /// <summary>
        /// Returns an empty string for a missing badge. Otherwise it returns the received-on label
        /// with the timestamp's short date in the current culture.
        /// </summary>
        private static string GetBadgeSubtitle(bool hasBadge, DateTime timestamp)
        {
            return !hasBadge ? "" : I18N.Format(I18N.MspReceivedOnLabel, timestamp.ToShortDateString());
        }

        /// <summary>
        /// This list only shows reviews, so creating a post always throws NotSupportedException.
        /// </summary>
        protected override Post InternalCreatePost(List<Attachment> attachments, string message, string title = null, string category = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A failed fetch yields null. Otherwise the reviews are sorted newest first and cut to at
        /// most three: 5 reviews give the three newest with a total of 5, and 2 reviews give both
        /// with a total of 2.
        /// </summary>
        protected override async Task<PostList> InternalFetchPostsAsync(int? from, CancellationToken token, bool invalidate = false)
        {
            var posts = await DataBroker.GetStudioReviewsAsync(DefaultErrorHandler, token, invalidate);

            if (!posts.Succeeded)
            {
                return null;
            }

            var postList = posts.Data;

            postList.Sort(new PostSortByMostRecent());

            return new PostList(postList.GetRange(0, Math.Min(REVIEWS_PREVIEW_COUNT, postList.Count)), postList.Count);
        }
    }
}
