/*
 * Binds one studio app view model to a card showing the cover, title, author, description, video
 * button, change and publish labels, an edit button, and up to four device slots, with any further
 * devices in an expandable list. The constructor inflates studio_app_card and looks up every child
 * view once. Initialize(coordinator, vm, host) must run before clicks are handled, because the
 * handlers read _viewModel and _coordinatorLayout. Handlers are removed before being added, so a
 * rebound card keeps one of each. ExecuteOperation dispatches the remove and rename operations by
 * id, and removal results appear as snackbars.
 */
namespace Talratix.Droid.Views
{
    using Android.Content;
    using Android.Support.Design.Widget;
    using Android.Support.V7.Widget;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using Com.Bumptech.Glide.Load;
    using GalaSoft.MvvmLight.Helpers;
    using Com.Bumptech.Glide.Load.Resource.Bitmap;
    using GalaSoft.MvvmLight.Helpers;
    using Common;
    using Fragments.Common;
    using Fragments.Common.Abstract;
    using Fragments.Common.Operations;
    using Fragments.Common.Operations.Abstract;
    using Fragments.Home.Operations;
    using Fragments.Studio;
    using Interfaces;
    using System.Collections.Generic;
    using ViewModel;

    class StudioAppCardView : BaseStudioCardView, IOperationExecutor
    {
        public StudioAppCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.FromContext(this.Context).Inflate(Resource.Layout.studio_app_card, this, true);
            // Every child view is found once and kept in a readonly field. An id missing from the
            // layout leaves its field null.
            _baseCard = FindViewById<CardView>(Resource.Id.base_card);
            _actionSection = FindViewById<RelativeLayout>(Resource.Id.action_section);
            _coverImage = FindViewById<ImageView>(Resource.Id.cover_image);
            _playVideoButton = FindViewById<ImageButton>(Resource.Id.play_video_button);
            _titleTextView = FindViewById<TextView>(Resource.Id.title);
            _authorTextView = FindViewById<TextView>(Resource.Id.author);
            _descriptionTextView = FindViewById<TextView>(Resource.Id.description);
            _changesTextView = FindViewById<TextView>(Resource.Id.changes_text);
            _publishedTextView = FindViewById<TextView>(Resource.Id.published_text);
            _moreButton = FindViewById<ImageButton>(Resource.Id.more_button);
            _expandButtonView = FindViewById<LinearLayout>(Resource.Id.expand_button_layout);
            _expandButton = FindViewById<ImageButton>(Resource.Id.expand_button);
            _editButton = FindViewById<Button>(Resource.Id.edit_button);
            _extraItemsList = FindViewById<RecyclerView>(Resource.Id.extra_items_list);
            _extraItemsCountText = FindViewById<TextView>(Resource.Id.extra_items_count_text);

            _miniImageLayout = FindViewById<LinearLayout>(Resource.Id.mini_image_layout);
            _divider = FindViewById<View>(Resource.Id.divider);
            _link1Layout = FindViewById<LinearLayout>(Resource.Id.link1_layout);
            _link2Layout = FindViewById<LinearLayout>(Resource.Id.link2_layout);
            _link3Layout = FindViewById<LinearLayout>(Resource.Id.link3_layout);
            _link4Layout = FindViewById<LinearLayout>(Resource.Id.link4_layout);
            _link1Image = FindViewById<ImageView>(Resource.Id.link1_image);
            _link2Image = FindViewById<ImageView>(Resource.Id.link2_image);
            _link3Image = FindViewById<ImageView>(Resource.Id.link3_image);
            _link4Image = FindViewById<ImageView>(Resource.Id.link4_image);
            _link1Text = FindViewById<TextView>(Resource.Id.link1_text);
            _link2Text = FindViewById<TextView>(Resource.Id.link2_text);
            _link3Text = FindViewById<TextView>(Resource.Id.link3_text);
            _link4Text = FindViewById<TextView>(Resource.Id.link4_text);

            // The edit and video buttons need a context that implements IFragmentController;
            // otherwise this is null.
            _fragmentController = this.Context as IFragmentController;
        }

