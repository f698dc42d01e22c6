/*
 * Abstract view model that lists who an item is shared with and who in the user's circle could
 * still get a share, and issues, resends or revokes shares. Subclasses supply the fetching,
 * issuing and revoking calls plus the revoke texts and MoreInfo. Init, refresh and every
 * action-item change all go through RefreshSharesAsync, which an AsyncLock serializes while it
 * rebuilds Shares, Circles and AvailableShares. Observation registers this instance with
 * CloudCache's action-item list and unregisters it on stop, so cloud-side changes keep the lists
 * current.
 */
using Talratix.Model;
using Nito.AsyncEx.Synchronous;
using Nito.AsyncEx;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Threading;
using System;
using static Talratix.Cloud.DataBroker;
using Serilog;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Every collection-change callback of this handler interface only triggers a full reload of
    /// the shares, whatever item changed.
    /// </summary>
    abstract class BaseSharingViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<ActionItem>
    {
        public bool KeepPermit {
            get { return keepPermit; }
            set {
                keepPermit = value;
                OnPropertyChanged("KeepPermit");
            }
        }
        public bool Loading {
            get { return loading; }
            set {
                loading = value;
                OnPropertyChanged ("Loading");
            }
        }

        public CircleViewModel ShareToCircle {
            get { return _shareToCircle; }
            set {
                _shareToCircle = value;
                OnPropertyChanged ("ShareToCircle");
                // CanShare reads ShareToCircle, so it must be raised here as well or a bound share
                // button would keep a stale enabled state.
                OnPropertyChanged("CanShare");
            }
        }

        public bool CanShare {
            get {
                // True when either a circle member is picked or the typed email is valid and
                // non-empty; either one is enough for IssueShareAsync(CancellationToken) to
                // proceed.
                return ShareToEmail.IsValidAndNotEmpty || ShareToCircle != null;
            }
        }
        private CircleViewModel _shareToCircle;
        protected OnErrorHandler ErrorHandler;
        public ObservableCollection<ShareViewModel> Shares { get; } = new ObservableCollection<ShareViewModel> ();
        public ObservableCollection<CircleViewModel> AvailableShares { get; } = new ObservableCollection<CircleViewModel> ();
        public ObservableCollection<CircleViewModel> Circles { get; } = new ObservableCollection<CircleViewModel> ();

        public string Name { get; }
        public string OwnerName { get; }
        public EmailViewModel ShareToEmail = new EmailViewModel { CurrentUserEmailOkay = false };

        private bool keepPermit = true;
        /// <summary>
        /// Starts true so the view shows loading until the first RefreshSharesAsync finishes and
        /// resets it.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// Serializes RefreshSharesAsync so overlapping refreshes, such as several action-item
        /// events in a row, cannot interleave their clearing and refilling of the collections.
        /// </summary>
        private AsyncLock refreshLock = new AsyncLock();
        protected BaseSharingViewModel(string name, string ownerName, OnErrorHandler errorHandler) : base()
        {
            Name = name;
            OwnerName = ownerName;
            // A null handler falls back to DefaultErrorHandler, so ErrorHandler is never null
            // after construction.
            if (errorHandler == null) {
                ErrorHandler = DefaultErrorHandler;
            } else {
                ErrorHandler = errorHandler;
            }
            // Each change of the email field re-evaluates CanShare.
            ShareToEmail.PropertyChanged += (sender, args) => {
                OnPropertyChanged("CanShare");
            };
        }

        protected async override Task<bool> InitInternalAsync(CancellationToken cancellationToken) {
            var success = await RefreshSharesAsync(cancellationToken);
            // Raised after the refresh so bindings also pick up Name, OwnerName and the other
            // values set before init.
            OnAllPropertiesChanged();
            return success;
        }

        protected async override Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force) {
            return await RefreshSharesAsync(cancellationToken, force);
        }

        public async Task<bool> RefreshSharesAsync(CancellationToken cancellationToken, bool force = false) {
            using(await refreshLock.LockAsync()) {
                try {
                    Loading = true;
                    // Shares is emptied before the fetch, so a failed fetch leaves it empty;
                    // Circles and AvailableShares are only cleared after both calls succeed and
                    // otherwise keep their previous contents.
                    Shares.Clear();
                    var response = await GetSharesInternalAsync(cancellationToken, force);
                    if (!response.Success) {
                        return false;
                    }
                    foreach (var share in response.Data) {
                        Shares.Add(new ShareViewModel(share));
                    }
                    var circleResult = await DataBroker.GetCircleUsersAsync(DefaultErrorHandler, cancellationToken, force);
                    if (!circleResult.Succeeded) {
                        return false;
                    }
                    Circles.Clear();
                    AvailableShares.Clear();
                    foreach (var user in circleResult.Data) {
                        var newCircle = new CircleViewModel(user);
                        // A circle member is offered only if no existing share matches both its
                        // email and its username; two null usernames count as equal. Example: a
                        // member with email a@x and no user, and a share to a@x with no user,
                        // match, so that member stays out of AvailableShares. Every member goes
                        // into Circles regardless, as the same CircleViewModel instance.
                        if (Shares.Where(s => s != null && s.Share.Email == user.Email && s.Share.User?.Username == user.User?.Username).Count() == 0) {
                            AvailableShares.Add(newCircle);
                        }
                        Circles.Add(newCircle);
                    }
                    return true;
                } finally {
                    // Runs on every exit path, including the early false returns and exceptions,
                    // so Loading never stays set.
                    Loading = false;
                }
            }
        }

        protected abstract Task<AsyncResult<List<Share>>> GetSharesInternalAsync(CancellationToken cancellationToken, bool force);
        protected abstract Task<bool> IssueShareInternalAsync(string email, string username, CancellationToken cancellationToken);
        protected abstract Task<bool> RevokeShareInternalAsync(string email, string username, CancellationToken cancellationToken);

        /// <summary>
        /// With a circle, a member without a username is shared to by the member's email; a member
        /// with a username sends that username, along with the caller's email unchanged. Without a
        /// circle, a blank email returns false without calling the subclass.
        /// </summary>
        public async Task<bool> IssueShareAsync(CircleViewModel circle, string email, CancellationToken ctoken) {
            string username = null;
            if (circle != null) {
                if (string.IsNullOrEmpty(circle.User.User?.Username)) {
                    email = circle.User.Email;
                } else {
                    username = circle.User.User.Username;
                }
            } else if (string.IsNullOrWhiteSpace(email)) {
                return false;
            }
            return await IssueShareInternalAsync(email, username, ctoken);
        }
        public async Task<bool> IssueShareAsync(CancellationToken ctoken)
        {
            string username = null;
            string email = null;
            // A picked circle member wins over a typed email; when the member has a username,
            // email stays null so only the username is sent.
            if (ShareToCircle != null)
            {
                if (string.IsNullOrEmpty(ShareToCircle.User.User?.Username)) {
                    email = ShareToCircle.User.Email;
                } else {
                    username = ShareToCircle.User.User.Username;
                }
            }
            else if (ShareToEmail.IsValidAndNotEmpty)
            {
                email = ShareToEmail.Value;
            }
            else
            {
                return false;
            }

            return await IssueShareInternalAsync(email, username, ctoken);
        }

        public async Task<bool> ResendShareAsync(ShareViewModel vm, CancellationToken cancellationToken) {
            // Resending reuses both the stored email and username of the share, unlike issuing and
            // revoking, which send one of them.
            return await IssueShareInternalAsync(vm.Share.Email, vm.Share.User?.Username, cancellationToken);
        }
        public abstract string RevokePermitTitle(ShareViewModel share);
        public abstract string RevokePermitMessage(ShareViewModel share);

        public async Task<bool> RevokeShareAsync(ShareViewModel share, CancellationToken ctoken) {

            string username = null;
            string email = null;

            // Exactly one of username or email is sent; the username is preferred when present.
            if (string.IsNullOrEmpty(share.Share.User?.Username)) {
                email = share.Share.Email;
            } else {
                username = share.Share.User.Username;
            }
            return await RevokeShareInternalAsync(email, username, ctoken);
        }
        public abstract string MoreInfo { get; }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken) {
            // Listening starts before the base observation and stops in
            // StopObservingInternalAsync, so events only arrive while observing.
            CloudCache.StartListenActionItemList(this);
            return base.StartObservingInternalAsync(cancellationToken);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken) {
            CloudCache.StopListenActionItemList(this);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        /// <summary>
        /// Each callback awaits a refresh with EventToken; the refresh lock queues bursts of events
        /// one after another.
        /// </summary>
        public async void ItemAdded(Model.ActionItem item, int index) {
            await RefreshSharesAsync(EventToken);
        }

        public async void ItemRemoved(Model.ActionItem item, int index) {
            await RefreshSharesAsync(EventToken);
        }

        public async void ItemReplaced(Model.ActionItem newItem, Model.ActionItem oldItem, int index) {
            await RefreshSharesAsync(EventToken);
        }

        public async void CollectionSet(List<Model.ActionItem> items) {
            await RefreshSharesAsync(EventToken);
        }
    }
}
