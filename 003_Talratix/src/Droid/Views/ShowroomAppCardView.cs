/*
 * Fills a showroom card for an app. It shows the description, up to four preview devices in fixed
 * slots, a "+N" count for remaining devices, a list of operation buttons, and an optional video
 * button. SetData binds everything and can be called again when the view is reused. The expand
 * button toggles _isExpanded, which moves the divider, swaps the "+N" count for the full list of
 * remaining devices, and shows or hides the slot captions. Tapping the card opens the app's store
 * detail page, and the play button opens a video player, both through FragmentController.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Fragments.Common.Operations.Abstract;
using Talratix.Droid.Fragments.Showroom;
using Talratix.Droid.Interfaces;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using Serilog;
using Object = Java.Lang.Object;

namespace Talratix.Droid.Views
{
    class ShowroomAppCardView : BaseShowroomItemCardView
    {
        /// <summary>
        /// Holds the model from the last SetData call. The click handlers read it later, so it
        /// always reflects the currently bound item.
        /// </summary>
        private ShowroomAppViewModel _viewModel;
        /// <summary>
        /// Starts collapsed (false) and is flipped only by ExpandButtonViewOnClick. SetData reads
        /// it to decide whether the "+N" count is visible.
        /// </summary>
        private bool _isExpanded;

        public ShowroomAppCardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ShowroomAppCardView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override void SetData(ShowroomItemViewModel item, BaseFragment hostFragment)
        {
            // The cast throws if the card is given any other ShowroomItemViewModel subtype. The
            // model is stored before base.SetData runs.
            _viewModel = (ShowroomAppViewModel) item;
            base.SetData(item, hostFragment);
            AppDescriptionTextView.Text = _viewModel.ShortDescription;
            var preview = _viewModel.PreviewDevices;
            // Fills the four fixed slots from the preview list, passing null for missing entries
            // so SetItem hides them. For example, with two preview devices, slots 1 and 2 are
            // shown and slots 3 and 4 are hidden.
            SetItem(Item1Layout, Item1, Item1Text, preview.Count > 0 ? preview[0] : null);
            SetItem(Item2Layout, Item2, Item2Text, preview.Count > 1 ? preview[1] : null);
            SetItem(Item3Layout, Item3, Item3Text, preview.Count > 2 ? preview[2] : null);
            SetItem(Item4Layout, Item4, Item4Text, preview.Count > 3 ? preview[3] : null);
            AdditionalCountTextView.Text = _viewModel.RemainingDevicesText;
            // The "+N" text shows only when there are remaining devices and the card is collapsed.
            // When expanded, the full list replaces it.
            AdditionalCountTextView.Visibility = BindingHelpers.ConvertBoolToViewState(_viewModel.HasRemainingDevices && !_isExpanded);
            ItemsRecyclerView.SetAdapter(_viewModel.RemainingDevices.GetRecyclerAdapter(BindRemainingItemsViewHolder, Resource.Layout.showroom_card_extra_item_layout));
            OperationsRecyclerView.SetAdapter(BuildOperationsList().GetRecyclerAdapter(BindOperationsViewHolder, Resource.Layout.showroom_card_operation_layout));
            // A new listener is created on each SetData so that it captures the current view
            // model, not one from an earlier binding.
            BaseCard.SetOnClickListener(new OnAppCardClickedListener(_viewModel, FragmentController));
            PlayVideoButton.Visibility = BindingHelpers.ConvertBoolToViewState(_viewModel.HasVideo);
            // Removing before adding keeps a reused card from stacking handlers across repeated
            // SetData calls, so one tap plays once. The same applies to the expand button below.
            PlayVideoButton.Click -= PlayVideoClicked;
            PlayVideoButton.Click += PlayVideoClicked;
            ExpandButtonView.Click -= ExpandButtonViewOnClick;
            ExpandButtonView.Click += ExpandButtonViewOnClick;
        }

        private void PlayVideoClicked(object sender, EventArgs args)
        {
            FragmentController.LaunchFragment(VideoPlayerFragment.NewInstance(_viewModel.VideoUrl),
                nameof(VideoPlayerFragment));
        }

        /// <summary>
        /// A null model hides the slot's whole layout. Otherwise the layout is shown, the icon is
        /// loaded with the base card's Glide transformations, and the name is set.
        /// </summary>
        private void SetItem(LinearLayout itemLayout, ImageView item, TextView itemText,
            ShowroomDeviceLinkItemViewModel vm)
        {
            if (vm == null)
            {
                itemLayout.Hide();
                return;
            }

            itemLayout.Show();
            BindingHelpers.ApplyIconUrl(item, Context, vm.IconUrl, GlideTransformations, 0);
            itemText.Text = vm.Name;
        }

        /// <summary>
        /// Opens the store detail page for the app, identified by its Title.
        /// </summary>
        internal class OnAppCardClickedListener : Object, View.IOnClickListener
        {
            private readonly ShowroomAppViewModel _showroomAppViewModel;
            private readonly IFragmentController _fragmentController;

            public OnAppCardClickedListener(ShowroomAppViewModel showroomAppViewModel,
                IFragmentController fragmentController)
            {
                _showroomAppViewModel = showroomAppViewModel;
                _fragmentController = fragmentController;
            }

            public void OnClick(View v)
            {
                _fragmentController.LaunchFragment(StoreAppDetailFragment.NewInstance(_showroomAppViewModel.Title),
                    nameof(StoreAppDetailFragment));
            }
        }

        /// <summary>
        /// Toggles between collapsed and expanded. Each branch re-anchors the divider, switches the
        /// extras display, swaps the icon and tooltip, and shows or hides the four slot captions.
        /// </summary>
        private void ExpandButtonViewOnClick(object o, EventArgs eventArgs)
        {
            var lp = (RelativeLayout.LayoutParams) Divider.LayoutParameters;
            if (_isExpanded)
            {
                // AddRule with the same verb replaces the previous anchor. So the divider sits
                // below layoutDetail when collapsed and below content_card_bottom when expanded,
                // and the layout params must be reassigned to take effect.
                lp.AddRule(LayoutRules.Below, Resource.Id.layoutDetail);
                Divider.LayoutParameters = lp;

                // Only cards with extra devices swap the "+N" count for the list. With none, both
                // stay as SetData left them.
                if (_viewModel.RemainingDevices.Count > 0)
                {
                    AdditionalCountTextView.Show();
                    ItemsRecyclerView.Hide();
                }

                ExpandButton.SetImageResource(Resource.Drawable.ic_expand_more_24dp);
                ExpandButtonView.SetTooltipText(I18N.String(I18N.CommonExpandButtonToolTipText));
                Item1Text.Hide();
                Item2Text.Hide();
                Item3Text.Hide();
                Item4Text.Hide();
                _isExpanded = false;
            }
            else
            {
                lp.AddRule(LayoutRules.Below, Resource.Id.content_card_bottom);
                Divider.LayoutParameters = lp;

                if (_viewModel.RemainingDevices.Count > 0)
                {
                    AdditionalCountTextView.Hide();
                    ItemsRecyclerView.Show();
                }

                ExpandButton.SetImageResource(Resource.Drawable.ic_expand_less_24dp);
                ExpandButtonView.SetTooltipText(I18N.String(I18N.CommonCollapseButtonToolTipText));

                Item1Text.Show();
                Item2Text.Show();
                Item3Text.Show();
                Item4Text.Show();

                _isExpanded = true;
            }

            // Runs on every toggle, in either direction, with the DApps1 key.
            NumService.Handle(NewUserMessage.Key.DApps1, null);
        }

        /// <summary>
        /// Rows of the remaining-devices list reuse SetItem, so a row looks the same as a preview
        /// slot.
        /// </summary>
        private void BindRemainingItemsViewHolder(CachingViewHolder holder, ShowroomDeviceLinkItemViewModel item,
            int position)
        {
            var layoutItem = holder.FindCachedViewById<LinearLayout>(Resource.Id.layout_itemInner);
            var image = holder.FindCachedViewById<ImageView>(Resource.Id.image_itemInner);
            var textItem = holder.FindCachedViewById<TextView>(Resource.Id.text_itemInner);

            SetItem(layoutItem, image, textItem, item);
        }

        /// <summary>
        /// Each operation row shows the operation's title. Its click runs the operation with the
        /// card's CancellationToken.
        /// </summary>
        private void BindOperationsViewHolder(CachingViewHolder cachingViewHolder, IOperation baseCardOperation,
            int position)
        {
            var button = cachingViewHolder.FindCachedViewById<Button>(Resource.Id.btn_operation);
            button.SetText(baseCardOperation.TitleResource);
            button.SetOnClickListener(new OperationExecuteOnClickListener(Context, baseCardOperation,
                CancellationToken));
        }

        /// <summary>
        /// The app card reports one stat, the number of apps, with its tooltip text.
        /// </summary>
        protected override IList<ItemStat> BuildStatsList()
        {
            return new List<ItemStat>
            {
                new ItemStat(Resource.Drawable.ic_dapp_24dp, I18N.String(I18N.ShwDappsAddedTooltipText),
                    _viewModel.NumApps),
            };
        }

        /// <summary>
        /// Builds a new list on every SetData, holding two operations: share a link, and add this
        /// app by its Title and ApiVersion.
        /// </summary>
        protected IList<IOperation> BuildOperationsList()
        {
            return new List<IOperation>
            {
                new Talratix.Droid.Fragments.Showroom.Operations.CardShareALinkOperation(_viewModel),
                new Talratix.Droid.Fragments.Showroom.Operations.AddAppOperation(_viewModel.Title, _viewModel.ApiVersion,
                    false, FragmentController),
            };
        }
    }
}
