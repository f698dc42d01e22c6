/*
 * Builds a labeled round indicator whose fill color reflects a boolean view model value. The
 * label's style, size, color and alignment are read from the view model once at construction,
 * while its text stays bound to Label. The light's fill is a color state list keyed on the enabled
 * state. The Value binding toggles the light's Enabled flag, so true shows the primary color and
 * false the secondary one.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Talratix.Droid.Common;
using static Talratix.Model.InterfaceElement;
using Talratix.ViewModel.AppInterface.ControlPanel;
using GalaSoft.MvvmLight.Helpers;
using Top.Defaults.Drawabletoolbox;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views
{
    class IndicatorLightView : FrameLayout, IBoundView
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public IndicatorLightView(Context context, IndicatorLightVM viewModel, int pixelUnit) : base(context)
        {
            var view = LayoutInflater.FromContext(context).Inflate(Resource.Layout.element_indicator_light, this);

            var label = view.FindViewById<TextView>(Resource.Id.label);
            var indicatorLight = view.FindViewById<View>(Resource.Id.indicator_light);

            // Each supported weight maps to one text style, and any other value throws, so a new
            // weight needs its own case here.
            switch (viewModel.TextWeight)
            {
                case TextWeightType.Regular:
					label.SetTextAppearance(Resource.Style.TalratixBody);
                    break;
                case TextWeightType.Bold:
					label.SetTextAppearance(Resource.Style.TalratixBodyBold);
                    break;
                case TextWeightType.Italic:
					label.SetTextAppearance(Resource.Style.TalratixBodyItalic);
                    break;
                case TextWeightType.BoldItalic:
					label.SetTextAppearance(Resource.Style.TalratixBodyBoldItalic);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            _bindings.Add(new Binding<object, object>(viewModel, () => viewModel.Label, label, () => label.Text));

            label.TextSize = viewModel.TextSize;
            // ParseColor throws on a string it cannot parse, so TextColor must be a valid color
            // string such as "#FF0000".
            label.SetTextColor(Color.ParseColor(viewModel.TextColor));
            label.Gravity = AppDetailControlPanelPageFragment.GetGravity(viewModel.HorizontalTextAlignment, viewModel.VerticalTextAlignment);

            // Android uses the first state set that matches, so an enabled view takes the first
            // color and every other view falls through to the negated entry.
            var states = new[]
            {
                new[] {Android.Resource.Attribute.StateEnabled},
                new[] {-Android.Resource.Attribute.StateEnabled },
            };
            // The order matches the states above: the primary color for enabled and the secondary
            // color for disabled.
            var colors = new int[]
            {
                (int)Color.ParseColor(viewModel.PrimaryColor),
                (int)Color.ParseColor(viewModel.SecondaryColor),
            };
            var backgroundColors = new ColorStateList(states, colors);

            // The grey outline is two pixel units wide in both states, so the light's edge stays
            // visible whichever fill is shown.
            indicatorLight.Background = new DrawableBuilder().Oval().SolidColorStateList(backgroundColors).StrokeColor(Context.GetColor(Resource.Color.gray50)).StrokeWidth(2 * pixelUnit).Build();

            // Binding Value to Enabled, rather than setting a color directly, lets the state list
            // pick the fill each time the value changes.
            _bindings.Add(new Binding<bool, bool>(viewModel, () => viewModel.Value, indicatorLight, () => indicatorLight.Enabled));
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
