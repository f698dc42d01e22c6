/*
 * Base view model for one showroom card in a list. It exposes the item model's fields and keeps a
 * bookmark flag for the logged-in user. Initialisation reads the bookmark state from the user's
 * misc data when a user is logged in. Toggling a bookmark calls the server and then re-reads that
 * data. When a bookmark ends up removed, the owning ShowroomListViewModel is told so it can drop
 * the card.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    using System;
    using System.Collections.Generic;
    using Talratix.Model;

    abstract class ShowroomItemViewModel : ConnectedViewModel
    {
        protected UserMisc UserMisc;

        /// <summary>
        /// These lists are not filled in this class; RemainingDevicesText reports the count of
        /// RemainingDevices.
        /// </summary>
        public List<ShowroomDeviceLinkItemViewModel> PreviewDevices { get; } = new List<ShowroomDeviceLinkItemViewModel>();
        public List<ShowroomDeviceLinkItemViewModel> RemainingDevices { get; } = new List<ShowroomDeviceLinkItemViewModel>();

        protected abstract ShowroomItem ItemModel { get; }
        public virtual string Title { get { return ItemModel.Name; } }
        public virtual string CoverImageUri { get { return this.ItemModel.CoverImageURI; } }
        public virtual long NumApps { get { return this.ItemModel.AppCount; } }
        public virtual long NumDevices => 0;
        public ShowroomItemType ItemType { get { return this.ItemModel.ItemType; } }
        public virtual string AuthorDisplayName { get { return Util.GetPublicUserDisplayName(this.ItemModel.Author?.FullName, ""); } }
        public string AuthorUsername { get { return this.ItemModel.Author?.Username; } }
        public string ShareLink { get { return this.ItemModel.ShareLink; } }
        public string Tag => ItemModel.Tag;

        /// <summary>
        /// Set by the owning list when the item is added to its cache. It is only read when a
        /// bookmark removal is reported back.
        /// </summary>
        public ShowroomListViewModel ContainingList { private get; set; }

        public virtual string NumAdditionalContributorsString => null;
        public virtual string IconUri => null;
        public string RemainingDevicesText { get { return I18N.Format(I18N.CommonCardAdditionalDevicesLabel, RemainingDevices.Count); } }
        public virtual string ShortDescription { get { return this.ItemModel.ShortDescription; } }

        private bool isBookmarked;
        /// <summary>
        /// The setter is private, so the bookmark state changes only through initialisation or
        /// ToggleBookmarkAsync.
        /// </summary>
        public virtual bool IsBookmarked { get { return this.isBookmarked; } private set { this.isBookmarked = value; OnPropertyChanged("IsBookmarked"); } }
        public virtual string VideoUrl => null;
        public virtual string VideoThumbUrl => null;

        public bool HasVideo => !string.IsNullOrEmpty(VideoUrl);

        /// <summary>
        /// For a logged-out user, initialisation succeeds without touching the bookmark state. A
        /// failed user-misc fetch fails initialisation.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            if (!Talratix.AppContext.UserLoggedIn)
                return true;

            if (this.UserMisc == null)
            {
                var result = await this.DataBroker.GetUserMiscAsync(DefaultErrorHandler, cancellationToken).ConfigureAwait(false);
                if (!result.Succeeded)
                    return false;

                this.UserMisc = result.Data;
            }

            IsBookmarked = this.UserMisc.IsShowroomItemBookmarked(this.Title);
            OnAllPropertiesChanged();
            return true;
        }

        /// <summary>
        /// After a successful add or remove, the state is re-read from user misc instead of being
        /// flipped locally. If the item is no longer bookmarked, the containing list is notified. A
        /// failed call leaves IsBookmarked unchanged.
        /// </summary>
        public async Task ToggleBookmarkAsync(CancellationToken ctoken)
        {
            DataResult<bool> result;
            if (IsBookmarked)
            {
                result = await DataBroker.RemoveBookmarkAsync(DefaultErrorHandler, Title, ItemType, ctoken).ConfigureAwait(false);
            }
            else
            {
                result = await DataBroker.AddBookmarkAsync(DefaultErrorHandler, Title, ItemType, ctoken).ConfigureAwait(false);
            }

            if (result.Succeeded)
            {
                var result2 = await DataBroker.GetUserMiscAsync(DefaultErrorHandler, ctoken, invalidate: false).ConfigureAwait(false);
                if (result2.Succeeded)
                {
                    IsBookmarked = result2.Data.IsShowroomItemBookmarked(Title);
                    if (!IsBookmarked)
                    {
                        ContainingList?.HandleItemBookmarkRemoved(this);
                    }
                }
            }
        }
    }
}
