/*
 * A button that can swap itself for a spinner while work runs. It inflates a layout with a tinted
 * background, a Button and a ProgressBar, and takes its colors from the progressButton styleable
 * and its label from android:text. SetLoading hides the button, shows the spinner and disables
 * input. Enabled keeps the caller's choice in _enabled so that ending loading never re-enables a
 * button the caller disabled.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Utils;
using static Android.Resource;

namespace Talratix.Droid.Views
{
    sealed class ProgressButton : RelativeLayout
    {
        readonly FrameLayout _background;
        readonly Button _button;
        readonly ProgressBar _spinner;
        /// <summary>
        /// The caller's enabled choice, kept apart from loading so SetLoading can restore it.
        /// </summary>
        bool _enabled = true;

        /// <summary>
        /// Reports true only when both the caller allows it and the inner button is enabled, so it
        /// reads false while loading.
        /// </summary>
        public override bool Enabled
        { get { return _button.Enabled && _enabled; } set { _enabled = value; _button.Enabled = value; _background.Enabled = value; } }

        public ProgressButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var inflater = (LayoutInflater) context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.ProgressButton, this, true);
            _background = FindViewById<FrameLayout>(Resource.Id.progressButtonBkg);
            _button = FindViewById<Button>(Resource.Id.progressButton);
            _spinner = FindViewById<ProgressBar>(Resource.Id.progressButtonSpinner);

            // Indices 0 and 1 are positions within the progressButton styleable; when absent, the
            // primary background and text colors are used.
            TypedArray attributes = context.ObtainStyledAttributes(attrs, Resource.Styleable.progressButton, 0, 0);
            int bkgColor = attributes.GetResourceId(0, Resource.Color.progress_button_background_primary);
            int textColor = attributes.GetResourceId(1, Resource.Color.progress_button_text_primary);

            // Reads the standard android:text from the same XML so the label can be set on this
            // custom view.
            TypedArray inheritedAttributes = context.ObtainStyledAttributes(attrs, new[]{Android.Resource.Attribute.Text});

            _background.BackgroundTintList = UiUtil.GetCompatColorStateList(Context, bkgColor);
            _button.Text = inheritedAttributes.GetText(0);
            ColorStateList buttonColors = UiUtil.GetCompatColorStateList(context, textColor);
            _button.SetTextColor(buttonColors);
            // The spinner takes the text colors so it matches the label it replaces.
            _spinner.IndeterminateTintList = buttonColors;
        }

        /// <summary>
        /// Invisible, not Gone, keeps both children's space so the control doesn't resize. For
        /// example, after Enabled = false, SetLoading(false) shows the button but leaves it
        /// disabled.
        /// </summary>
        public void SetLoading(bool loading)
        {
            _button.Enabled = _enabled && !loading;
            _background.Enabled = _enabled && !loading;
            _button.Visibility = loading ? ViewStates.Invisible : ViewStates.Visible;
            _spinner.Visibility = loading ? ViewStates.Visible : ViewStates.Invisible;
        }

        public void SetOnClick(EventHandler click)
        {
            _button.Click += click;
        }
    }
}
