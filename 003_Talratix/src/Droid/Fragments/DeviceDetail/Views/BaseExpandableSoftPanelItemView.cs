/*
 * Provides a card for soft-panel list items that switches between a collapsed summary row and an
 * expanded panel, keeping the expanded flag on the bound element view model rather than on the
 * view. The constructor inflates one shared layout and finds the title, value and description text
 * views plus three view stubs, which subclasses either inflate or hide. It also wires one click
 * listener to the collapsed row, the expanded container and the close button. SetData must run
 * before Expanded is read or set, because both go through the view model it assigns. SetData also
 * clears earlier bindings, registers the view with the host fragment and rebinds the
 * enabled/disabled colouring.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Content;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.Droid.Utils;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    internal abstract class BaseExpandableSoftPanelItemView : FrameLayout, IBoundView
    {
        /// <summary>
        /// The list position given to SetData, passed as the argument of ExpandedStateChanged so a
        /// listener can tell which item toggled.
        /// </summary>
        private int _position;
        /// <summary>
        /// Flips the parent's Expanded flag on each click, whichever of the three click targets
        /// received it.
        /// </summary>
        private class ExpandCollapseOnCLickListener : Java.Lang.Object, IOnClickListener
        {
            private readonly View _expandedView;
            private readonly BaseExpandableSoftPanelItemView _parentView;

            public ExpandCollapseOnCLickListener(View expandedView, BaseExpandableSoftPanelItemView parentView)
            {
                _expandedView = expandedView;
                _parentView = parentView;
            }

            public void OnClick(View v)
            {
                _parentView.Expanded = !_parentView.Expanded;
            }
        }

        protected TextView CollapsedTitle;
        protected TextView CollapsedValue;
        protected TextView CollapsedSupportingInfo;
        protected TextView ExpandedTitle;
        protected TextView ExpandedDescription;
        protected LayoutInflater Inflater;
        protected ViewStub CommandViewStub;
        protected ViewStub RVariableViewStub;
        protected ViewStub RwVariableViewStub;
        protected BaseFragment HostFragment;

        private BaseSoftPanelElementViewModel _viewModel;

        /// <summary>
        /// The value is stored on the element view model, so it survives when this view is recycled
        /// for another element. Setting it only raises ExpandedStateChanged; in this code
        /// visibility changes only in SetData, so a listener must cause a rebind for the change to
        /// show.
        /// </summary>
        public bool Expanded
        {
            get => _viewModel.Expanded;
            protected set
            {
                _viewModel.Expanded = value;
                ExpandedStateChanged?.Invoke(this, _position);
            }
        }

        private readonly RelativeLayout _expandedContainer;
        private readonly FrameLayout _expandedContentContainer;
        private readonly LinearLayout _collapsedContainer;

        /// <summary>
        /// Raised with the stored position on every set of Expanded, even when the value does not
        /// change.
        /// </summary>
        public event EventHandler<int> ExpandedStateChanged;

        /// <summary>
        /// Bindings owned by this view. They are cleared at the start of each SetData and by
        /// DisposeAndClearBindings, so subclasses add theirs only after calling SetData.
        /// </summary>
        protected List<Binding> Bindings = new List<Binding>();

        /// <summary>
        /// The layout is inflated with this view as its root, so the FindViewById calls that follow
        /// search its children. The three view stubs stay uninflated so that each subclass can pick
        /// one.
        /// </summary>
        protected BaseExpandableSoftPanelItemView(Context context) : base(context)
        {
            Inflater = LayoutInflater.From(Context);
            Inflater.Inflate(Resource.Layout.soft_panel_item_view, this);
            _collapsedContainer = FindViewById<LinearLayout>(Resource.Id.collapseSoftPanelLinearLayout);
            CollapsedTitle = FindViewById<TextView>(Resource.Id.pvarCollapsedTitleTV);
            CollapsedValue = FindViewById<TextView>(Resource.Id.pvarCollapsedValueTV);
            CollapsedSupportingInfo = FindViewById<TextView>(Resource.Id.pvarCollapsedSupportingInfoTV);
            _expandedContainer = FindViewById<RelativeLayout>(Resource.Id.expandSoftPanelRelativeLayout);
            _expandedContentContainer = FindViewById<FrameLayout>(Resource.Id.softPanelExpandedItemContainerFrameLayout);
            ExpandedTitle = FindViewById<TextView>(Resource.Id.pvarExpandedTitleTV);
            ExpandedDescription = FindViewById<TextView>(Resource.Id.pvarExpandedDescriptionTV);
            CommandViewStub = FindViewById<ViewStub>(Resource.Id.expandedCommandViewStub);
            RVariableViewStub = FindViewById<ViewStub>(Resource.Id.expandedRVariableViewStub);
            RwVariableViewStub = FindViewById<ViewStub>(Resource.Id.expandedRwVariableViewStub);
            // A single listener instance serves all three targets, so each of them toggles the
            // same flag.
            var expandCollapseOnClickListener = new ExpandCollapseOnCLickListener(_expandedContainer, this);
            var closeButton = FindViewById<ImageButton>(Resource.Id.closeButton);
            _expandedContainer.SetOnClickListener(expandCollapseOnClickListener);
            closeButton.SetOnClickListener(expandCollapseOnClickListener);
            _collapsedContainer.SetOnClickListener(expandCollapseOnClickListener);
        }

        /// <summary>
        /// Rebinds a recycled view to a new element. Old bindings are detached first, so callbacks
        /// from the previous element's view models can no longer change this view.
        /// </summary>
        public void SetData(BaseSoftPanelElementViewModel element, BaseSoftPanelViewModel softPanelViewModel, BaseFragment hostFragment, int position)
        {
            BindingHelpers.DetatchAndClear(Bindings);
            HostFragment = hostFragment;
            // Registering makes the view reachable from the fragment through IBoundView, for
            // example for DisposeAndClearBindings.
            HostFragment.AddBoundView(this);
            // This must be assigned before Expanded is read below, because the getter dereferences
            // this field.
            _viewModel = element;
            _position = position;
            // Shows exactly one container, chosen from the element's stored flag; for example, an
            // element left expanded is drawn expanded again when it scrolls back into view.
            if (Expanded)
            {
                _expandedContainer.Show();
                _collapsedContainer.Hide();
            }
            else
            {
                _expandedContainer.Hide();
                _collapsedContainer.Show();
            }

            // Recolours both containers and the titles whenever SoftPanelEnabled changes. When the
            // panel is disabled, the expanded content container is also hidden, so its controls
            // cannot be used.
            Bindings.Add(this.SetBinding(() => softPanelViewModel.SoftPanelEnabled)
                      .WhenSourceChanges(() =>
                       {
                           if (softPanelViewModel.SoftPanelEnabled)
                           {
                               _expandedContainer.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.soft_panel_background_color));
                               _collapsedContainer.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.soft_panel_background_color));
                               CollapsedTitle.SetTextColor(UiUtil.GetCompatColor(Context, Resource.Color.primary_text));
                               CollapsedValue.SetTextColor(UiUtil.GetCompatColor(Context, Resource.Color.primary_text));
                               ExpandedTitle.SetTextColor(UiUtil.GetCompatColor(Context, Resource.Color.primary_text));
                               _expandedContentContainer.Show();
                           }
                           else
                           {
                               _expandedContainer.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.disabled_soft_panel_background_color));
                               _collapsedContainer.SetBackgroundColor(UiUtil.GetCompatColor(Context, Resource.Color.disabled_soft_panel_background_color));
                               CollapsedTitle.SetTextColor(UiUtil.GetCompatColor(Context, Resource.Color.disabled_text));
                               CollapsedValue.SetTextColor(UiUtil.GetCompatColor(Context, Resource.Color.disabled_text));
                               ExpandedTitle.SetTextColor(UiUtil.GetCompatColor(Context, Resource.Color.disabled_text));
                               _expandedContentContainer.Hide();
                           }
                       }));

        }

        /// <summary>
        /// The IBoundView entry point for dropping this view's bindings without rebinding it.
        /// </summary>
        public void DisposeAndClearBindings()
        {
            BindingHelpers.DetatchAndClear(Bindings);
        }

        /// <summary>
        /// The id comes from the object hash code, so it identifies this view instance, not the
        /// element bound to it.
        /// </summary>
        public int GetUniqueId() => GetHashCode();
    }
}
