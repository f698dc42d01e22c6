/*
 * Shows the user's action items from ActionItemListViewModel as a swipe-refreshable list, with a
 * dismiss-all menu action and per-item title, primary, secondary and bin buttons. OnCreate builds
 * the view model. OnCreateView and OnResume build the view at once if the model is already
 * initialized; otherwise OnResume starts BeginLoadingAsync, which builds the view when loading
 * ends. Once observation starts or loading finishes, AcceptItemIfNeeded runs the primary action of
 * the item whose accept token came in the fragment arguments, and clears the token so it is
 * consumed only once. As the navigation helper, the fragment opens detail fragments through
 * FragmentController or shows a feature-unavailable dialog.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Talratix.Cloud;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.AppDetail;
using Talratix.Droid.Fragments.DeviceDetail;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Studio;
using Talratix.Droid.Utils;
using Android.Support.Design.Widget;

namespace Talratix.Droid.Fragments.Home
{
	partial class ActionItemListFragment : BaseHomeChildFragment, SwipeRefreshLayout.IOnRefreshListener, IActionItemNavigationHelper
	{
        public const string TAG = "ActionItemListFragment";
        /// <summary>
        /// Bundle key for the optional accept token that NewInstance stores and AcceptItemIfNeeded
        /// reads and then removes.
        /// </summary>
        const string AcceptTokenKey = "acceptToken";

		ActionItemListViewModel _viewModel;
		SwipeRefreshLayout _refreshLayout;

        /// <summary>
        /// A null token is still put into the bundle; AcceptItemIfNeeded then reads null and does
        /// nothing.
        /// </summary>
        public static ActionItemListFragment NewInstance(string acceptToken = null)
        {
            var args = new Bundle();
            args.PutString(AcceptTokenKey, acceptToken);

            return new ActionItemListFragment
            {
                Arguments = args,
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// The fragment passes itself along with its cancellation token, so the view model is
			// tied to this fragment's lifetime.
			_viewModel = new ActionItemListViewModel(this, CancellationToken);
		}

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = WrapView(inflater, container, Resource.Layout.action_item_list_layout);

            // If the model is not initialized yet, the view is left unbuilt here, and OnResume's
            // BeginLoadingAsync fills it in later.
            if (IsViewModelInitialized(_viewModel))
			{
				CreateView(view);
				// Start observing, but ignore the result.
				_viewModel.StartObservingAsync(CancellationToken).ContinueWith((task) =>
				{
                    // The continuation runs on the UI context through
                    // FromCurrentSynchronizationContext, so snackbars and list access stay on the
                    // main thread. It runs whether observing completed, faulted or was cancelled,
                    // because no continuation options are given.
                    AcceptItemIfNeeded();
				}, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
			}

			return view;
		}

		/// <summary>
		/// The token is removed from Arguments before the first await. OnCreateView and OnResume
		/// can both schedule this method, and the second call then finds no token, so a given token
		/// is acted on at most once.
		/// </summary>
		async void AcceptItemIfNeeded()
		{
			var acceptToken = Arguments?.GetString(AcceptTokenKey);

			if (acceptToken != null)
			{
				Arguments.Remove(AcceptTokenKey);

				// Matches on the item's AcceptToken; if several items share the token, the first
				// in list order is used.
				var aivm = _viewModel.ActionItemList.Where(ai => ai.actionItem.AcceptToken == acceptToken).FirstOrDefault();

                if (aivm == null)
				{
					this.BuildSnackbar(I18N.String(I18N.ActionItemNotFound)).Show();
				}
                else if (aivm.PrimaryAction == null)
				{
					DebugAlert.Fail("Accepting an action item without an accept action: " + aivm.actionItem.Type);
				}
				else
				{
					// Success with Data true means the item is done: the accept text shows and the
					// item is then deleted. Success with Data false shows the text but keeps the
					// item. A failed result shows nothing here.
					var result = await aivm.PrimaryAction.Invoke(CancellationToken);

					if (result.Success)
					{
                        if (aivm.AcceptText != null)
						{
							this.BuildSnackbar(aivm.AcceptText).Show();
						}

						if (result.Data)
						{
							await aivm.DeleteAsync(CancellationToken);
						}
					}
				}
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Set on every resume, so the title comes back after another fragment has changed it.
            ActionBarTitle = I18N.String(I18N.DshNotificationListTitle);

            if (!IsViewModelInitialized(_viewModel))
            {
                BeginLoadingAsync().FireAndForget();
            }
            else
            {
                // Start observing, but ignore the result.
                _viewModel.StartObservingAsync(CancellationToken).ContinueWith((task) =>
                {
                    AcceptItemIfNeeded();
                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        async System.Threading.Tasks.Task BeginLoadingAsync()
        {
            // The view and the NumService calls depend only on InitializeFragmentViewModelAsync
            // returning true; a false result leaves the screen unbuilt.
            if (await InitializeFragmentViewModelAsync(_viewModel))
            {
                // View is null if the view was destroyed while loading ran; in that case the list
                // is not built and no accept is tried, but the NumService calls below still run.
                if (View != null)
                {
                    CreateView(View);
                    AcceptItemIfNeeded();
                }

				NumService.Handle(NewUserMessage.Key.Sharing2, this._viewModel);
				NumService.Handle(NewUserMessage.Key.Sharing3, this._viewModel);
				NumService.Handle(NewUserMessage.Key.Sharing4, this._viewModel);
            }
        }

        /// <summary>
        /// Listeners are new objects on every bind, replacing those from any earlier item bound to
        /// a recycled holder, so clicks always reach the current vm.
        /// </summary>
        private void BindViewHolder(CachingViewHolder holder, ActionItemViewModel vm, int position)
		{
			var iconView = holder.FindCachedViewById<ImageView>(Resource.Id.iconView);
			// Glide's CircleCrop transformation draws the icon as a circle.
			BindingHelpers.ApplyIconUrl(Context, iconView, vm.IconUrl, new Com.Bumptech.Glide.Load.ITransformation[] { new CircleCrop(this.Context) });

			var titleView = holder.FindCachedViewById<TextView>(Resource.Id.titleView);
			titleView.Text = vm.Title;
			titleView.SetOnClickListener(new TitleActionClickListener(vm, CancellationToken));

			holder.FindCachedViewById<TextView>(Resource.Id.timestampView).Text = vm.Timestamp;
			holder.FindCachedViewById<TextView>(Resource.Id.descriptionView).Text = vm.Text;

			var primaryActionView = holder.FindCachedViewById<Button>(Resource.Id.primaryActionView);
			primaryActionView.Text = vm.PrimaryActionText;
			primaryActionView.SetOnClickListener(new PrimaryActionClickListener(this, vm));

			var secondaryActionView = holder.FindCachedViewById<TextView>(Resource.Id.secondaryActionView);
            if (vm.SecondaryActionText != null)
			{
                secondaryActionView.Text = vm.SecondaryActionText;
                secondaryActionView.Visibility = ViewStates.Visible;
                secondaryActionView.SetOnClickListener(new SecondaryActionClickListener(vm, CancellationToken));
			}
			else
			{
				// Hidden when there is no secondary action, so a recycled holder cannot show text
				// from an earlier item.
				secondaryActionView.Visibility = ViewStates.Gone;
			}

			var binView = holder.FindCachedViewById<ImageButton>(Resource.Id.binView);
			binView.SetOnClickListener(new DismissActionClickListener(vm, CancellationToken));
		}


		/// <summary>
		/// Unlike the other listeners, this one holds the fragment, because a primary click shows
		/// snackbars and may delete the item through PrimaryActionClicked.
		/// </summary>
		private class PrimaryActionClickListener : Java.Lang.Object, View.IOnClickListener
		{
			private readonly ActionItemViewModel _vm;
			private readonly ActionItemListFragment _fragment;

			public PrimaryActionClickListener(ActionItemListFragment fragment, ActionItemViewModel vm)
			{
				_fragment = fragment;
				_vm = vm;
			}

            public void OnClick(View v)
            {
                _fragment.PrimaryActionClicked(_vm).FireAndForget();
            }
		}

		private class SecondaryActionClickListener : Java.Lang.Object, View.IOnClickListener
		{
			private readonly ActionItemViewModel _vm;
			private readonly System.Threading.CancellationToken _cancellationToken;

			public SecondaryActionClickListener(ActionItemViewModel vm, System.Threading.CancellationToken ctoken)
			{
				_vm = vm;
				_cancellationToken = ctoken;
			}

            public void OnClick(View v)
            {
                // Does nothing when the item has no secondary action; the returned task is
                // discarded, so nothing here waits on it.
                _ = _vm.SecondaryAction?.Invoke(_cancellationToken);
            }
		}

		private class DismissActionClickListener : Java.Lang.Object, View.IOnClickListener
		{
			private readonly ActionItemViewModel _vm;
			private System.Threading.CancellationToken _cancellationToken;

			public DismissActionClickListener(ActionItemViewModel vm, System.Threading.CancellationToken ctoken)
			{
				_vm = vm;
				_cancellationToken = ctoken;
			}

            public void OnClick(View v)
            {
                // Deletes the item without awaiting; the click handler returns at once.
                _vm.DeleteAsync(_cancellationToken).FireAndForget();
            }
		}

		private class TitleActionClickListener : Java.Lang.Object, View.IOnClickListener
		{
			private readonly ActionItemViewModel _vm;
            private readonly System.Threading.CancellationToken _cancellationToken;

			public TitleActionClickListener(ActionItemViewModel vm, System.Threading.CancellationToken ctoken)
			{
				_vm = vm;
				_cancellationToken = ctoken;
			}

            public void OnClick(View v)
            {
				// TitleAction takes no token, so the stored _cancellationToken is not used by this
				// click.
				_vm.TitleAction?.Invoke();
            }
        }

        public async void OnRefresh()
        {
            // The refresh spinner stays visible until the refresh has been awaited.
            await _viewModel.RefreshActionItemsAsync(CancellationToken);
            _refreshLayout.Refreshing = false;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.dismiss_all_menu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_dismiss_all)
            {
                DismissAllClicked();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        void DismissAllClicked()
        {
            var progressDialog = new FullscreenProgressDialog(Context, CancellationToken, null, null);

            // The progress dialog's own cancellation token goes to DismissAllAsync, so dismissing
            // the dialog can cancel the operation.
            progressDialog.Show(_viewModel.DismissAllAsync(progressDialog.CancellationToken), 500).FireAndForget();
        }

        /// <summary>
        /// Differs from AcceptItemIfNeeded: a failed result shows a generic error snackbar, and
        /// deletion is started without awaiting, using AppContext.LogoutToken instead of the
        /// fragment's token.
        /// </summary>
        private async System.Threading.Tasks.Task PrimaryActionClicked(ActionItemViewModel vm)
		{
			var result = await vm.PrimaryAction.Invoke(CancellationToken);

            if (result.Success)
			{
				if (vm.AcceptText != null)
				{
					this.BuildSnackbar(vm.AcceptText).Show();
				}

				if (result.Data)
				{
					vm.DeleteAsync(AppContext.LogoutToken).FireAndForget();
				}
			}
			else
			{
				this.BuildSnackbar(I18N.String(I18N.UtilGenericErrorSummary)).Show();
			}
		}

		//Implement IActionItemNavigationHelper

        public bool ViewDevice(string name, string ownerName, bool versionPage = false)
		{
			// versionPage picks the device's settings version page; otherwise the device manager
			// page opens.
			if (versionPage)
			{
				var fragment = DeviceDetailSettingsVersionFragment.NewInstance(name, ownerName);
				this.FragmentController.LaunchFragment(fragment, nameof(DeviceDetailSettingsVersionFragment));
			}
			else
			{
				var fragment = DeviceDetailManagerFragment.NewInstance(name, ownerName);
				this.FragmentController.LaunchFragment(fragment, nameof(DeviceDetailManagerFragment));
			}

			return true;
		}

		public bool ViewApp(string appName, string ownerName)
		{
			var fragment = AppDetailFragment.NewInstance(appName, ownerName);
			this.FragmentController.LaunchFragment(fragment, nameof(AppDetailFragment));
			return true;
		}

		public bool ViewShowroomSoftDevice(string deviceName, string releaseStatus)
		{
			var fragment = StoreDeviceDetailFragment.NewInstance(deviceName, releaseStatus);
			this.FragmentController.LaunchFragment(fragment, nameof(StoreDeviceDetailFragment));
			return true;
		}

		public bool ViewProfile(string username)
		{
			var fragment = PublicProfileFragment.NewInstance(username, PublicProfileFragment.UserProfileReferralType.User);
			this.FragmentController.LaunchFragment(fragment, nameof(PublicProfileFragment));
			return true;
		}

		public bool ViewReviews(ReviewType type, string defName)
		{
			var fragment = FullReviewListFragment.NewInstance(null, 0, PostListViewModel.TYPE_USER_REVIEWS, false);
			this.FragmentController.LaunchFragment(fragment, nameof(FullReviewListFragment));
			return true;
		}

		public bool ViewStats()
		{
			// Opens the public profile of the signed-in user, AppContext.CurrentUserUsername.
			var fragment = PublicProfileFragment.NewInstance(AppContext.CurrentUserUsername, PublicProfileFragment.UserProfileReferralType.User);
			this.FragmentController.LaunchFragment(fragment, nameof(PublicProfileFragment));
			return true;
		}

		public async System.Threading.Tasks.Task<AsyncResult<bool>> AddDevice(string softDeviceName, string releaseStatus, System.Threading.CancellationToken ctoken)
        {
			// Device discovery starts only when the protocol lookup succeeds; otherwise a
			// DeviceLinkWindows unavailable dialog is shown. The first AsyncResult argument is
			// true on the discovery path and false on the dialog path.
			var result = await _viewModel.GetProtocolAsync(softDeviceName, releaseStatus, ctoken);

			if (result.Success)
            {
                UiUtil.StartDeviceDiscovery(this.Context, this.FragmentController, softDeviceName, releaseStatus, DdiScanSource.HomeDevices);
				return new AsyncResult<bool>(true, true, string.Empty);
            }

			var fragment = FeatureUnavailableDialogFragment.NewInstance(FeatureUnavailableDialogFragment.Feature.DeviceLinkWindows);
			fragment.Show(this.FragmentManager, null);
			return new AsyncResult<bool>(false, true, string.Empty);
        }

		public bool ViewStudioSoftDevice(string name, string version)
		{
            // Returns false because nothing was opened, unlike the navigation methods that launch
            // a fragment and return true.
            ShowStudioUnavailableDialog();
            return false;
		}

		public bool ViewStudioApp(string name)
		{
            var fragment = StudioAppDetailFragment.NewInstance(name);
            this.FragmentController.LaunchFragment(fragment, nameof(StudioAppDetailFragment));
            return true;
		}

        public bool ViewShowroomApp(string appName)
		{
			var fragment = StoreAppDetailFragment.NewInstance(appName);
            this.FragmentController.LaunchFragment(fragment, nameof(StoreAppDetailFragment));
            return true;
		}

        public bool ViewQuestion(string username, long timestamp)
        {
            // Like ViewStudioSoftDevice, shows an unavailable dialog and returns false instead of
            // navigating.
            ShowQAUnavailableDialog();
            return false;
		}

		void ShowStudioUnavailableDialog()
        {
			var fragment = FeatureUnavailableDialogFragment.NewInstance(FeatureUnavailableDialogFragment.Feature.Studio);
			fragment.Show(this.FragmentManager, null);
        }

        void ShowQAUnavailableDialog()
        {
			var fragment = FeatureUnavailableDialogFragment.NewInstance(FeatureUnavailableDialogFragment.Feature.QA);
			fragment.Show(this.FragmentManager, null);
        }
	}
}
