/*
 * Shows one device as a card on the home screen and turns taps on it into device screens and
 * actions. The constructor inflates the layout and caches the child views. Initialize then
 * receives the host fragment, the coordinator layout and the device view model. It binds the view
 * model to the texts, the health ring and the shared and studio tags, and it attaches the click
 * handlers, so no handler can fire before it runs. The more button opens a HomeCardMoreOperation
 * whose entries call back into ExecuteOperation, which starts either removal or renaming.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using LanriLio.Droid;
using Android.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Util;
using GalaSoft.MvvmLight.Helpers;
using Android.Runtime;
using Android.OS;
using Talratix.ViewModel;
using Talratix.Model;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Dialog;
using Talratix.Droid.Fragments.Home.Operations;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.DeviceDetail;
using Talratix.Droid.Fragments.Common.Abstract;
using static Talratix.Droid.BindingHelpers;
using static Talratix.Droid.Extensions;

namespace Talratix.Droid.Views
{
    /// <summary>
    /// Implements IOperationExecutor so that the ConfigurableHostExecutedOperation entries built in
    /// MoreClicked can hand the chosen menu id back to this card.
    /// </summary>
    internal class HomeDeviceCardView : BaseHomeCardView, IOperationExecutor
    {
        /// <summary>
        /// Set by Initialize. DeviceRemoved anchors its snackbars to this layout.
        /// </summary>
        private CoordinatorLayout _coordinatorLayout;

        private readonly CardView _baseCard;
        private readonly RelativeLayout _actionSection;
        private readonly ImageView _coverImage;
        private readonly HomeDeviceIconView _iconView;
        private readonly TextView _titleTextView;
        private readonly TextView _authorTextView;
        private readonly TextView _descriptionTextView;

        private readonly RelativeLayout _sharedRl;
        private readonly ImageView _sharedByMeImage;
        private readonly ImageView _sharedWithMeImage;
        private readonly TextView _sharedTextView;

        private readonly TextView _studioTextView;

        private readonly ImageButton _moreButton;

        private readonly Button _shareButton;

        /// <summary>
        /// Assigned by Initialize and read by every click handler. The handlers are attached only
        /// in Initialize, so it is always set before any of them runs.
        /// </summary>
        private DashboardDeviceViewModel _viewModel;

        /// <summary>
        /// Taken from the Context with an as-cast, so it is null when the hosting context does not
        /// implement IFragmentController.
        /// </summary>
        private readonly Interfaces.IFragmentController _fragmentController;

        public HomeDeviceCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // attachToRoot is true, so the inflated children become children of this card and the
            // FindViewById calls below can reach them.
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.home_device_card_view, this, true);

            _baseCard = FindViewById<CardView>(Resource.Id.base_card);
            _actionSection = FindViewById<RelativeLayout>(Resource.Id.action_section);
            _coverImage = FindViewById<ImageView>(Resource.Id.home_card_cover);
            _iconView = FindViewById<HomeDeviceIconView>(Resource.Id.home_card_icon);
            _titleTextView = FindViewById<TextView>(Resource.Id.title);
            _authorTextView = FindViewById<TextView>(Resource.Id.author);
            _descriptionTextView = FindViewById<TextView>(Resource.Id.description);

            _sharedRl = FindViewById<RelativeLayout>(Resource.Id.shared_rl);
            _sharedByMeImage = FindViewById<ImageView>(Resource.Id.shared_by_me_img);
            _sharedWithMeImage = FindViewById<ImageView>(Resource.Id.shared_with_me_img);
            _sharedTextView = FindViewById<TextView>(Resource.Id.shared_with_me_txt);

            _studioTextView = FindViewById<TextView>(Resource.Id.studio_txt);

            _moreButton = FindViewById<ImageButton>(Resource.Id.more_btn);
            _shareButton = FindViewById<Button>(Resource.Id.share_btn);

            _fragmentController = Context as Interfaces.IFragmentController;
        }

        public void Initialize(CoordinatorLayout coordinatorLayout, DashboardDeviceViewModel vm, BaseFragment hostFragment)
        {
            // Hands the host fragment to the base card before any binding is added to Bindings.
            Initialize(hostFragment);

            _coordinatorLayout = coordinatorLayout;
            _viewModel = vm;

            // Unsubscribing before subscribing keeps exactly one handler when the same card is
            // initialized again, so one tap never opens the screen twice.
            _baseCard.Click -= DeviceClicked;
            _baseCard.Click += DeviceClicked;

            _actionSection.Click -= ActionClicked;
            _actionSection.Click += ActionClicked;

            // The cover image and icon URL are applied once rather than bound, so later changes to
            // them in the view model do not reach the card.
            ApplyIconUrl(Context, _coverImage, _viewModel.CoverImage);
            _iconView.IconUrl = _viewModel.IconUrl;

            // The action runs whenever Health changes and also reads InUseByMany and the available
            // times. A change to those values alone does not redraw the ring.
            Bindings.Add(this.SetBinding(() => _viewModel.Health).WhenSourceChanges(
                () => _iconView.SetHealth(_viewModel.Health, _viewModel.InUseByMany, _viewModel.AvailableStartTime, _viewModel.AvailableEndTime)));

            Bindings.Add(this.SetBinding(() => _viewModel.Name, () => _titleTextView.Text));

            _authorTextView.Text = _viewModel.Author;
            Bindings.Add(this.SetBinding(() => _viewModel.Author, () => _authorTextView.Text));

            Bindings.Add(this.SetBinding(() => _viewModel.ShortDescription, () => _descriptionTextView.Text));

            // For an owner, the shared-by-me icon and the share button are shown, and the tag row
            // is visible only while SharedByMe is true. For anyone else, the tag row is always
            // shown with the owner's name and there is no share button.
            if (_viewModel.IsOwner)
            {
                _sharedByMeImage.Show();
                _sharedWithMeImage.Hide();
                _shareButton.Show();

                // The tag row's visibility follows SharedByMe through
                // ConvertBoolToVisibleViewState.
                Bindings.Add(this.SetBinding(() => _viewModel.SharedByMe, () => _sharedRl.Visibility).ConvertSourceToTarget(ConvertBoolToVisibleViewState));

                // The share handler is attached only in the owner branch. If a card first set up
                // for an owner is initialized again for a non-owner, the handler stays attached
                // but the button is hidden.
                _shareButton.Click -= ShareClicked;
                _shareButton.Click += ShareClicked;
                _sharedTextView.Text = I18N.String(I18N.DshSharedByMeTextTagLabel);
                _sharedTextView.SetTooltipText(I18N.String(I18N.DshSharedByMeTagToolTipText));
            }
            else
            {
                _sharedByMeImage.Hide();
                _sharedWithMeImage.Show();
                _shareButton.Hide();

                _sharedRl.Show();
                _sharedTextView.Text = I18N.Format(I18N.DshSharedWithMeTextTagLabel, _viewModel.OwnerFullNameSharedTag);
                _sharedTextView.SetTooltipText(I18N.String(I18N.DshSharedWithMeTagToolTipText));
            }

            // The studio tag follows IsDevelopment in the same way the shared row follows
            // SharedByMe.
            Bindings.Add(this.SetBinding(() => _viewModel.IsDevelopment, () => _studioTextView.Visibility).ConvertSourceToTarget(ConvertBoolToVisibleViewState));
            _studioTextView.SetTooltipText(I18N.String(I18N.DshStudioTagToolTipText));

            _moreButton.Click -= MoreClicked;
            _moreButton.Click += MoreClicked;
            _moreButton.SetTooltipText(I18N.String(I18N.DshMoreButtonToolTipText));
        }

        void ActionClicked(object sender, EventArgs args)
        {
        }

        void ShareClicked(object sender, EventArgs args)
        {
            // Opens share settings for the device, which is identified by its DeviceName together
            // with OwnerUsername.
            BaseFullScreenFragment fragment = DeviceDetailSettingsAddShareFragment.NewInstance(_viewModel.DeviceName, _viewModel.OwnerUsername);
            _fragmentController.LaunchFragment(fragment, "DeviceDetailSettingsAddShareFragment");
        }

        void DeviceClicked(object sender, EventArgs args)
        {
            // A tap on the card body opens the device detail screen, keyed by the same name and
            // owner pair.
            BaseFullScreenFragment fragment = DeviceDetailManagerFragment.NewInstance(_viewModel.DeviceName, _viewModel.OwnerUsername);
            _fragmentController.LaunchFragment(fragment, "DeviceDetailManagerFragment");
        }

        void MoreClicked(object sender, EventArgs args)
        {
            // Owners get remove and rename entries, while others get remove only. Each entry
            // carries this card as its executor, a menu id and an icon.
            if (_viewModel.IsOwner)
            {
                BaseOperation operation = new HomeCardMoreOperation(_viewModel, new List<BaseOperation> {
                    new ConfigurableHostExecutedOperation(this, Resource.Id.home_device_card_remove, Resource.Mipmap.remove_24dp),
                    new ConfigurableHostExecutedOperation(this, Resource.Id.home_device_card_rename, Resource.Mipmap.edit_24dp)
                });
                operation.Execute(Context, CancellationToken);
            }
            else
            {
                BaseOperation operation = new HomeCardMoreOperation(_viewModel, new List<BaseOperation> {
                    new ConfigurableHostExecutedOperation(this, Resource.Id.home_device_card_remove, Resource.Mipmap.remove_24dp)
                });
                operation.Execute(Context, CancellationToken);
            }
        }

        /// <summary>
        /// Returns true for the two ids that MoreClicked can offer and false for any other id.
        /// </summary>
        public bool ExecuteOperation(BaseHostExecutedOperation operation)
        {
            switch (operation.Id)
            {
                case Resource.Id.home_device_card_remove:
                    RemoveClicked();
                    return true;

                case Resource.Id.home_device_card_rename:
                    RenameClicked();
                    return true;
            }
            return false;
        }

        // Remove device
        private void RemoveClicked()
        {
            // A fresh helper is made for each removal. Its outcome arrives through the Removed
            // event rather than a return value.
            RemoveDeviceHelper helper = new RemoveDeviceHelper(Context, _viewModel, CancellationToken);
            helper.Removed -= DeviceRemoved;
            helper.Removed += DeviceRemoved;
            helper.TryRemove();
        }

        // Rename device
        private void RenameClicked()
        {
            // The ?. passes a null fragment manager when the Context is not an AppCompatActivity.
            NameEditDialogFragment
                .NewInstance(NameEditDialogFragment.ItemType.Device, _viewModel.DeviceName, _viewModel.OwnerUsername)
                .Show((Context as AppCompatActivity)?.SupportFragmentManager, "Rename");
        }

        /// <summary>
        /// A failure shows the helper's error summary briefly. A success shows a message that stays
        /// until dismissed.
        /// </summary>
        private void DeviceRemoved(bool result, string errorSummary)
        {
            if (!result)
            {
                BaseFragment.BuildSnackbar(_coordinatorLayout, errorSummary, Snackbar.LengthShort).Show();
                return;
            }

            BaseFragment.BuildSnackbar(_coordinatorLayout, I18N.String(I18N.DdDeviceRemoveSuccess), Snackbar.LengthIndefinite).Show();
        }
    }
}
