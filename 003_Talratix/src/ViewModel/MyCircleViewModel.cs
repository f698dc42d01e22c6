/*
 * Lists the current user's circle members and keeps that list current. Loading fetches user
 * details, rebuilds MyCircles with one item per member and puts a header at the top when there is
 * at least one member. While observing, a circle update message or any change to the cached action
 * item list triggers a full reload with the token given to the constructor. StartNewInvite
 * prepares an email entry for inviting a new member.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using static Talratix.DataModel;

namespace Talratix.ViewModel
{
	internal class MyCircleViewModel : ConnectedViewModel, IDataCollectionChangedHandler<ActionItem>
	{
		EmailViewModel emailHolder;
		public EmailViewModel EmailHolder { get => emailHolder; set { emailHolder = value; OnPropertyChanged("EmailHolder"); } }
		public bool EnableAddNewCircleMemberEmailContinue => EmailHolder != null && EmailHolder.IsValidAndNotEmpty;

		bool invitingNewUser = false;
		public bool InvitingNewUser { get => invitingNewUser; set { invitingNewUser = value; OnPropertyChanged("InvitingNewUser"); } }

		public ObservableCollection<BaseObservable> MyCircles { get; } = new ObservableCollection<BaseObservable>();

		List<CircleUserDetail> myCircles;
		/// <summary>
		/// Token used for reloads started by messages and cache events, which carry no token of
		/// their own.
		/// </summary>
		CancellationToken eventToken;

		public MyCircleViewModel(CancellationToken ctoken)
		{
			eventToken = ctoken;
		}

		protected async override Task<bool> InitInternalAsync(CancellationToken cancellationToken)
		{
			return await RefreshInternalAsync(cancellationToken, false);
		}

		protected async override Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
		{
			var result = await DataBroker.GetCircleUserDetailsAsync(DefaultErrorHandler, cancellationToken, force);
			if (result.Succeeded)
			{
				myCircles = result.Data.Circle.ToList();
				// Cleared only after a successful fetch, so a failure keeps the previous list
				// shown.
				MyCircles.Clear();
				foreach (var circleUser in myCircles)
				{
					MyCircleListItemViewModel vm = new MyCircleListItemViewModel(circleUser, DefaultErrorHandler);
					MyCircles.Add(vm);
				}

				if (MyCircles.Count > 0)
				{
					// The header is added after the members so it lands at index 0; an empty
					// circle shows no header.
					MyCircles.Insert(0, new MyCircleHeaderViewModel());
				}

				return true;
			}
			return false;
		}

		protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
		{
			CircleUpdatedMessage.Subscribe(OnRefreshMessageRecieved);
			CloudCache.StartListenActionItemList(this);
			return Task.FromResult(true);
		}

		protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
		{
			CircleUpdatedMessage.Unsubscribe(OnRefreshMessageRecieved);
			CloudCache.StopListenActionItemList(this);
			return Task.FromResult(true);
		}

		public void StartNewInvite()
		{
			InvitingNewUser = true;
			EmailHolder = new EmailViewModel();
			EmailHolder.CurrentUserEmailOkay = false;
			// Each change to the email re-raises the continue flag so the button follows the
			// email's validity.
			EmailHolder.PropertyChanged += (sender, args) => OnPropertyChanged("EnableAddNewCircleMemberEmailContinue");
		}

		#region Event Handlers

		async void OnRefreshMessageRecieved(CircleUpdatedMessage obj)
		{
			await InitAsync(eventToken);
		}

		/// <summary>
		/// Every action item change, whatever the item or index, reloads the whole circle list.
		/// </summary>
		public async void ItemAdded(ActionItem item, int index)
		{
			await InitAsync(eventToken);
		}

		public async void ItemRemoved(ActionItem item, int index)
		{
			await InitAsync(eventToken);
		}

		public async void ItemReplaced(ActionItem newItem, ActionItem oldItem, int index)
		{
			await InitAsync(eventToken);
		}

		public async void CollectionSet(List<ActionItem> items)
		{
			await InitAsync(eventToken);
		}

		#endregion
	}
}
