/*
 * Styles a switch from the view model's height and primary color and keeps its checked state in
 * step with a boolean value. Thumb and track sizes derive from ElementHeight times pixelUnit
 * through the ratio constants, and the track color follows the checked state. A user toggle writes
 * the value and calls HandleUpdate. A view model change sets Checked through the binding, and the
 * check in the handler keeps that from counting as a new update.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Talratix.Droid.Common;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using Top.Defaults.Drawabletoolbox;
using static Android.Resource;
using Color = Android.Graphics.Color;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
    class ToggleSwitchView : Switch, IBoundView
    {
        private const double TrackToViewHeightRatio = 0.7;
        private const double ThumbStrokeToThumbRatio = 0.05;
        /// <summary>
        /// The thumb diameter is this fraction of the element height; for example, a 40-pixel
        /// element gives 37.08, which the cast truncates to 37.
        /// </summary>
        private const double ThumbShrinkRatio = 0.927;

        private readonly List<Binding> _bindings = new List<Binding>();

        public ToggleSwitchView(Context context, ToggleSwitchVM element, int pixelUnit) : base(context)
        {
            // The checked state comes first, so it gets the primary color, and the unchecked state
            // falls through to gray30.
            var states = new[]
            {
                new[] {Attribute.StateChecked},
                new[] {-Attribute.StateChecked},
            };
            var colors = new[]
            {
                (int) Color.ParseColor(element.PrimaryColor),
                Context.GetColor(Resource.Color.gray30),
            };

            var elementHeightInPixel = element.ElementHeight * pixelUnit;
            var thumbSizeInPixel = (int) (element.ElementHeight * pixelUnit * ThumbShrinkRatio);

            // The thumb's stroke is 5% of the element height, so a 40-pixel element gets a 2-pixel
            // grey outline.
            ThumbDrawable = new DrawableBuilder().Oval()
                .Size(thumbSizeInPixel, thumbSizeInPixel)
                .SolidColor(Context.GetColor(Resource.Color.gray00))
                .StrokeWidth((int) (elementHeightInPixel * ThumbStrokeToThumbRatio))
                .StrokeColor(Context.GetColor(Resource.Color.gray20))
                .Ripple(true)
                .RippleColor((int) Color.ParseColor(element.PrimaryColor))
                .Build();
            // For a 40-pixel element the track is 28 pixels with a 14-pixel corner radius, which
            // makes its ends fully round. Its transparent stroke is 40 × 0.3 = 12 pixels.
            var trackHeight = (int) (elementHeightInPixel * TrackToViewHeightRatio);
            TrackDrawable = new DrawableBuilder().Rectangle()
                .SolidColorStateList(new ColorStateList(states, colors))
                .CornerRadius(trackHeight / 2)
                .StrokeColor((int) Color.Transparent)
                .StrokeWidth((int) (elementHeightInPixel * (1 - TrackToViewHeightRatio)))
                .Build();

            // Checked changes from the binding also fire this handler; they already match the
            // view model value, so they are skipped.
            CheckedChange += (sender, args) =>
            {
                if (element.Value == Checked)
                {
                    return;
                }
                element.Value = Checked;
                element.HandleUpdate();
            };

            // The binding sets Checked whenever Value changes, and the CheckedChange handler above
            // then ignores that change.
            _bindings.Add(new Binding<bool, bool>(element, () => element.Value).WhenSourceChanges(() => Checked = element.Value));
        }

        public void DisposeAndClearBindings()
        {
            _bindings.DetatchAndClear();
        }

        public int GetUniqueId()
        {
            return GetHashCode();
        }
    }
}
