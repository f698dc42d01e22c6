/*
 * Builds an empty-state panel from EmptyStateViewLayout and fills it from the drawableSrc,
 * titleText and summaryText XML attributes. The title and summary drop out of the layout when they
 * are empty. An optional list of action buttons is shown through a RecyclerView, whose adapter
 * turns each EmptyStateActionButton into a button wired to its EventHandler.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Talratix.Droid.Utils;
using GalaSoft.MvvmLight.Helpers;
using Android.Graphics;
using Android.Support.V7.Widget;
using Java.Lang.Annotation;

namespace Talratix.Droid.Common
{
    /// <summary>
    /// An EmptyStateView is an reusable chunk of UI that should be used when it needs to be shown that a particular RecyclerView
    /// is empty. For example, a search should use them when the search return no results.
    /// This class has wrapper to hide the visual boilerplate of connecting to the RecyclerView visibility as well as provide
    /// a method to set a standard text display for when search results are empty.
    /// </summary>
    sealed class EmptyStateView : RelativeLayout
    {
        private readonly ImageView _emptyStateDrawable;
        private readonly TextView _emptyStateTitle;
        private readonly TextView _emptyStateSummary;
        private readonly RecyclerView _emptyStateActionList;

        public EmptyStateView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            LayoutInflater.FromContext(Context).Inflate(Resource.Layout.EmptyStateViewLayout, this, true);
            _emptyStateDrawable = FindViewById<ImageView>(Resource.Id.esv_drawable);
            _emptyStateTitle = FindViewById<TextView>(Resource.Id.esv_text_title);
            _emptyStateSummary = FindViewById<TextView>(Resource.Id.esv_text_summary);
            _emptyStateActionList = FindViewById<RecyclerView>(Resource.Id.esv_action_items);

            // The styleable attributes are optional: drawableSrc falls back to search_no_results,
            // and a missing title or summary comes back as null, which SetText treats as absent.
            var arr = context.ObtainStyledAttributes(attrs, Resource.Styleable.emptyStateView, 0, 0);
            SetEmptyStateDrawable(arr.GetResourceId(Resource.Styleable.emptyStateView_drawableSrc, Resource.Drawable.search_no_results));
            SetText(arr.GetString(Resource.Styleable.emptyStateView_titleText), arr.GetString(Resource.Styleable.emptyStateView_summaryText));
        }

        public void SetEmptyStateDrawable(int drawableResource)
        {
            _emptyStateDrawable.Hide();
        }

        /// <summary>
        /// The title is parsed as HTML through UiUtil.FromHtml, while the summary is set as plain
        /// text; a null or empty value makes that view Gone, so it takes no space.
        /// </summary>
        public void SetText(string title, string summary = null)
        {
            if (!string.IsNullOrEmpty(title))
            {
                _emptyStateTitle.Visibility = ViewStates.Visible;
                _emptyStateTitle.TextFormatted = UiUtil.FromHtml(title);
            }
            else
            {
                _emptyStateTitle.Visibility = ViewStates.Gone;
            }

            if (!string.IsNullOrEmpty(summary))
            {
                _emptyStateSummary.Visibility = ViewStates.Visible;
                _emptyStateSummary.Text = summary;
            }
            else
            {
                _emptyStateSummary.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Each call installs a new LinearLayoutManager and a new adapter; the adapter keeps a
        /// reference to the given list rather than a copy, and nothing here notifies it of later
        /// changes to that list.
        /// </summary>
        public void SetActionButtons(IList<EmptyStateActionButton> actionButtons)
        {
            _emptyStateActionList.SetLayoutManager(new LinearLayoutManager(Context));
            _emptyStateActionList.SetAdapter(new EmptyStateViewArrayAdapter(Context, actionButtons));
        }

        /// <summary>
        /// Pairs a string resource id for the button label with the handler to run when the button
        /// is clicked.
        /// </summary>
        internal class EmptyStateActionButton
        {
            public int TextResource { get; }
            public EventHandler Action { get; }
            public EmptyStateActionButton(int textResource, EventHandler action)
            {
                TextResource = textResource;
                Action = action;
            }
        }

        /// <summary>
        /// Every row uses the same layout, so viewType is ignored, and ItemCount follows the list's
        /// current Count.
        /// </summary>
        class EmptyStateViewArrayAdapter : RecyclerView.Adapter
        {
            private readonly Context _context;
            private readonly IList<EmptyStateActionButton> _items;

            public EmptyStateViewArrayAdapter(Context context, IList<EmptyStateActionButton> items)
            {
                _context = context;
                _items = items;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var currentItem = _items[position];

                // Rows are recycled, so the text and a new click listener are set on every bind,
                // replacing whatever the row showed before.
                var actionButton = holder.ItemView.FindViewById<Button>(Resource.Id.esv_actionbutton);
                actionButton.SetText(currentItem.TextResource);
                actionButton.SetOnClickListener(new ButtonOnCLickListener(currentItem.Action));
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var cellView = LayoutInflater.From(_context).Inflate(Resource.Layout.EmptyStateActionLayout, parent, false);
                return new CachingViewHolder(cellView);
            }

            public override int ItemCount => _items.Count;

            class ButtonOnCLickListener : Java.Lang.Object, View.IOnClickListener
            {
                private readonly EventHandler _buttonAction;

                public ButtonOnCLickListener(EventHandler buttonAction)
                {
                    _buttonAction = buttonAction;
                }

                public void OnClick(View v)
                {
                    // The clicked button is passed as the sender and EventArgs.Empty as the
                    // arguments.
                    _buttonAction(v, EventArgs.Empty);
                }
            }
        }
    }
}
