/*
 * Lists the current user's reviews of their studio apps and soft devices and lets them be filtered
 * by the reviewed item. InternalFetchPostsAsync fetches the reviews and hands them to
 * PopulateUserPostDefDataAsync. That method reads the studio app and device lists from
 * AppContext.DataModel, rebuilds Reviews newest first, builds the filter entries and installs the
 * filter predicate. Changing SelectedFilter, directly or through SetSelectedFilter, reapplies that
 * predicate to Reviews, and InternalCreatePost uses the same selection to choose the target of a
 * new review.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    class MyReviewsViewModel : PostListViewModel
    {
        /// <summary>
        /// One entry of the filter list: the All entry with type None, an unselectable group
        /// header, or an app or device definition named by Text.
        /// </summary>
        internal class SortItemViewModel : BaseViewModel
        {
            public enum ReviewType
            {
                None,
                DApp,
                DeviceDef
            };

            public string Text { get; set; }
            public bool IsSelectable { get; set; }
            public ReviewType Type { get; set; }

            public SortItemViewModel()
            {
            }
        };

        public FilteredList<PostViewModel> Reviews { get; } = new FilteredList<PostViewModel>();

        List<HomeApp> Apps { get; } = new List<HomeApp>();
        List<StudioSoftDevice> Devices { get; } = new List<StudioSoftDevice>();

        SortItemViewModel selectedFilter;

        public ObservableCollection<SortItemViewModel> FilterItems { get; } = new ObservableCollection<SortItemViewModel>();
        public SortItemViewModel SelectedFilter
        {
            get { return selectedFilter; }
            set
            {
                selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
                FilterReviews();
            }
        }

        public override string PostListType => TYPE_USER_REVIEWS;

        public MyReviewsViewModel() : base(0)
        {
        }

        protected override bool ShouldShowDefInfo => true;

        /// <summary>
        /// A new review goes to the studio item chosen in the filter.
        /// </summary>
        protected override Post InternalCreatePost(List<Attachment> attachments, string message, string title = null, string category = null)
        {
            // Only a DApp selection targets an app; every other selection, including the All entry
            // or none, targets a soft device. The target name is the selected entry's text.
            return new Post
            {
                Message = message,
                Type = PostViewModel.REVIEW,
                Title = title,
                Attachments = attachments,
                TargetType = SelectedFilter?.Type == SortItemViewModel.ReviewType.DApp ? PostViewModel.TARGET_TYPE_APP : PostViewModel.TARGET_TYPE_SOFT_DEVICE,
                TargetName = SelectedFilter?.Text,
            };
        }

        protected async override Task<PostList> InternalFetchPostsAsync(int? from, CancellationToken ctoken, bool invalidate = false)
        {
            var res = await DataBroker.GetStudioReviewsAsync(DefaultErrorHandler, ctoken, invalidate);
            if (res.Succeeded)
            {
                await PopulateUserPostDefDataAsync(res.Data, ctoken);
            }
            // A failed fetch yields a list with null posts; the second argument is always null
            // here.
            return new PostList(res.Succeeded ? res.Data : null, null);
        }

        public void SetSelectedFilter(ReviewType type, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Caller types other than APP and DEVICE map to None, which no named entry carries, so
            // nothing is selected. A selection happens only when exactly one entry matches both
            // the type and the name.
            var filterType = SortItemViewModel.ReviewType.None;
            switch (type)
            {
                case ReviewType.APP:
                    filterType = SortItemViewModel.ReviewType.DApp;
                    break;
                case ReviewType.DEVICE:
                    filterType = SortItemViewModel.ReviewType.DeviceDef;
                    break;
            }
            var filters = from f in FilterItems
                          where f.Type == filterType && f.Text == name
                          select f;
            if (filters.Count() == 1)
            {
                SelectedFilter = filters.First();
            }
        }

        void FilterReviews()
        {
            Reviews.ApplyFilter();
        }

        async Task<bool> PopulateUserPostDefDataAsync(List<Post> posts, CancellationToken ctoken)
        {
            if (posts == null)
            {
                return false;
            }

            GetApps();
            GetDevices();

            // FilterItems is rebuilt from scratch. The All entry comes first, then an app header
            // with the app entries, then a device header with the device entries; each group
            // appears only when it has entries.
            FilterItems.Clear();
            FilterItems.Add(new SortItemViewModel()
            {
                Text = I18N.String(I18N.MrpAllFilterLabel),
                IsSelectable = true
            });

            var appReviews = new List<SortItemViewModel>();
            var defReviews = new List<SortItemViewModel>();

            Reviews.Clear();
            // Sorted in place before wrapping, so Reviews holds the posts newest first.
            posts.Sort(new PostSortByMostRecent());
            foreach (var post in posts)
            {
                var postVm = new PostViewModel();
                if (!await postVm.SetPostAsync(post, ctoken, true))
                {
                    // Stops at the first post that cannot be set; Reviews then keeps the posts
                    // added so far, and FilterItems holds only the All entry.
                    return false;
                }

                postVm.ShouldShowDefInfo = true;
                Reviews.Add(postVm);

                // A post whose target name matches a studio app adds one app entry per distinct
                // name; the break stops at the first matching app. The same target name can also
                // match a device below and add a device entry too.
                foreach (var app in Apps)
                {
                    if (app.IsStudio && app.Name == post.TargetName)
                    {
                        var apps = from a in appReviews
                                   where a.Text == app.Name
                                   select a;
                        if (apps.Count() == 0)
                        {
                            appReviews.Add(new SortItemViewModel()
                            {
                                Text = app.Name,
                                IsSelectable = true,
                                Type = SortItemViewModel.ReviewType.DApp
                            });
                        }
                        break;
                    }
                }

                foreach (var device in Devices)
                {
                    if (device.Name == post.TargetName)
                    {
                        var devices = from d in defReviews
                                      where d.Text == device.Name
                                      select d;
                        if (devices.Count() == 0)
                        {
                            defReviews.Add(new SortItemViewModel()
                            {
                                Text = device.Name,
                                IsSelectable = true,
                                Type = SortItemViewModel.ReviewType.DeviceDef
                            });
                        }
                        break;
                    }
                }
            }
            if (appReviews.Count > 0)
            {
                FilterItems.Add(new SortItemViewModel()
                {
                    Text = I18N.String(I18N.MrpAppFilterLabel),
                    IsSelectable = false
                });
                appReviews.ForEach(a => FilterItems.Add(a));
            }
            if (defReviews.Count > 0)
            {
                FilterItems.Add(new SortItemViewModel()
                {
                    Text = I18N.String(I18N.MrpDeviceDefFilterLabel),
                    IsSelectable = false
                });
                defReviews.ForEach(d => FilterItems.Add(d));
            }
            // Selecting the All entry runs ApplyFilter through the setter before the predicate
            // below is assigned.
            SelectedFilter = FilterItems[0];
            // The None type matches every post. Device and soft device reviews match only a
            // DeviceDef entry, and app reviews only a DApp entry, by comparing the entry text with
            // the post's DefName; any other target type is excluded. For example, a DApp entry
            // "Lamp" keeps app reviews whose DefName is "Lamp" and drops all device reviews.
            Reviews.Filter = (post) =>
            {
                if (SelectedFilter == null || SelectedFilter.Type == SortItemViewModel.ReviewType.None)
                {
                    return true;
                }

                if (post.TargetType == "softDevice" || post.TargetType == "device")
                {
                    return SelectedFilter.Type == SortItemViewModel.ReviewType.DeviceDef &&
                        SelectedFilter.Text == post.DefName;
                }
                else if (post.TargetType == "app")
                {
                    return SelectedFilter.Type == SortItemViewModel.ReviewType.DApp &&
                        SelectedFilter.Text == post.DefName;
                }
                DebugAlert.Fail("Something weird happened, this post was neither an app nor SoftDevice review");
                return false;
            };
            return true;
        }

        /// <summary>
        /// Refills Devices from the data model's studio soft device list; it runs on every
        /// populate, so it reflects the model at fetch time.
        /// </summary>
        void GetDevices()
        {
            var dataModel = AppContext.DataModel;
            Devices.Clear();
            foreach (var device in dataModel.GetStudioSoftDeviceList())
            {
                Devices.Add(device);
            }
        }

        void GetApps()
        {
            var dataModel = AppContext.DataModel;
            Apps.Clear();
            foreach (var app in dataModel.GetStudioAppList())
            {
                Apps.Add(app);
            }
        }
    }
}