        /// <summary>
        /// Runs the base Initialize with the host fragment, then binds. Title, author, description
        /// and video visibility are bindings kept in Bindings, so they follow later view-model
        /// changes. The labels, the edit text and the device links are set once from the current
        /// values.
        /// </summary>
        public void Initialize(CoordinatorLayout coordinatorLayout, StudioAppItemViewModel vm, BaseFragment hostFragment)
        {
            this.Initialize(hostFragment);
            _coordinatorLayout = coordinatorLayout;
            _viewModel = vm;

            // Unsubscribing first keeps a reused card from gaining a second AppClicked handler.
            // The same pattern is repeated for every click handler below.
            _baseCard.Click -= this.AppClicked;
            _baseCard.Click += this.AppClicked;

            _actionSection.Click -= this.ActionClicked;
            _actionSection.Click += this.ActionClicked;

            this._coverImage.ApplyIconUrl(this.Context, _viewModel.CoverImageUri);
            this.Bindings.Add(this.SetBinding(() => _viewModel.Title, () => _titleTextView.Text));
            _authorTextView.Text = _viewModel.AuthorDisplayName;
            this.Bindings.Add(this.SetBinding(() => _viewModel.AuthorDisplayName, () => _authorTextView.Text));
            this.Bindings.Add(this.SetBinding(() => _viewModel.ShortDescription, () => _descriptionTextView.Text));

            this.Bindings.Add(this.SetBinding(() => _viewModel.HasVideo, () => _playVideoButton.Visibility)
                .ConvertSourceToTarget(BindingHelpers.ConvertBoolToVisibleViewState));
            _playVideoButton.Click -= this.PlayVideoClicked;
            _playVideoButton.Click += this.PlayVideoClicked;

            // Fixed at bind time, so later changes to HasChanges or IsPublished don't update these
            // labels.
            _changesTextView.Text = I18N.String
                (_viewModel.HasChanges ? I18N.CommonHasChangesIconLabel : I18N.CommonNoChangesIconLabel);
            _publishedTextView.Text = I18N.String(_viewModel.IsPublished
                ? I18N.CommonIsPublishedIconLabel
                : I18N.CommonNotPublishedIconLabel);

            _moreButton.Hide();
            // A published app shows the publish label and an unpublished one shows the edit label.
            // Both go to EditButtonClicked.
            _editButton.Text = I18N.String(_viewModel.IsPublished
                ? I18N.StudioCardPublishButtonMobile
                : I18N.StudioCardEditButtonMobile);
            _editButton.Click -= this.EditButtonClicked;
            _editButton.Click += this.EditButtonClicked;
            
            this.SetDeviceLinks();
        }

        /// <summary>
        /// Fills the four device slots from the preview devices and lists the rest in the extra
        /// list, which shows only while the card is expanded.
        /// </summary>
        private void SetDeviceLinks()
        {
            // Slot n takes preview[n-1], or null when the list is shorter, and null hides the
            // slot. Example: three preview devices fill slots 1 to 3 and hide slot 4. Items past
            // the fourth go into no slot.
            var preview = _viewModel.PreviewDevices;
            this.SetDeviceLink(_link1Layout, _link1Image, _link1Text, preview.Count > 0 ? preview[0] : null);
            this.SetDeviceLink(_link2Layout, _link2Image, _link2Text, preview.Count > 1 ? preview[1] : null);
            this.SetDeviceLink(_link3Layout, _link3Image, _link3Text, preview.Count > 2 ? preview[2] : null);
            this.SetDeviceLink(_link4Layout, _link4Image, _link4Text, preview.Count > 3 ? preview[3] : null);

            // "+2" for the two devices beyond the four previews.
            _extraItemsCountText.Text = $"+{_viewModel.RemainingDevices.Count}";
            // The badge shows only while collapsed and the list only while expanded, each only
            // when remaining devices exist, so at most one of them is visible.
            _extraItemsCountText.Visibility = BindingHelpers.ConvertBoolToViewState(!_isExpanded && _viewModel.HasRemainingDevices);

            // A new layout manager and adapter are set on every Initialize. Rows are bound by
            // BindRemainingItemsViewHolder.
            _extraItemsList.SetLayoutManager(new LinearLayoutManager(this.Context));
            _extraItemsList.SetAdapter(new ObservableRecyclerAdapter<ShowroomDeviceLinkItemViewModel, CachingViewHolder>(_viewModel.RemainingDevices, this.BindRemainingItemsViewHolder)
                .SetViewHolderFactory((parent, viewType) => new CachingViewHolder(LayoutInflater.FromContext(this.Context).Inflate(Resource.Layout.studio_card_extra_item_layout, parent, false))));
            _extraItemsList.Visibility = BindingHelpers.ConvertBoolToViewState(_isExpanded && _viewModel.HasRemainingDevices);

            _expandButtonView.Click -= this.ExpandClicked;
            _expandButtonView.Click += this.ExpandClicked;
        }

