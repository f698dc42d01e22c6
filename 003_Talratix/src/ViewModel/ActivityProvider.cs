/*
 * Keeps two observable feeds, one of all activities and one of alerts, filled by fetch methods
 * that subclasses supply and kept current by change notifications from the data model. A full
 * refresh replaces a feed's contents with view models sorted newest first and split into day
 * groups, each led by a header. Single added items are instead slotted into place by AddActivity.
 * One AsyncLock serializes refreshes and paging of both feeds, and while observing, a timer
 * re-raises Timestamp and Title so relative time text stays current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Model;

namespace Talratix.ViewModel
{
	internal abstract class ActivityProvider : ConnectedViewModel
	{
		//=====================================================[ Inner Classes & Delegates ]=====

		private class ActivityDataModelListener : DataModel.IDataCollectionChangedHandler<Activity>
		{
			//---------------------------------------------------------[ Members ]----------------

			public delegate void CollectionSetEventHandler( List<Activity> items );

			public delegate void ItemAddedEventHandler( Activity item, int index );

			public delegate void ItemRemovedEventHandler( Activity item, int index );

			public delegate void ItemReplacedEventHandler( Activity newItem, Activity oldItem, int index );



			/// <summary>
			/// Only OnCollectionSet and OnItemAdded get handlers in the constructor, so removal and
			/// replacement notifications change neither feed.
			/// </summary>
			public event CollectionSetEventHandler OnCollectionSet;
			public event ItemAddedEventHandler OnItemAdded;
			public event ItemRemovedEventHandler OnItemRemoved;
			public event ItemReplacedEventHandler OnItemReplaced;

			//---------------------------------------------------------[ Interface methods ]------

			public void CollectionSet( List<Activity> items )
			{
				// Forwards the data model's callback to whichever handler is attached; with none
				// attached the call does nothing.
				OnCollectionSet?.Invoke( items );
			}

			public void ItemAdded( Activity item, int index )
			{
				OnItemAdded?.Invoke( item, index );
			}

			public void ItemRemoved( Activity item, int index )
			{
				OnItemRemoved?.Invoke( item, index );
			}

			public void ItemReplaced( Activity newItem, Activity oldItem, int index )
			{
				OnItemReplaced?.Invoke( newItem, oldItem, index );
			}
		}


		public delegate Task<int?> FetchMoreItemsDelegate( CancellationToken ctoken );


		//===========================================================[ Members ]==================


		public static readonly int ACTIVITY_FETCH_COUNT = 20;

		/// <summary>
		/// Both feeds mix ActivityHeaderViewModel and ActivityViewModel entries, with each header
		/// directly before the items of its day; AddActivity relies on that layout.
		/// </summary>
		private ObservableCollection<BaseViewModel> mAlertFeed = new ObservableCollection<BaseViewModel>();
		private ObservableCollection<BaseViewModel> mActivityFeed = new ObservableCollection<BaseViewModel>();

		private bool mShowAlertsOnly;
		private long mAlertCount;

		/// <summary>
		/// Both flags start as true, so each feed reads as refreshing until its first refresh
		/// finishes and resets the flag.
		/// </summary>
		private bool refreshingActivity = true;
		private bool refreshingAlerts = true;
		/// <summary>
		/// Activity and alert refreshes and both paging methods share this lock, so only one of
		/// these four runs at a time, even across the two feeds.
		/// </summary>
		private AsyncLock ActivityRefreshLock = new AsyncLock();

		private string mActivityErrorSummary;
		private string mActivityErrorDetails;

		/// <summary>
		/// Created by StartObservingInternalAsync and disposed by StopObservingInternalAsync.
		/// </summary>
		private Timer timer;

		//=========================================================[ Properties ]=================

		public bool ShowAlertsOnly
		{
			get
			{
				return mShowAlertsOnly;
			}
			set
			{
				mShowAlertsOnly = value;
				OnPropertyChanged( nameof( ShowAlertsOnly ) );
			}
		}

		/// <summary>
		/// Incremented by AlertListener_OnItemAdded; every set raises a change notification, even
		/// when the value is unchanged.
		/// </summary>
		public long AlertCount
		{
			get
			{
				return mAlertCount;
			}
			set
			{
				mAlertCount = value;
				OnPropertyChanged( nameof( AlertCount ) );
			}
		}

		public string ActivityErrorSummary
		{
			get
			{
				return mActivityErrorSummary;
			}
			set
			{
				mActivityErrorSummary = value;
				OnPropertyChanged( nameof( ActivityErrorSummary ) );
			}
		}

		public string ActivityErrorDetails
		{
			get
			{
				return mActivityErrorDetails;
			}
			set
			{
				mActivityErrorDetails = value;
				OnPropertyChanged( nameof( ActivityErrorDetails ) );
			}
		}
		/// <summary>
		/// Each read returns a new delegate for RetryRefreshActivities, which reruns both refreshes
		/// without invalidation.
		/// </summary>
		public Action ActivityErrorRetryAction
		{
			get
			{
				return RetryRefreshActivities;
			}
		}

		public ObservableCollection<BaseViewModel> ActivityFeed
		{
			get
			{
				return mActivityFeed;
			}
		}

		public ObservableCollection<BaseViewModel> AlertFeed
		{
			get
			{
				return mAlertFeed;
			}
		}

		public bool RefreshingActivity
		{
			get
			{
				return refreshingActivity;
			}

			set
			{
				refreshingActivity = value; OnPropertyChanged( nameof( RefreshingActivity ) );
			}
		}

		public bool RefreshingAlerts
		{
			get
			{
				return refreshingAlerts;
			}

			set
			{
				refreshingAlerts = value; OnPropertyChanged( nameof( RefreshingAlerts ) );
			}
		}

		/// <summary>
		/// Notifications sent to this listener update ActivityFeed; those sent to AlertListener
		/// update AlertFeed.
		/// </summary>
		protected DataModel.IDataCollectionChangedHandler<Activity> ActivityListener { get; }

		protected DataModel.IDataCollectionChangedHandler<Activity> AlertListener { get; }

		//==============================================================[ Methods ]=============

		public ActivityProvider()
		{
			var activityListener = new ActivityDataModelListener();

			activityListener.OnCollectionSet += ActivityListener_OnCollectionSet;
			activityListener.OnItemAdded += ActivityListener_OnItemAdded;
			ActivityListener = activityListener;

			var alertListener = new ActivityDataModelListener();

			alertListener.OnCollectionSet += AlertListener_OnCollectionSet;
			alertListener.OnItemAdded += AlertListener_OnItemAdded;
			AlertListener = alertListener;
		}

		protected abstract Task<List<Activity>> FetchInitialActivityListAsync( CancellationToken cancellationToken, bool invalidate );
		protected abstract Task<List<Activity>> FetchInitialAlertListAsync( CancellationToken cancellationToken, bool invalidate );

		protected override async Task<bool> RefreshInternalAsync( CancellationToken cancellationToken,
			bool force )
		{
			// Activities finish refreshing before alerts start. Each call takes the shared lock on
			// its own, so other locked work may run between them. The method returns true whatever
			// the two refreshes report.
			await RefreshActivitiesAsync( cancellationToken, force );
			await RefreshAlertsAsync( cancellationToken, force );

			return true;
		}

		private async void RetryRefreshActivities() //async void allowed since only used for event handlers where errors are handled inside
		{
			await RefreshActivitiesAsync( EventToken, false );
			await RefreshAlertsAsync( EventToken, false );
		}

		protected abstract Task<int?> FetchMoreActivitiesInternalAsync( CancellationToken ctoken );
		protected abstract Task<int?> FetchMoreAlertsInternalAsync( CancellationToken ctoken );

		protected override Task<bool> StartObservingInternalAsync( CancellationToken cancellationToken )
		{
			// System.Threading.Timer calls back on a thread-pool thread, first after one interval
			// and then every interval; the feed work is handed to AppContext.Dispatch rather than
			// run there.
			timer = new Timer( ( state ) =>
			{
				AppContext.Dispatch( () =>
				{
					// ToList takes a snapshot, so the loop is not broken if a feed changes while
					// notifications are raised. Headers get the same notifications, so a header's
					// Today or Yesterday text is read again after midnight.
					foreach ( var vm in ActivityFeed.ToList() )
					{
						vm.OnPropertyChanged( "Timestamp" );
						vm.OnPropertyChanged( "Title" );
					}

					foreach ( var vm in AlertFeed.ToList() )
					{
						vm.OnPropertyChanged( "Timestamp" );
						vm.OnPropertyChanged( "Title" );
					}
				} );
			}, null, Constants.TIMESTAMP_UPDATE_INTERVAL_MS, Constants.TIMESTAMP_UPDATE_INTERVAL_MS );

			return Task.FromResult( true );
		}

		protected override Task<bool> StopObservingInternalAsync( bool sessionProxyDisconnection, CancellationToken ctoken )
		{
			// The null check lets stop run before start, or more than once, without error.
			if ( timer != null )
			{
				timer.Dispose();
				timer = null;
			}

			return Task.FromResult( true );
		}

		public async Task<bool> RefreshActivitiesAsync( CancellationToken cancellationToken, bool invalidate = false )
		{
			// Waits until any other refresh or paging on either feed has finished before fetching.
			using ( await ActivityRefreshLock.LockAsync() )
			{
				try
				{
					RefreshingActivity = true;
					// The fetch is awaited inside the lock, so the feed is cleared and refilled
					// only after new data has arrived. A null result leaves the old feed in place
					// and returns false.
					return PopulateActivityList( ActivityFeed, await FetchInitialActivityListAsync( cancellationToken, invalidate ),
						ActivityViewModel.GetSortedList );
				}
				finally
				{
					// Runs even when the fetch throws, so the flag does not stay true after a
					// failure.
					RefreshingActivity = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds a feed from scratch. It wraps each Activity, lets sortFunc order the items and
		/// group them by Date, then writes a header built from the first item's timestamp, followed
		/// by that group's items. For example, three items from today and one from an earlier day
		/// give header, three items, header, one item. When data is null it returns false without
		/// touching the list.
		/// </summary>
		private bool PopulateActivityList( IList<BaseViewModel> list, List<Activity> data, Func<IList<ActivityViewModel>, IEnumerable<IGrouping<string, ActivityViewModel>>> sortFunc )
		{
			if ( data == null )
			{
				return false;
			}

			list.Clear();

			var listOfItems = new List<ActivityViewModel>();
			foreach ( Activity item in data )
			{
				listOfItems.Add( new ActivityViewModel( item ) );
			}

			var groupedItems = sortFunc( listOfItems );

			foreach ( var group in groupedItems )
			{
				//since we're filtering above, we could end up with no feed items for this group
				if ( group.Count() == 0 )
				{
					continue;
				}

				list.Add( new ActivityHeaderViewModel( group.First().Activity.LocalTimestamp ) );
				foreach ( var viewModel in group )
				{
					list.Add( viewModel );
				}
			}

			return true;
		}

		public async Task<bool> RefreshAlertsAsync( CancellationToken cancellationToken, bool invalidate = false )
		{
			using ( await ActivityRefreshLock.LockAsync() )
			{
				try
				{
					RefreshingAlerts = true;
					// GetSortedAlertList also drops items whose Alert flag is false, so AlertFeed
					// holds only alerts even if the fetch returns others.
					return PopulateActivityList( AlertFeed, await FetchInitialAlertListAsync( cancellationToken, invalidate ), ActivityViewModel.GetSortedAlertList );
				}
				finally
				{
					RefreshingAlerts = false;
				}
			}
		}

		//Adds a new item to the feed in the appropriate position. Returns false if the item is a duplicate.
		private bool AddActivity( ObservableCollection<BaseViewModel> list, ActivityViewModel activity, int startIdx )
		{
			// An empty feed needs a header first; startIdx is ignored in this case.
			if ( list.Count == 0 )
			{
				list.Add( new ActivityHeaderViewModel( activity.Activity.LocalTimestamp ) );
				list.Add( activity );
			}
			else
			{
				bool added = false;

				// Scans from startIdx, the index the data model reported, and skips headers. The
				// feed is newest first, so the item goes before the first entry that is older, or
				// that has the same timestamp and a lower Order. If startIdx is at or past the
				// end, the loop does nothing and the item is appended.
				for ( int i = startIdx; i < list.Count; i++ )
				{
					if ( list[ i ] is ActivityHeaderViewModel )
					{
						continue;
					}

					var existing = (ActivityViewModel)list[ i ];

					//Locate position in the feed based on comparing timestamps. The 'order' property is used as a tie breaker for duplicates.
					if ( existing.Activity.LocalTimestamp < activity.Activity.LocalTimestamp )
					{
						// When the older entry opens its day and the dates differ, a header for
						// the new item's day goes just before that entry's header. Example: for
						// feed [Yesterday header, Y1], a today item found at i=1 puts a new header
						// at 0, which pushes the old header to 1. The item is then inserted at 1,
						// giving [Today header, item, Yesterday header, Y1].
						if ( i > 0 && list[ i - 1 ] is ActivityHeaderViewModel && existing.Date != activity.Date )
						{
							list.Insert( i - 1, new ActivityHeaderViewModel( activity.Activity.LocalTimestamp ) );
						}
						list.Insert( i, activity );
						added = true;
						break;
					}
					else if ( existing.Activity.LocalTimestamp == activity.Activity.LocalTimestamp )
					{
						// An equal timestamp means an equal Date, so no header is needed, and a
						// higher Order sorts first. An equal Order marks a duplicate and leaves
						// the feed unchanged; a lower Order keeps scanning.
						if ( existing.Activity.Order < activity.Activity.Order )
						{
							list.Insert( i, activity );
							added = true;
							break;
						}
						else if ( existing.Activity.Order == activity.Activity.Order )
						{
							return false;
						}
					}
				}

				//If not handled yet add to the bottom
				if ( !added )
				{
					int feedCount = list.Count;

					// The last entry is an item, since headers are only written together with an
					// item after them. A new day at the end gets its own header.
					if ( ( (ActivityViewModel)list[ feedCount - 1 ] ).Date != activity.Date )
					{
						list.Add( new ActivityHeaderViewModel( activity.Activity.LocalTimestamp ) );
						list.Add( activity );
					}
					else
					{
						list.Add( activity );
					}
				}
			}

			return true;
		}

		public async Task<int?> FetchMoreActivitiesAsync( CancellationToken ctoken )
		{
			using ( await ActivityRefreshLock.LockAsync() )
			{
				try
				{
					// AlertListener_OnItemAdded reads this flag and does not raise AlertCount for
					// alerts that arrive while paging runs.
					FetchingActivities = true;

					return await FetchMoreActivitiesInternalAsync( ctoken );
				}
				finally
				{
					FetchingActivities = false;
				}
			}
		}

		public async Task<int?> FetchMoreAlertsAsync( CancellationToken ctoken )
		{
			using ( await ActivityRefreshLock.LockAsync() )
			{
				try
				{
					FetchingAlerts = true;
					return await FetchMoreAlertsInternalAsync( ctoken );
				}
				finally
				{
					FetchingAlerts = false;
				}
			}
		}

		/// <summary>
		/// The base version does nothing and reports true. It is called with fetch set to true when
		/// a last-seen activity arrives.
		/// </summary>
		protected virtual Task<bool> UpdateAlertCount( bool fetch, CancellationToken ctoken )
		{
			return Task.FromResult( true );
		}

		private void AlertListener_OnItemAdded( Activity item, int index )
		{
			var activity = new ActivityViewModel( item );

			// Items not flagged Alert are ignored, matching the filter in GetSortedAlertList.
			if ( activity.Activity.Alert )
			{
				//only increment if the item was added and was not a duplicate
				if ( AddActivity( AlertFeed, activity, index ) )
				{
					// Alerts that arrive while either feed is paging are added to the feed but not
					// counted.
					if ( !FetchingActivities && !FetchingAlerts )
					{
						AlertCount++;
					}
				}
			}
		}

		private void AlertListener_OnCollectionSet( List<Activity> items )
		{
			// A null list leaves AlertFeed unchanged; otherwise its contents are replaced with the
			// filtered, grouped alerts.
			PopulateActivityList( AlertFeed, items, ActivityViewModel.GetSortedAlertList );
		}

		/// <summary>
		/// Set only for the duration of FetchMoreActivitiesAsync and FetchMoreAlertsAsync.
		/// </summary>
		private bool FetchingActivities;
		private bool FetchingAlerts;

		private void ActivityListener_OnItemAdded( Activity item, int index )
		{
			// A last-seen activity is not shown. It only starts an alert count update, which is
			// not awaited and is bound to AppContext.LogoutToken.
			if ( item.Type == Activity.Kind.ACTIVITY_LAST_SEEN )
			{
				Extensions.FireAndForget( UpdateAlertCount( true, AppContext.LogoutToken ) );
				return;
			}

			var activity = new ActivityViewModel( item );
			// The result is ignored, so a duplicate is dropped without notice.
			AddActivity( ActivityFeed, activity, index );
		}

		private void ActivityListener_OnCollectionSet( List<Activity> items )
		{
			// A null list leaves ActivityFeed unchanged; otherwise the whole feed is rebuilt,
			// grouped by day.
			PopulateActivityList( ActivityFeed, items, ActivityViewModel.GetSortedList );
		}
	}
}
