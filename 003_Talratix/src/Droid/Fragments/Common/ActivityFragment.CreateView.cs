using System;

using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using GalaSoft.MvvmLight.Helpers;

using Talratix.Droid.Common;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Common
{
	partial class ActivityFragment
	{
		/// <summary>
		/// Fills the activity and alert lists, each loading more near its end; the alert switch
		/// picks which one shows.
		/// </summary>
		void CreateView(View view)
		{
			_refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swiperefresh);
			_refreshLayout.SetOnRefreshListener(this);
			_alertSwitch = view.FindViewById<Switch>(Resource.Id.alert_switch);
			_activityRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.activity_list);
			_alertRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.alert_list);
			_noActivityView = view.FindViewById<EmptyStateView>(Resource.Id.no_activity_view);

			SetUpList(_activityRecyclerView, _viewModel.ActivityFeed);
			SetUpList(_alertRecyclerView, _viewModel.AlertFeed);
			AddActivityEndlessScrollListener();
			AddAlertEndlessScrollListener();

			_alertSwitch.Click -= AlertSwitchClicked;
			_alertSwitch.Click += AlertSwitchClicked;
			AlertSwitchClicked(_alertSwitch, EventArgs.Empty);
		}

		void SetUpList(RecyclerView recyclerView, System.Collections.Generic.IList<BaseViewModel> feed)
		{
			recyclerView.ClearOnScrollListeners();
			recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
			recyclerView.SetAdapter(new ObservableRecyclerAdapter<BaseViewModel, CachingViewHolder>(feed, BindViewHolder)
				.SetViewHolderFactory((parent, viewType) => new CachingViewHolder(
					LayoutInflater.FromContext(Context).Inflate(Resource.Layout.activity_item, parent, false))));
		}
	}
}