        /// <summary>
        /// Shows the slot with a circle-cropped icon and the device name, or hides the whole slot
        /// when vm is null. It serves both the four fixed slots and rows of the extra list.
        /// </summary>
        private void SetDeviceLink(View linkLayout, ImageView image, TextView linkText, ShowroomDeviceLinkItemViewModel vm)
        {
            if (vm != null)
            {
                image.ApplyIconUrl(this.Context, vm.IconUrl, _glideTransformations);
                linkText.Text = vm.Name;
                linkLayout.Show();
            }
            else
            {
                linkLayout.Hide();
            }
        }

        private void BindRemainingItemsViewHolder(CachingViewHolder holder, ShowroomDeviceLinkItemViewModel item, int position)
        {
            var linkLayout = holder.FindCachedViewById<LinearLayout>(Resource.Id.simple_device_card_link_layout);
            var image = holder.FindCachedViewById<ImageView>(Resource.Id.simple_device_card_link_image);
            var linkText = holder.FindCachedViewById<TextView>(Resource.Id.simple_device_card_link_text);

            this.SetDeviceLink(linkLayout, image, linkText, item);
        }

        private void ExpandClicked(object sender, System.EventArgs args)
        {
            // Toggles state. AddRule with the same verb replaces the previous Below anchor, so
            // repeated toggles don't pile up rules, and reassigning the params makes the divider
            // lay out again below the cover image or below the extra list.
            var layoutParams = (RelativeLayout.LayoutParams)_divider.LayoutParameters;
            if (_isExpanded)
            {
                // collapsing it
                layoutParams.AddRule(LayoutRules.Below, Resource.Id.cover_image);
                _divider.LayoutParameters = layoutParams;
                // With no remaining devices, the badge and list keep the hidden state that
                // SetDeviceLinks gave them.
                if (_viewModel.RemainingDevices.Count > 0)
                {
                    _extraItemsCountText.Show();
                    _extraItemsList.Hide();
                }

                _expandButton.SetImageResource(Resource.Drawable.ic_expand_more_black_24dp);
                _expandButtonView.SetTooltipText(I18N.String(I18N.CommonExpandButtonToolTipText));
                _link1Text.Hide();
                _link2Text.Hide();
                _link3Text.Hide();
                _link4Text.Hide();
                // Flipped last. SetDeviceLinks also reads this flag, so a card rebound while
                // expanded shows the list rather than the badge.
                _isExpanded = false;
            }
            else
            {
                // expanding it
                layoutParams.AddRule(LayoutRules.Below, Resource.Id.extra_items_list);
                _divider.LayoutParameters = layoutParams;
                if (_viewModel.RemainingDevices.Count > 0)
                {
                    _extraItemsCountText.Hide();
                    _extraItemsList.Show();
                }

                _expandButton.SetImageResource(Resource.Drawable.ic_collapse_black_24dp);
                _expandButtonView.SetTooltipText(I18N.String(I18N.CommonCollapseButtonToolTipText));
                _link1Text.Show();
                _link2Text.Show();
                _link3Text.Show();
                _link4Text.Show();
                _isExpanded = true;
            }
        }

        private void ActionClicked(object sender, System.EventArgs args)
        {
            
        }

        private void AppClicked(object sender, System.EventArgs args)
        {
            
        }

        private void MoreClicked(object sender, System.EventArgs args)
        {
            // Both operations are given this card as executor, together with the ids that
            // ExecuteOperation switches on.
            var operations = new List<BaseOperation>
            {
                new ConfigurableHostExecutedOperation(this, Resource.Id.remove_operation, Resource.String.remove_operation),
                new ConfigurableHostExecutedOperation(this, Resource.Id.rename_operation, Resource.String.rename_operation)
            };
            new HomeCardMoreOperation(_viewModel, operations).Execute(this.Context, this.CancellationToken);
        }

