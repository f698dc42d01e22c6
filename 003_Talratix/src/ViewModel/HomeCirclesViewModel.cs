/*
 * Keeps MyCircles in step with the user's circle details and drives the invite-by-email flow.
 * Init, refresh, start of observing, circle-updated messages and every action-item collection
 * change all end in RefreshCirclesAsync. That method fetches through DataBroker and rebuilds the
 * list only when the data's UpdatedAt differs from the last value applied. Observing subscribes to
 * CircleUpdatedMessage and to the cached action-item list, and stopping removes both
 * subscriptions.
 */
using GalaSoft.MvvmLight.Command;
using Talratix.Cloud;
using static Talratix.DataModel;
using Talratix.Message;
using Talratix.Model;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Talratix.Droid;

namespace Talratix.ViewModel
{
    internal class HomeCirclesViewModel : ConnectedViewModel, IDataCollectionChangedHandler<ActionItem>
    {
        public ObservableCollection<MyCircleListItemViewModel> MyCircles { get; } = new ObservableCollection<MyCircleListItemViewModel>();

        /// <summary>
        /// Starts at -1, so a first fetch that reports any other UpdatedAt rebuilds MyCircles.
        /// </summary>
        private long circlesLastUpdatedAt = -1;

        private EmailViewModel emailHolder;

        public EmailViewModel EmailHolder
        {
            get => emailHolder;
            set { emailHolder = value; OnPropertyChanged(nameof(EmailHolder)); }
        }

        /// <summary>
        /// Re-raised whenever the current EmailHolder reports a property change; StartNewInvite
        /// sets up that wiring.
        /// </summary>
        public bool EnableAddNewCircleMemberEmailContinue => EmailHolder != null && EmailHolder.IsValidAndNotEmpty;

        private bool invitingNewUser;
        public bool InvitingNewUser
        {
            get => invitingNewUser;
            set { invitingNewUser = value; OnPropertyChanged(nameof(InvitingNewUser)); }
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await RefreshInternalAsync(cancellationToken, false);
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await RefreshCirclesAsync(cancellationToken, force);
        }

        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CircleUpdatedMessage.Subscribe(OnRefreshMessageRecieved);
            CloudCache.StartListenActionItemList(this);
            return await RefreshCirclesAsync(cancellationToken);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CircleUpdatedMessage.Unsubscribe(OnRefreshMessageRecieved);
            CloudCache.StopListenActionItemList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Passed to Util.WithoutReentrancyAsync only in the message handler. The action-item
        /// handlers refresh without it.
        /// </summary>
        private readonly ReentrancyGuard circleRefreshGuard = new ReentrancyGuard();
        private List<CircleUserDetail> sortedCircles;

        /// <summary>
        /// A failed fetch returns false and leaves MyCircles as it was. On success the list is
        /// rebuilt only if UpdatedAt changed, and an unchanged timestamp still returns true.
        /// </summary>
        public async Task<bool> RefreshCirclesAsync(CancellationToken cancellationToken, bool force = false)
        {
            var result = await DataBroker.GetCircleUserDetailsAsync(DefaultErrorHandler, cancellationToken, force);
            if (!result.Succeeded)
            {
                return false;
            }

            if (circlesLastUpdatedAt != result.Data.UpdatedAt)
            {
                var circles = result.Data;

                sortedCircles = circles.Circle.ToList();

                circlesLastUpdatedAt = circles.UpdatedAt;

                // sort by createAt for now..
                sortedCircles.Sort((a, b) => a.CreatedAt == b.CreatedAt ? 0 : (a.CreatedAt > b.CreatedAt ? 1 : -1));

                // The list is rebuilt from scratch in oldest-first order (CreatedAt 3 before 5).
                // Each item view model is given the same error handler.
                MyCircles.Clear();
                foreach (var circle in sortedCircles)
                {
                    var circleVM = new MyCircleListItemViewModel(circle, DefaultErrorHandler);
                    MyCircles.Add(circleVM);
                }
            }
            return true;
        }

        /// <summary>
        /// Each call makes a fresh EmailViewModel with CurrentUserEmailOkay false. It forwards that
        /// model's changes so the continue flag is re-evaluated by the view.
        /// </summary>
        public void StartNewInvite()
        {
            InvitingNewUser = true;
            EmailHolder = new EmailViewModel { CurrentUserEmailOkay = false };
            EmailHolder.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(EnableAddNewCircleMemberEmailContinue));
        }

        private async void OnRefreshMessageRecieved(CircleUpdatedMessage obj)
        {
            await Util.WithoutReentrancyAsync(circleRefreshGuard, async () =>
            {
                await RefreshCirclesAsync(EventToken);
            });
        }

        /// <summary>
        /// Any add, remove, replace or reset of action items triggers a refresh with EventToken;
        /// the item and index are not used.
        /// </summary>
        public async void ItemAdded(ActionItem item, int index)
        {
            await RefreshCirclesAsync(EventToken);
        }

        public async void ItemRemoved(ActionItem item, int index)
        {
            await RefreshCirclesAsync(EventToken);
        }

        public async void ItemReplaced(ActionItem newItem, ActionItem oldItem, int index)
        {
            await RefreshCirclesAsync(EventToken);
        }

        public async void CollectionSet(List<ActionItem> items)
        {
            await RefreshCirclesAsync(EventToken);
        }
    }
}
