/*
 * A LinearLayout that shows text cut to a maximum number of lines, with a "show more" label that
 * lifts the limit and a "show less" label that restores it. The limit, textAppearance and autoLink
 * come from standard android attributes on the view's own XML, and the labels come from custom
 * attributes with localized fallbacks. After every global layout, RenderText compares the rendered
 * line count with the current limit to decide whether the expand label is needed.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Talratix.Droid.Common
{
    sealed class ExpandableTextView : LinearLayout
    {
        private readonly TextView _expandableText;
        private readonly TextView _expandText;
        private readonly TextView _collapseText;

        /// <summary>
        /// _maxLinesAttrVal keeps the limit from XML (int.MaxValue when it is absent) for
        /// collapsing, while _maxLines tracks the limit currently applied, which becomes
        /// Int32.MaxValue after expanding.
        /// </summary>
        private readonly int _maxLinesAttrVal;
        private int _maxLines;

        public ExpandableTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.ExpandableTextView, this, true);
            _expandableText = FindViewById<TextView>(Resource.Id.ett_text);
            _expandText = FindViewById<TextView>(Resource.Id.ett_expand);
            _collapseText = FindViewById<TextView>(Resource.Id.ett_collapse);

            var arr = context.ObtainStyledAttributes(attrs, Resource.Styleable.expandableTextView, 0, 0);
            SetButtonText(arr.GetString(Resource.Styleable.expandableTextView_expanderText),
                arr.GetString(Resource.Styleable.expandableTextView_collapserText));

            _expandText.Click += ExpandClicked;
            _collapseText.Click += CollapseClicked;

            // Because we are using setMaxLines(), we have to have two different max lines.
            _maxLinesAttrVal = attrs.GetAttributeIntValue("http://schemas.android.com/apk/res/android"
                , "maxLines", int.MaxValue);
            SetMaxLines(_maxLinesAttrVal);

            var textAppearance = attrs.GetAttributeIntValue("http://schemas.android.com/apk/res/android"
                , "textAppearance", 0);
            // A value of 0 means the attribute was absent; otherwise the same appearance is
            // applied to the body and to both labels.
            if (textAppearance != 0)
            {
                _expandableText.SetTextAppearance(textAppearance);
                _expandText.SetTextAppearance(textAppearance);
                _collapseText.SetTextAppearance(textAppearance);
            }

            var autoLink = attrs.GetAttributeIntValue("http://schemas.android.com/apk/res/android"
                , "autoLink", 0);
            if (autoLink != 0)
            {
                // The raw integer is cast directly to the MatchOptions flags.
                _expandableText.AutoLinkMask = (Android.Text.Util.MatchOptions) autoLink;
            }

            // Wait for text to be rendered then render buttons
            _expandableText.ViewTreeObserver.GlobalLayout += (sender, args) =>
            {
                RenderText();
            };
        }

        protected override void DispatchSaveInstanceState(SparseArray container)
        {
            //prevent view state saving to avoid restore crash
        }

        // Entry Point
        public void SetText(string text = "")
        {
            // Setting the text triggers a new layout, after which the GlobalLayout handler decides
            // whether the expand label appears.
            _expandableText.Text = text;
        }

        private void SetMaxLines(int maxLines)
        {
            _maxLines = maxLines;
            _expandableText.SetMaxLines(maxLines);
        }

        private void RenderText()
        {
            // With a maxLines of 3, five lines of text show the expand label. After expanding, the
            // limit is Int32.MaxValue, so the next layout hides the expand label, while the
            // collapse label shown by the click is left unchanged.
            if (_expandableText.LineCount > _maxLines)
            {
                _expandText.Visibility = ViewStates.Visible;
                _collapseText.Visibility = ViewStates.Gone;
            }
            else
            {
                _expandText.Visibility = ViewStates.Gone;
            }
        }

        private void SetButtonText(string expandText, string collapseText)
        {
            if (!string.IsNullOrEmpty(expandText))
            {
                _expandText.Text = expandText;
            }
            else
            {
                _expandText.Text = I18N.String(I18N.ShwContentExpanderShowMore);
            }

            if (!string.IsNullOrEmpty(collapseText))
            {
                _collapseText.Text = collapseText;
            }
            else
            {
                _collapseText.Text = I18N.String(I18N.ShwContentExpanderShowLess);
            }
        }

        private void ExpandClicked(object sender, EventArgs e)
        {
            _expandText.Visibility = ViewStates.Gone;
            _collapseText.Visibility = ViewStates.Visible;
            // Expanding removes the limit entirely rather than setting it to the text's line
            // count.
            SetMaxLines(Int32.MaxValue);
        }

        private void CollapseClicked(object sender, EventArgs e)
        {
            _expandText.Visibility = ViewStates.Visible;
            _collapseText.Visibility = ViewStates.Gone;
            SetMaxLines(_maxLinesAttrVal);
        }
    }
}