        /// <summary>
        /// Returns true and runs the matching action for the remove and rename ids. Any other id
        /// returns false, leaving it unhandled.
        /// </summary>
        public bool ExecuteOperation(BaseHostExecutedOperation operation)
        {
            switch (operation.Id)
            {
                case Resource.Id.remove_operation:
                    this.RemoveClicked();
                    return true;
                case Resource.Id.rename_operation:
                    this.RenameClicked();
                    return true;
                default:
                    return false;
            }
        }

        private void RenameClicked()
        {
            
        }

        private void RemoveClicked()
        {
            // Each remove creates a new helper, subscribes AppRemoved to it, then starts removal
            // with the card's cancellation token.
            var removeHelper = new RemoveAppHelper(this.Context, _viewModel, this.CancellationToken);
            removeHelper.Removed -= this.AppRemoved;
            removeHelper.Removed += this.AppRemoved;
            removeHelper.TryRemove();
        }

        private void EditButtonClicked(object sender, System.EventArgs args)
        {
            // Opens the detail fragment for this app's title, tagged StudioAppDetailFragment.
            _fragmentController.LaunchFragment(StudioAppDetailFragment.NewInstance(_viewModel.Title), "StudioAppDetailFragment");
        }

        private void PlayVideoClicked(object sender, System.EventArgs args)
        {
            // Opens the video player for the app's VideoUrl, tagged VideoPlayerFragment.
            _fragmentController.LaunchFragment(VideoPlayerFragment.NewInstance(_viewModel.VideoUrl), "VideoPlayerFragment");
        }

        /// <summary>
        /// On failure, shows the error summary in a long snackbar and stops. On success, shows the
        /// localized success text in a short one.
        /// </summary>
        private void AppRemoved(bool result, string errorSummary)
        {
            if (!result)
            {
                BaseFragment.BuildSnackbar(_coordinatorLayout, errorSummary, Snackbar.LengthLong).Show();
                return;
            }

            BaseFragment.BuildSnackbar(_coordinatorLayout, I18N.String(I18N.AdpAppRemoveSuccess), Snackbar.LengthShort).Show();
        }

        /// <summary>
        /// Passed to every device icon load in SetDeviceLink, so all device icons are
        /// circle-cropped.
        /// </summary>
        protected readonly ITransformation[] _glideTransformations = { new CircleCrop() };

        #region Members
        /// <summary>
        /// Set by Initialize, and anchors the removal snackbars.
        /// </summary>
        private CoordinatorLayout _coordinatorLayout;

        private readonly CardView _baseCard;
        private readonly RelativeLayout _actionSection;
        private readonly ImageView _coverImage;
        private readonly TextView _titleTextView;
        private readonly TextView _authorTextView;
        private readonly TextView _descriptionTextView;
        private readonly TextView _changesTextView;
        private readonly TextView _publishedTextView;

        private readonly View _divider;

        private readonly LinearLayout _miniImageLayout;
        private readonly LinearLayout _link1Layout;
        private readonly LinearLayout _link2Layout;
        private readonly LinearLayout _link3Layout;
        private readonly LinearLayout _link4Layout;
        private readonly ImageView _link1Image;
        private readonly ImageView _link2Image;
        private readonly ImageView _link3Image;
        private readonly ImageView _link4Image;
        private readonly TextView _link1Text;
        private readonly TextView _link2Text;
        private readonly TextView _link3Text;
        private readonly TextView _link4Text;

        private readonly TextView _extraItemsCountText;

        private readonly ImageButton _moreButton;
        private readonly ImageButton _playVideoButton;
        private readonly LinearLayout _expandButtonView;
        private readonly ImageButton _expandButton;
        private readonly Button _editButton;
        private readonly RecyclerView _extraItemsList;

        /// <summary>
        /// Starts false, so a new card is collapsed. ExpandClicked and SetDeviceLinks both read it.
        /// </summary>
        private bool _isExpanded;
        /// <summary>
        /// Replaced on each Initialize, and every handler reads the current value.
        /// </summary>
        private StudioAppItemViewModel _viewModel;
        private readonly IFragmentController _fragmentController;
        #endregion
    }
}
