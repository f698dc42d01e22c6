/*
 * Shows a scrollable activity list and an alert list for one of three stream kinds, with
 * pull-to-refresh and paging as the user scrolls. NewInstance stores the kind and names in the
 * arguments, and OnCreate reads them back to pick the view model. If that view model is not yet
 * initialized, OnResume runs InitViewModel, which initializes it, clears the alert count for the
 * feed and starts observing, then calls CreateView. When the view is recreated later with an
 * initialized model, OnCreateView calls CreateView itself and resumes observing. OnDestroyView
 * stops observing, and the alert switch decides which list's item count drives visibility.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Model;
using Talratix.ViewModel;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using GalaSoft.MvvmLight.Helpers;
using Square.OkHttp3;

using Net = System.Net;
using Serilog;
using static Talratix.ViewModel.ActivityProvider;
using Com.Bumptech.Glide.Load;

namespace Talratix.Droid.Fragments.Common
{
	partial class ActivityFragment : BaseFragment, SwipeRefreshLayout.IOnRefreshListener
	{
		public const string TAG = nameof(ActivityFragment);

		public const string ActivityTypeKey = "ActivityType";
		public const string DeviceNameKey = "DeviceName";
		public const string AppNameKey = "AppName";
		public const string OwnerNameKey = "OwnerName";

		/// <summary>
		/// Values are stored as ints in the arguments bundle, and none is zero, so a missing key
		/// read back as zero matches no kind.
		/// </summary>
		public enum ActivityType
		{
			Feed = 1,
			AppStream = 2,
			DeviceStream = 3,
		}

		ActivityType _activityType;
		string _deviceName;
		string _appName;
		string _ownerName;

		ActivityProvider _viewModel;
		SwipeRefreshLayout _refreshLayout;
		Switch _alertSwitch;
		RecyclerView _activityRecyclerView;
		RecyclerView _alertRecyclerView;
		EmptyStateView _noActivityView;

		/// <summary>
		/// Device and app names default to empty, and each is read back only for the stream kind
		/// that uses it.
		/// </summary>
		public static ActivityFragment NewInstance(ActivityType type, string ownerName, string deviceName = "", string appName = "")
		{
			var fragment = new ActivityFragment();
			var bundle = new Bundle();
			bundle.PutInt(ActivityTypeKey, (int)type);
			bundle.PutString(DeviceNameKey, deviceName);
			bundle.PutString(AppNameKey, appName);
			bundle.PutString(OwnerNameKey, ownerName);
			fragment.Arguments = bundle;
			return fragment;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// An argument value outside 1 to 3 reaches the default branch and leaves _viewModel
			// null.
			_activityType = (ActivityType)Arguments.GetInt(ActivityTypeKey);
			_ownerName = Arguments.GetString(OwnerNameKey);
			switch (_activityType)
			{
				case ActivityType.Feed:
					_viewModel = new ActivityProviderViewModel();
					break;
				case ActivityType.AppStream:
					_appName = Arguments.GetString(AppNameKey);
					_viewModel = new AppActivityViewModel(_appName, _ownerName);
					break;
				case ActivityType.DeviceStream:
					_deviceName = Arguments.GetString(DeviceNameKey);
					_viewModel = new DeviceActivityViewModel(_deviceName, _ownerName);
					break;
				default:
					break;
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = WrapView(inflater, container, Resource.Layout.activity_fragment);

			// On first creation the model is not yet initialized, so view building waits for
			// BeginLoadingAsync, which OnResume starts.
			if (IsViewModelInitialized(_viewModel))
			{
				CreateView(view);
				_viewModel.StartObservingAsync(CancellationToken).FireAndForget();
			}

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();

			if (!IsViewModelInitialized(_viewModel))
			{
				BeginLoadingAsync().FireAndForget();
			}
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();

			if (IsViewModelInitialized(_viewModel))
			{
				// For the feed, leaving the screen also clears the alert count, matching the clear
				// done during initialization.
				if (_activityType == ActivityType.Feed)
				{
					(_viewModel as ActivityProviderViewModel).ClearAlertCount(CancellationToken).FireAndForget();
				}
				_viewModel.StopObservingAsync(CancellationToken).FireAndForget();
			}
		}

		/// <summary>
		/// Refreshes only the list the alert switch currently shows, then calls CreateView and
		/// stops the refresh spinner once the await finishes.
		/// </summary>
		public async void OnRefresh()
		{
			if (_alertSwitch.Checked)
			{
				await _viewModel.RefreshAlertsAsync(CancellationToken, true);
			}
			else
			{
				await _viewModel.RefreshActivitiesAsync(CancellationToken, true);
			}
			CreateView(View);
			_refreshLayout.Refreshing = false;
		}

		async Task BeginLoadingAsync()
		{
			if (await InitializeFragmentWithTaskAsync(InitViewModel()))
			{
				CreateView(View);
			}
		}

		/// <summary>
		/// Steps run in order and stop at the first failure, which is reported through SetError
		/// with the view model's error summary. It returns true only when both initialization and
		/// observing succeed.
		/// </summary>
		async Task<bool> InitViewModel()
		{
			if (!await _viewModel.InitAsync(CancellationToken))
			{
				SetError(_viewModel.ErrorSummary, null, Resource.String.retrieving_params_error_message);
				return false;
			}

			if (_activityType == ActivityType.Feed)
			{
				await (_viewModel as ActivityProviderViewModel).ClearAlertCount(CancellationToken);
			}

			if (!await _viewModel.StartObservingAsync(CancellationToken))
			{
				SetError(_viewModel.ErrorSummary, null, Resource.String.retrieving_params_error_message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Headers and activity items share one item layout, so each branch sets the visibility of
		/// both the header text and the item layout, because a recycled holder may still show the
		/// other kind. Items of any other view model type are left untouched.
		/// </summary>
		protected void BindViewHolder(GalaSoft.MvvmLight.Helpers.CachingViewHolder holder, BaseViewModel vm, int position)
		{
			if (vm is ActivityHeaderViewModel)
			{
				var header = vm as ActivityHeaderViewModel;
				var headerText = holder.FindCachedViewById<TextView>(Resource.Id.header_text);
				var itemRelativeLayout = holder.FindCachedViewById<RelativeLayout>(Resource.Id.item_relative_layout);

				headerText.Text = header.Title;
				itemRelativeLayout.Visibility = ViewStates.Gone;
				headerText.Visibility = ViewStates.Visible;
			}
			else if (vm is ActivityViewModel)
			{
				var activity = vm as ActivityViewModel;
				var itemRelativeLayout = holder.FindCachedViewById<RelativeLayout>(Resource.Id.item_relative_layout);
				var headerText = holder.FindCachedViewById<TextView>(Resource.Id.header_text);
				itemRelativeLayout.Visibility = ViewStates.Visible;
				headerText.Visibility = ViewStates.Gone;

				var alertText = holder.FindCachedViewById<TextView>(Resource.Id.alert_text);
				alertText.Visibility = activity.Activity.Alert ? ViewStates.Visible : ViewStates.Gone;

				var titleText = holder.FindCachedViewById<TextView>(Resource.Id.title_text);
				if (alertText.Visibility == ViewStates.Visible)
				{
					//we need to set a padding in the title text, but only if there's an alert icon
					alertText.Measure(0, 0);
					// Measuring with a zero spec lets the label report its natural width even
					// before layout. The indent is both margins plus that width, so margins of 8
					// and 4 around a 24-pixel label give 36 pixels.
					int widthInPixels = ((ViewGroup.MarginLayoutParams)alertText.LayoutParameters).MarginStart + ((ViewGroup.MarginLayoutParams)alertText.LayoutParameters).MarginEnd + alertText.MeasuredWidth;
					titleText.TextFormatted = Talratix.Droid.Utils.UiUtil.CreateIndentedText(activity.Title, widthInPixels, 0);
				}
				else
				{
					titleText.Text = activity.Title;
				}

				var descriptionText = holder.FindCachedViewById<TextView>(Resource.Id.description_text);
				descriptionText.Text = activity.Body;

				var dateText = holder.FindCachedViewById<TextView>(Resource.Id.date_text);
				dateText.Text = activity.Timestamp;

				var iconImage = holder.FindCachedViewById<ImageView>(Resource.Id.stream_icon);
				BindingHelpers.ApplyIconUrl(Context, iconImage, activity.IconUrl, null, 0);
			}
		}
		/// <summary>
		/// Clears the previous bindings first so that only the selected list's count drives
		/// visibility. A count of zero hides that list and shows the empty state view, and the
		/// other list is hidden directly.
		/// </summary>
		private void AlertSwitchClicked(object sender, EventArgs e)
		{
			if (_alertSwitch.Checked)
			{
				Bindings.Clear();
				Bindings.Add(new Binding<int, ViewStates>(_viewModel, () => _viewModel.AlertFeed.Count, _alertRecyclerView, () => _alertRecyclerView.Visibility, BindingMode.OneWay, 0, 0).ConvertSourceToTarget((o) => o == 0 ? ViewStates.Gone : ViewStates.Visible));
				Bindings.Add(new Binding<int, ViewStates>(_viewModel, () => _viewModel.AlertFeed.Count, _noActivityView, () => _noActivityView.Visibility, BindingMode.OneWay, 0, 0).ConvertSourceToTarget((o) => o == 0 ? ViewStates.Visible : ViewStates.Gone));
				_activityRecyclerView.Visibility = ViewStates.Gone;
			}
			else
			{
				Bindings.Clear();
				Bindings.Add(new Binding<int, ViewStates>(_viewModel, () => _viewModel.ActivityFeed.Count, _activityRecyclerView, () => _activityRecyclerView.Visibility, BindingMode.OneWay, 0, 0).ConvertSourceToTarget((o) => o == 0 ? ViewStates.Gone : ViewStates.Visible));
				Bindings.Add(new Binding<int, ViewStates>(_viewModel, () => _viewModel.ActivityFeed.Count, _noActivityView, () => _noActivityView.Visibility, BindingMode.OneWay, 0, 0).ConvertSourceToTarget((o) => o == 0 ? ViewStates.Visible : ViewStates.Gone));
				_alertRecyclerView.Visibility = ViewStates.Gone;
			}
		}

		private void AddAlertEndlessScrollListener()
		{
			// Near the end of the alert list, the next page of alerts is fetched and the adapter
			// notified; the null-conditionals skip the notify if the recycler view or adapter is
			// gone by then.
			var endlessscroll = new LinearLayoutEndlessRecyclerViewScrollListener(_alertRecyclerView.GetLayoutManager() as LinearLayoutManager,
			  async () =>
			  {
				  if (_viewModel != null)
				  {
					  await _viewModel.FetchMoreAlertsAsync(CancellationToken);
				  }
				  _alertRecyclerView?.GetAdapter()?.NotifyDataSetChanged();
			  });

			_alertRecyclerView.AddOnScrollListener(endlessscroll);
		}

		private void AddActivityEndlessScrollListener()
		{
			// Same paging as the alert list, but it fetches more activities for the activity list.
			var endlessscroll = new LinearLayoutEndlessRecyclerViewScrollListener(_activityRecyclerView.GetLayoutManager() as LinearLayoutManager,
			  async () =>
			  {
				  if (_viewModel != null)
				  {
					  await _viewModel.FetchMoreActivitiesAsync(CancellationToken);
				  }
				  _activityRecyclerView?.GetAdapter()?.NotifyDataSetChanged();
			  });

			_activityRecyclerView.AddOnScrollListener(endlessscroll);
		}
	}
}
