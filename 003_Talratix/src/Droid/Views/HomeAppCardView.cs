/*
 * Shows one dashboard app as a card. The constructor inflates the layout and caches its child
 * views. Initialize must then be called with a view model, coordinator layout and host fragment
 * before the card shows data or reacts to taps. Initialize binds view-model properties to text and
 * visibility, chooses owner or shared-with-me chrome, and wires click handlers that open fragments
 * through the context's IFragmentController. The overflow button builds a menu of host-executed
 * operations whose choices return through ExecuteOperation. SetDeviceLink draws one device link,
 * either into the card's own slots or into a recycler view holder, and ExpandClicked switches
 * between a compact layout and one showing link labels and the remaining-devices list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Bumptech.Glide.Load;
using Com.Bumptech.Glide.Load.Resource.Bitmap;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.AppDetail;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Home;
using Talratix.Droid.Fragments.Home.Operations;
using Talratix.Droid.Interfaces;
using Talratix.Model;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Exception = System.Exception;
using static Talratix.Droid.Fragments.Common.Abstract.BaseFragment;
using static Talratix.Droid.Fragments.Common.Operations.Abstract.BaseOperation;
using ExcludeFromCodeCoverageAttribute = System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute;

namespace Talratix.Droid.Views
{
	partial class HomeAppCardView : BaseHomeCardView, IOperationExecutor
	{
		/// <summary>
		/// Key under which a recycled view holder keeps its device-health binding, so the binding
		/// can be replaced when the holder is bound again.
		/// </summary>
		const string LinkHealthKey = "LinkHealthKey";

		CoordinatorLayout _coordinatorLayout;
		readonly CardView _baseCard;
		readonly RelativeLayout _actionSection;
		readonly ImageView _coverImage;
		readonly TextView _titleTextView;
		readonly TextView _authorTextView;
		readonly TextView _descriptionTextView;
		readonly RelativeLayout _sharedRl;
		readonly ImageView _sharedByMeImage;
		readonly ImageView _sharedWithMeImage;
		readonly TextView _sharedTextView;
		readonly TextView _studioTextView;
		readonly View _divider;
		readonly LinearLayout _miniImageLayout;
		readonly LinearLayout _link1Layout;
		readonly LinearLayout _link2Layout;
		readonly LinearLayout _link3Layout;
		readonly LinearLayout _link4Layout;
		readonly HomeDeviceIconView _linked1View;
		readonly HomeDeviceIconView _linked2View;
		readonly HomeDeviceIconView _linked3View;
		readonly HomeDeviceIconView _linked4View;
		readonly ImageView _unlinked1Image;
		readonly ImageView _unlinked2Image;
		readonly ImageView _unlinked3Image;
		readonly ImageView _unlinked4Image;
		readonly TextView _link1Text;
		readonly TextView _link2Text;
		readonly TextView _link3Text;
		readonly TextView _link4Text;
		readonly TextView _extraItemsCountText;
		readonly ImageButton _playVideoButton;
		readonly ImageButton _moreButton;
		readonly LinearLayout _expandButtonView;
		readonly ImageButton _expandButton;
		readonly DAppStartStopSwitch _startStopDAppSwitch;
		readonly Button _shareButton;
		readonly Button _linkButton;
		readonly RecyclerView _extraItemsList;

		/// <summary>
		/// Starts false, so the card begins collapsed; ExpandClicked flips it after each layout
		/// change.
		/// </summary>
		bool _isExpanded;
		DashboardAppViewModel _viewModel;
		/// <summary>
		/// Null when the context does not implement IFragmentController; the navigation handlers
		/// call LaunchFragment on it.
		/// </summary>
		readonly IFragmentController _fragmentController;
		/// <summary>
		/// Circle-crop transformation passed to Glide when loading icons of unlinked devices.
		/// </summary>
		protected readonly ITransformation[] _glideTransformations = { new CircleCrop() };

		public HomeAppCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			// Inflated with attachToRoot true, so the layout's views become children of this card
			// and the FindViewById calls below can find them; every lookup must come after this
			// line.
			LayoutInflater.FromContext(Context).Inflate(Resource.Layout.home_app_card_view, this, true);
			_baseCard = FindViewById<CardView>(Resource.Id.base_card);
			_actionSection = FindViewById<RelativeLayout>(Resource.Id.action_section);
			_coverImage = FindViewById<ImageView>(Resource.Id.cover_image);
			_titleTextView = FindViewById<TextView>(Resource.Id.title_text);
			_authorTextView = FindViewById<TextView>(Resource.Id.author_text);
			_descriptionTextView = FindViewById<TextView>(Resource.Id.description_text);
			_sharedRl = FindViewById<RelativeLayout>(Resource.Id.shared_rl);
			_sharedByMeImage = FindViewById<ImageView>(Resource.Id.shared_by_me_image);
			_sharedWithMeImage = FindViewById<ImageView>(Resource.Id.shared_with_me_image);
			_sharedTextView = FindViewById<TextView>(Resource.Id.shared_text);
			_studioTextView = FindViewById<TextView>(Resource.Id.studio_text);
			_playVideoButton = FindViewById<ImageButton>(Resource.Id.play_video);
			_moreButton = FindViewById<ImageButton>(Resource.Id.button_more);
			_expandButtonView = FindViewById<LinearLayout>(Resource.Id.expand_button_view);
			_expandButton = FindViewById<ImageButton>(Resource.Id.expand_button);
			_startStopDAppSwitch = FindViewById<DAppStartStopSwitch>(Resource.Id.device_start_stop_switch);
			_shareButton = FindViewById<Button>(Resource.Id.button_share);
			_linkButton = FindViewById<Button>(Resource.Id.button_link);
			_extraItemsList = FindViewById<RecyclerView>(Resource.Id.remaining_card_recycler);
			_extraItemsCountText = FindViewById<TextView>(Resource.Id.remaining_card_count_text);

			_miniImageLayout = FindViewById<LinearLayout>(Resource.Id.mini_image_view);
			_divider = FindViewById<View>(Resource.Id.divider);
			_link1Layout = FindViewById<LinearLayout>(Resource.Id.device_layout_1);
			_link2Layout = FindViewById<LinearLayout>(Resource.Id.device_layout_2);
			_link3Layout = FindViewById<LinearLayout>(Resource.Id.device_layout_3);
			_link4Layout = FindViewById<LinearLayout>(Resource.Id.device_layout_4);
			_unlinked1Image = FindViewById<ImageView>(Resource.Id.device_unlinked_icon_1);
			_unlinked2Image = FindViewById<ImageView>(Resource.Id.device_unlinked_icon_2);
			_unlinked3Image = FindViewById<ImageView>(Resource.Id.device_unlinked_icon_3);
			_unlinked4Image = FindViewById<ImageView>(Resource.Id.device_unlinked_icon_4);
			_linked1View = FindViewById<HomeDeviceIconView>(Resource.Id.device_linked_icon_1);
			_linked2View = FindViewById<HomeDeviceIconView>(Resource.Id.device_linked_icon_2);
			_linked3View = FindViewById<HomeDeviceIconView>(Resource.Id.device_linked_icon_3);
			_linked4View = FindViewById<HomeDeviceIconView>(Resource.Id.device_linked_icon_4);
			_link1Text = FindViewById<TextView>(Resource.Id.device_text_1);
			_link2Text = FindViewById<TextView>(Resource.Id.device_text_2);
			_link3Text = FindViewById<TextView>(Resource.Id.device_text_3);
			_link4Text = FindViewById<TextView>(Resource.Id.device_text_4);

			_fragmentController = Context as IFragmentController;
		}

		public void Initialize(CoordinatorLayout coordinatorLayout, DashboardAppViewModel vm, BaseFragment hostFragment)
		{
			// Base initialization runs first; Bindings and CancellationToken, used below and in
			// the handlers, come from the base class.
			Initialize(hostFragment);
			_coordinatorLayout = coordinatorLayout;
			_viewModel = vm;

			// Each handler is removed before it is added, so calling Initialize again on the same
			// card does not attach it twice and fire it twice per tap.
			_baseCard.Click -= AppClicked;
			_baseCard.Click += AppClicked;
			_actionSection.Click -= ActionClicked;
			_actionSection.Click += ActionClicked;

			BindingHelpers.ApplyIconUrl(_coverImage, Context, _viewModel.CoverImageUrl);
			Bindings.Add(this.SetBinding(() => _viewModel.Name, () => _titleTextView.Text));
			_authorTextView.Text = _viewModel.Author;
			Bindings.Add(this.SetBinding(() => _viewModel.Author, () => _authorTextView.Text));

			Bindings.Add(this.SetBinding(() => _viewModel.ShortDescription, () => _descriptionTextView.Text));


			// Owners get the shared-by-me tag, bound to SharedByMe, plus the share and link
			// buttons; anyone else gets the shared-with-me tag naming the owner, always visible,
			// with both buttons hidden.
			if (_viewModel.IsOwner)
			{
				_sharedByMeImage.Show();
				_sharedWithMeImage.Hide();
				_shareButton.Show();
				_linkButton.Show();
				Bindings.Add(this.SetBinding(() => _viewModel.SharedByMe, () => _sharedRl.Visibility)
					.ConvertSourceToTarget(BindingHelpers.ConvertBoolToVisibleViewState));
				_shareButton.Click -= ShareClicked;
				_shareButton.Click += ShareClicked;
				_sharedTextView.Text = I18N.String(I18N.DshSharedByMeTextTagLabel);
				_sharedTextView.SetTooltipText(I18N.String(I18N.DshSharedByMeTagToolTipText));

				// The link button is wired only when there are preview devices; otherwise it is
				// hidden, even for the owner.
				if (_viewModel.PreviewDevices.Count > 0)
				{
					_linkButton.Click -= LinkClicked;
					_linkButton.Click += LinkClicked;
				}
				else
				{
					_linkButton.Hide();
				}
			}
			else
			{
				_sharedByMeImage.Hide();
				_sharedWithMeImage.Show();
				_shareButton.Hide();
				_linkButton.Hide();
				_sharedRl.Show();
				_sharedTextView.Text = I18N.Format(I18N.DshSharedWithMeTextTagLabel, _viewModel.OwnerFullNameSharedTag);
				_sharedTextView.SetTooltipText(I18N.String(I18N.DshSharedWithMeTagToolTipText));

			}

			Bindings.Add(this.SetBinding(() => _viewModel.IsDevelopment, () => _studioTextView.Visibility)
					.ConvertSourceToTarget(BindingHelpers.ConvertBoolToVisibleViewState));
			_studioTextView.SetTooltipText(I18N.String(I18N.DshStudioTagToolTipText));

			_moreButton.Click -= MoreClicked;
			_moreButton.Click += MoreClicked;
			_moreButton.SetTooltipText(I18N.String(I18N.DshMoreButtonToolTipText));

			// Uses the MvvmLight Binding constructor with no target, only so its change callback
			// can update the switch; READY is both the fallback and the target-null value.
			Bindings.Add(new Binding<AppHealth, object>(_viewModel, () => _viewModel.Health, null, null, BindingMode.Default, AppHealth.READY, AppHealth.READY).WhenSourceChanges(SetDappStartStopSwitchHealthState));

			Bindings.Add(this.SetBinding(() => _viewModel.HasVideo, () => _playVideoButton.Visibility).ConvertSourceToTarget(
				BindingHelpers.ConvertBoolToVisibleViewState));
			// Same pattern as the health binding, with Starting as the default status passed to
			// the switch through SetDappStartStopSwitchState.
			Bindings.Add(new Binding<AppStatus, object>(_viewModel, () => _viewModel.AppStatus, null, null, BindingMode.Default, AppStatus.Starting, AppStatus.Starting).WhenSourceChanges(SetDappStartStopSwitchState));
			_playVideoButton.Click -= PlayVideoClicked;
			_playVideoButton.Click += PlayVideoClicked;

			// The switch calls this delegate when toggled, and the card supplies its context, view
			// model and cancellation token.
			_startStopDAppSwitch.ToggleAction = DAppStartStopToggled;

			// Runs last, after the bindings and handlers above are in place.
			SetDeviceLinks();
		}

		/// <summary>
		/// Draws one device link into the given views. A null view model hides the whole slot. A
		/// linked device shows its icon view with a live health binding; an unlinked one shows a
		/// circle-cropped icon. A name is set and the slot shown only in the non-null case.
		/// </summary>
		void SetDeviceLink(LinearLayout linkLayout, ImageView unlinkedImage, HomeDeviceIconView linkedView, TextView linkText, DashboardDeviceLinkViewModel vm, CachingViewHolder holder = null)
		{
			if (vm == null)
			{
				linkLayout.Hide();
				return;
			}
			if (vm.HasDevice)
			{
				unlinkedImage.Hide();
				linkedView.Show();

				linkedView.IconUrl = vm.Icon;
				// The callback passes health, InUseByMany and the availability window together, so
				// any health change refreshes all of them on the icon.
				var linkHealthBinding = new Binding<DeviceHealth, DeviceHealth>(vm, () => vm.Health, null, null, BindingMode.Default, DeviceHealth.UNKNOWN, DeviceHealth.UNKNOWN).WhenSourceChanges(() => linkedView.SetHealth(vm.Health, vm.InUseByMany, vm.AvailableStartTime, vm.AvailableEndTime));
				// Without a holder the binding lives as long as the card's Bindings. A recycled
				// holder is bound again for other items, so its earlier binding under
				// LinkHealthKey is deleted before the new one is saved.
				if (holder == null)
				{
					Bindings.Add(linkHealthBinding);
				}
				else
				{
					holder.DeleteBinding(LinkHealthKey);
					holder.SaveBinding(LinkHealthKey, linkHealthBinding);
				}

			}
			else
			{
				BindingHelpers.ApplyIconUrl(unlinkedImage, Context, vm.Icon, _glideTransformations);
				linkedView.Hide();
				unlinkedImage.Show();
			}

			linkText.Text = vm.Name;
			linkLayout.Show();

		}

		void SetDappStartStopSwitchHealthState()
		{
			_startStopDAppSwitch.UpdateHealthState(_viewModel.Health);
		}

		void SetDappStartStopSwitchState()
		{
			_startStopDAppSwitch.SetDappStartStopSwitchState(_viewModel.AppStatus);
		}
		/// <summary>
		/// Recycler bind callback: finds the item views cached in the holder and passes the holder
		/// on, so SetDeviceLink stores the health binding per holder rather than on the card.
		/// </summary>
		void BindRemainingItemsViewHolder(CachingViewHolder holder, DashboardDeviceLinkViewModel item, int position)
		{
			var linkLayout = holder.FindCachedViewById<LinearLayout>(Resource.Id.device_layout);
			var unlinkedImage = holder.FindCachedViewById<ImageView>(Resource.Id.device_unlinked_icon);
			var linkedView = holder.FindCachedViewById<HomeDeviceIconView>(Resource.Id.device_linked_icon);
			var linkText = holder.FindCachedViewById<TextView>(Resource.Id.device_text);
			SetDeviceLink(linkLayout, unlinkedImage, linkedView, linkText, item, holder);
		}

		/// <summary>
		/// Toggles the layout. Collapsed puts the divider below the cover image, hides link labels
		/// and, when remaining devices exist, shows their count instead of their list. Expanded
		/// does the reverse, with the divider below the recycler.
		/// </summary>
		void ExpandClicked(object sender, EventArgs args)
		{
			// The cast requires the divider's parent to be a RelativeLayout. LayoutParameters is
			// assigned again after AddRule so the changed rule takes effect.
			var p = (RelativeLayout.LayoutParams)_divider.LayoutParameters;
			if (_isExpanded)
			{
				p.AddRule(LayoutRules.Below, Resource.Id.cover_image);
				_divider.LayoutParameters = p;

				// With no remaining devices, neither the count text nor the list is touched in
				// either direction.
				if (_viewModel.RemainingDevices.Count > 0)
				{
					_extraItemsCountText.Show();
					_extraItemsList.Hide();
				}

				_expandButton.SetImageResource(Resource.Drawable.icon_expand);
				_expandButtonView.SetTooltipText(I18N.String(I18N.CommonExpandButtonToolTipText));
				_link1Text.Hide();
				_link2Text.Hide();
				_link3Text.Hide();
				_link4Text.Hide();
				_isExpanded = false;
			}
			else
			{
				p.AddRule(LayoutRules.Below, Resource.Id.remaining_card_recycler);
				_divider.LayoutParameters = p;

				if (_viewModel.RemainingDevices.Count > 0)
				{
					_extraItemsCountText.Hide();
					_extraItemsList.Show();
				}
				_expandButton.SetImageResource(Resource.Drawable.icon_collapse);
				_expandButtonView.SetTooltipText(I18N.String(I18N.CommonCollapseButtonToolTipText));
				_link1Text.Show();
				_link2Text.Show();
				_link3Text.Show();
				_link4Text.Show();
				_isExpanded = true;
			}
		}

		void ActionClicked(object sender, EventArgs args)
		{
		}

		void ShareClicked(object sender, EventArgs args)
		{
			// Sharing is blocked by two checks in order. When both hold, only the
			// shared-linked-device dialog appears. Each dialog's OK button only closes it.
			if (_viewModel.HasSharedLinkedDevice)
			{
				var alertDialog = new AlertDialog.Builder(Context);
				alertDialog.SetTitle(I18N.String(I18N.DshCantShareAppTitle));
				alertDialog.SetMessage(I18N.String(I18N.DshCantShareAppContent));
				alertDialog.SetPositiveButton(I18N.String(I18N.DshCantShareAppOk), (o, eventArgs) => { });

				alertDialog.Show();
				return;
			}

			if (_viewModel.MissingRequiredDevices)
			{
				var alertDialog = new AlertDialog.Builder(Context);
				alertDialog.SetTitle(I18N.String(I18N.DshCantShareAppMissingLinkTitle));
				alertDialog.SetMessage(I18N.String(I18N.DshCantShareAppMissingLinkContent));
				alertDialog.SetPositiveButton(I18N.String(I18N.DshCantShareAppMissingLinkOk), (o, eventArgs) => { });

				alertDialog.Show();
				return;
			}

			// Both checks passed, so the share screen opens for this app, keyed by app name and
			// owner username.
			var fragment = AppDetailSettingsAddShareFragment.NewInstance(_viewModel.AppName, _viewModel.OwnerUsername);
			_fragmentController.LaunchFragment(fragment, nameof(AppDetailSettingsAddShareFragment));
		}

		void LinkClicked(object sender, EventArgs args)
		{
			var fragment = AppDeviceLinkFragment.NewInstance(_viewModel.AppName, _viewModel.OwnerUsername);
			_fragmentController.LaunchFragment(fragment, nameof(AppDeviceLinkFragment));
		}
		
		void AppClicked(object sender, EventArgs args)
		{
			var fragment = AppDetailFragment.NewInstance(_viewModel.AppName, _viewModel.OwnerUsername);
			_fragmentController.LaunchFragment(fragment, nameof(AppDetailFragment));
		}

		/// <summary>
		/// Owners get remove and rename, others only remove. Each operation gets this card as
		/// executor, so the chosen entry comes back to ExecuteOperation by its string resource id.
		/// </summary>
		void MoreClicked(object sender, EventArgs args)
		{
			if (_viewModel.IsOwner)
			{
				new HomeCardMoreOperation(_viewModel, new List<BaseOperation>
				{
					new ConfigurableHostExecutedOperation(this, Resource.String.mop_action_remove, Resource.Drawable.ic_app),
					new ConfigurableHostExecutedOperation(this, Resource.String.mop_action_rename,Resource.Drawable.ic_rename)
				})
				.Execute(Context,CancellationToken);
			}
			else
			{
				new HomeCardMoreOperation(_viewModel, new List<BaseOperation>
				{
					new ConfigurableHostExecutedOperation(this, Resource.String.mop_action_remove, Resource.Drawable.ic_app),
				})
				.Execute(Context, CancellationToken);
			}
		}

		/// <summary>
		/// Dispatches a menu choice by the operation's resource id, returning true when this card
		/// handled it and false for any other id.
		/// </summary>
		public bool ExecuteOperation(BaseHostExecutedOperation operation)
		{
			switch (operation.Id)
			{
				case Resource.String.mop_action_remove:
					RemoveClicked();
					return true;
				case Resource.String.mop_action_rename:
					RenameClicked();
					return true;
			}

			return false;
		}

		void RenameClicked()
		{
			// Shown through the hosting AppCompatActivity's support fragment manager with the tag
			// "Rename".
			NameEditDialogFragment.NewInstance(NameEditDialogFragment.ItemType.App, _viewModel.AppName, _viewModel.OwnerUsername).Show((Context as AppCompatActivity)?.SupportFragmentManager, "Rename");
		}

		void RemoveClicked()
		{
			// A new helper is made per request; its Removed event reports success or an error
			// summary to AppRemoved.
			var removeAppTask = new RemoveAppHelper(Context, _viewModel, CancellationToken);
			removeAppTask.Removed -= AppRemoved;
			removeAppTask.Removed += AppRemoved;
			removeAppTask.TryRemove();
		}

		/// <summary>
		/// Assigned to the switch's ToggleAction; the switch does the start or stop and returns its
		/// result.
		/// </summary>
		async Task<AsyncResult> DAppStartStopToggled()
		{
			return await _startStopDAppSwitch.DAppStartStopToggled(Context, _viewModel, CancellationToken);
		}

		void PlayVideoClicked(object sender, EventArgs args)
		{
			_fragmentController.LaunchFragment(VideoPlayerFragment.NewInstance(_viewModel.VideoUrl), nameof(VideoPlayerFragment));
		}

		/// <summary>
		/// On failure the helper's error summary appears in a snackbar with BuildSnackbar's default
		/// length; success shows a short confirmation instead.
		/// </summary>
		void AppRemoved(bool result, string errorSummary)
		{
			if (!result)
			{
				BuildSnackbar(_coordinatorLayout, errorSummary).Show();
				return;
			}
			BuildSnackbar(_coordinatorLayout, I18N.String(I18N.AdpAppRemoveSuccess),Snackbar.LengthShort).Show();
		}
	}
}
