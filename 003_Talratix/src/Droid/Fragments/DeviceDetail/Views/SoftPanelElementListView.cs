/*
 * Lists a service's soft panel elements in a vertical RecyclerView, one row per command, read-only
 * or read-write element. SetAdapter stores the view model, host fragment and token, then wires a
 * ViewTypeRecyclerAdapter with three callbacks: GetItemType maps each element's type to a view
 * type, CreateViewHolder builds the matching item view, and BindElementViewHolder fills it and
 * sets its visibility. Rows marked Advanced are shown or hidden live with the view model's
 * EnableAdvanceOptions, and a row's expanded-state change asks the adapter to redraw that row.
 * SetAdapter must run before rows are created, since the callbacks read its fields.
 */
using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Collections.Generic;
using Talratix.Droid.Adapters;
using System.Threading;

namespace Talratix.Droid.Fragments.DeviceDetail.Views
{
    class SoftPanelElementListView : Android.Support.V7.Widget.RecyclerView
    {
        /// <summary>
        /// View-type codes returned by GetItemType and matched in CreateViewHolder; an element type
        /// outside these three throws.
        /// </summary>
        protected const int ItemTypeRPvar = 10001;
        protected const int ItemTypeRwPvar = 10002;
        protected const int ItemTypeCommand = 10003;

        /// <summary>
        /// Each holder keeps its advanced-options binding under this key, so the next bind can
        /// remove it.
        /// </summary>
        protected const string AdvancedOptionsBindingKey = "advancedOptions";

        protected BaseSoftPanelViewModel ViewModel;
        protected BaseFragment HostFragment;
        private ObservableRecyclerAdapter<BaseSoftPanelElementViewModel, CachingViewHolder> _adapter;
        private CancellationToken _cancellationToken;

        public SoftPanelElementListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SoftPanelElementListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            SetLayoutManager(new LinearLayoutManager(Context));
        }


        #region Recycler View

        /// <summary>
        /// Runs on every bind of a recycled holder, so it first undoes what the previous bind
        /// attached: the saved binding and the expanded-state handler.
        /// </summary>
        private void BindElementViewHolder(CachingViewHolder holder, BaseSoftPanelElementViewModel element, int position)
        {
            // Remove old binding
            holder.DeleteBinding(AdvancedOptionsBindingKey);

            var showIfAdvanced = false;

            var view = holder.ItemView as BaseExpandableSoftPanelItemView;
            if (view == null)
            {
                // CreateViewHolder builds only subclasses of BaseExpandableSoftPanelItemView, so
                // any other item view is rejected here.
                throw new InvalidOperationException("SoftPanelElementListView elements must be of base type BaseExpandableSoftPanelItemView");
            }

            // Remove old expanded state changed event handler
            view.ExpandedStateChanged -= ItemViewOnExpandedStateChanged;

            switch (element.Type)
            {
                case BaseSoftPanelElementViewModel.SoftPanelElementType.Command:
                    var commandElement = element as CommandViewModel;
                    var commandView = holder.ItemView as CommandItemView;
                    // If either cast fails, the row is left unfilled and is treated as
                    // non-advanced, so it is shown.
                    if (commandElement != null && commandView != null)
                    {
                        commandView.SetCommand(commandElement, ViewModel, HostFragment, position);
                        showIfAdvanced = commandElement.CommandDef.Advanced;
                    }
                    break;

                case BaseSoftPanelElementViewModel.SoftPanelElementType.ReadonlyPvar:
                    var rPvarElement = element as VariableViewModel;
                    var rPvarView = holder.ItemView as RPvarItemView;
                    if (rPvarElement != null && rPvarView != null)
                    {
                        rPvarView.SetVariable(rPvarElement, ViewModel, HostFragment, position);
                        showIfAdvanced = rPvarElement.VariableDef.Advanced;
                    }
                    break;

                case BaseSoftPanelElementViewModel.SoftPanelElementType.ReadWritePvar:
                    var rwPvarElement = element as VariableViewModel;
                    var rwPvarView = holder.ItemView as RwPvarItemView;
                    if (rwPvarElement != null && rwPvarView != null)
                    {
                        rwPvarView.SetVariable(rwPvarElement, ViewModel, HostFragment, position);
                        showIfAdvanced = rwPvarElement.VariableDef.Advanced;
                    }
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Add new expanded state changed event handler
            view.ExpandedStateChanged += ItemViewOnExpandedStateChanged;

            if (showIfAdvanced)
            {
                // Advanced rows follow EnableAdvanceOptions live; ordinary rows are always
                // shown.
                var binding = this.SetBinding(() => ViewModel.EnableAdvanceOptions).WhenSourceChanges(() =>
                {
                    if (ViewModel.EnableAdvanceOptions)
                    {
                        holder.Show();
                    }
                    else
                    {
                        holder.Hide();
                    }
                });

                // Save Binding into holder to dispose later
                holder.SaveBinding(AdvancedOptionsBindingKey, binding);
            }
            else
            {
                // Shown explicitly because a recycled holder may have been hidden while an
                // advanced element was bound to it.
                holder.Show();
            }
        }

        /// <summary>
        /// Lists the elements of one service; each row's view type follows its element's type.
        /// </summary>
        public void SetAdapter(IList<BaseSoftPanelElementViewModel> elements, BaseSoftPanelViewModel viewModel, BaseFragment hostFragment, CancellationToken cancellationToken)
        {
            // Stored first because CreateViewHolder and BindElementViewHolder read these fields
            // when rows appear.
            ViewModel = viewModel;
            HostFragment = hostFragment;
            _cancellationToken = cancellationToken;
            _adapter = new ViewTypeRecyclerAdapter<BaseSoftPanelElementViewModel>(elements, BindElementViewHolder, CreateViewHolder, GetItemType);
            // Resolves to the base RecyclerView.SetAdapter, not to this four-argument overload.
            SetAdapter(_adapter);
        }

        private void ItemViewOnExpandedStateChanged(object sender, int position)
        {
            // Makes the adapter rebind that one row, so its new expanded state is laid out.
            _adapter.NotifyItemChanged(position);
        }

        private CachingViewHolder CreateViewHolder(ViewGroup parent, int viewType)
        {
            // Rows fill the width and size their own height, which lets an expanded row grow.
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            BaseExpandableSoftPanelItemView element;

            switch (viewType)
            {
                case ItemTypeRPvar:
                    element = new RPvarItemView(parent.Context);
                    break;
                case ItemTypeRwPvar:
                    // Only read-write and command rows receive the token stored by SetAdapter.
                    element = new RwPvarItemView(parent.Context, _cancellationToken);
                    break;
                case ItemTypeCommand:
                    element = new CommandItemView(parent.Context, _cancellationToken);
                    break;
                default:
                    throw new ArgumentException("Invalid ViewType");
            }

            element.LayoutParameters = layoutParams;
            return new CachingViewHolder(element);
        }

        /// <summary>
        /// Example: a ReadonlyPvar element maps to 10001, which CreateViewHolder turns into an
        /// RPvarItemView.
        /// </summary>
        private int GetItemType(int position, BaseSoftPanelElementViewModel element)
        {
            switch (element.Type)
            {
                case BaseSoftPanelElementViewModel.SoftPanelElementType.Command:
                    return ItemTypeCommand;
                case BaseSoftPanelElementViewModel.SoftPanelElementType.ReadonlyPvar:
                    return ItemTypeRPvar;
                case BaseSoftPanelElementViewModel.SoftPanelElementType.ReadWritePvar:
                    return ItemTypeRwPvar;
                default:
                    throw new ArgumentOutOfRangeException("element", "Invalid soft panel element type");


            }
        }
        #endregion


    }
}
