/*
 * Edit-time view model for a slider widget that maps each UI property onto the element's
 * SliderElementProperties or the bound action's value constraint. Orientation drives the minimum
 * size and swaps width and height when it changes. It is set through the style selector, whose two
 * entries are vertical and horizontal. Value is a local preview that starts at the midpoint of the
 * constraint range and is not written to the element.
 */
using System.Collections.Generic;
using System.Linq;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class SliderEditVM : WidgetEditVM, ISlider
    {
        private double value;
        private StyleHolder selectedStyle;

        /// <summary>
        /// A horizontal slider needs at least 30 wide by 15 high, a vertical one 15 wide by 30
        /// high.
        /// </summary>
        protected override double MinHeight => Orientation == InterfaceElement.OrientationType.Horizontal ? 15 : 30;
        protected override double MinWidth => Orientation == InterfaceElement.OrientationType.Horizontal ? 30 : 15;

        public override string FriendlyTypeName => WidgetInfo.Slider.DisplayName;
        public override string Description => WidgetInfo.Slider.Description;

        private SliderElementProperties CastElementProperties => (SliderElementProperties)element.ElementProperties;

        public InterfaceElement.OrientationType Orientation
        {
            get => CastElementProperties.ElementOrientation;
            set
            {
                // The old value is captured first so the size swap runs only on a real change: a
                // 200 by 30 horizontal slider becomes 30 by 200 when set to vertical. The
                // notifications below fire even when the value is unchanged.
                var orig = Orientation;
                CastElementProperties.ElementOrientation = value;
                if (orig != value)
                {
                    var temp = ElementWidth;
                    ElementWidth = ElementHeight;
                    ElementHeight = temp;
                }

                OnPropertyChanged(nameof(Orientation));
                OnPropertyChanged(nameof(IsHorizontal));
                OnPropertyChanged(nameof(IsVertical));
            }
        }

        public bool IsHorizontal => Orientation == InterfaceElement.OrientationType.Horizontal;
        public bool IsVertical => Orientation == InterfaceElement.OrientationType.Vertical;

        public string PrimaryColor
        {
            get => CastElementProperties.PrimaryColor;
            set
            {
                CastElementProperties.PrimaryColor = value;
                OnPropertyChanged(nameof(PrimaryColor));
            }
        }

        /// <summary>
        /// Range and step come from the action's value constraint, not from the element.
        /// </summary>
        public double Max => Action.ValueConstraint.Max;
        public double Min => Action.ValueConstraint.Min;
        public double Interval => Action.ValueConstraint.Interval;

        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Of the shared toolbox, only the primary color and the style (orientation) selector are
        /// shown; the icon, secondary color and line weight members return empty or null defaults.
        /// </summary>
        public bool ShowPrimaryStyleColor => true;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => true;
        public bool ShowIconSelector => false;
        public bool ShowSecondaryIconSelector => false;
        public bool ShowLineWeightSelector => false;

        public StyleHolder SelectedStyle
        {
            get => selectedStyle;
            set
            {
                // Null is ignored and the last selection kept; a real choice sets Orientation,
                // which also swaps the size when it differs.
                if (value != null)
                {
                    selectedStyle = value;
                    OnPropertyChanged(nameof(SelectedStyle));
                    Orientation = (InterfaceElement.OrientationType) selectedStyle.Style;
                }
            }
        }

        public string SelectedIcon { get; set; }
        public List<string> Icons => null;

        public string SelectedSecondaryIcon { get; set; }

        public int LineWeight { get; set; }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToolboxColorLabel);
        public string SecondaryColorLabel => "";
        public string StyleLabel => I18N.String(I18N.LayoutEditorOrientationLabel);
        public string IconLabel => "";
        public string SecondaryIconLabel => "";
        public string LineWeightLabel => "";

        public string SecondaryColor { get; set; } = "";

        public List<StyleHolder> Styles { get; } = new List<StyleHolder>()
        {
            new StyleHolder(){DisplayName = I18N.String(I18N.LayoutEditorOrientationVerticalLabel), Style = InterfaceElement.OrientationType.Vertical},
            new StyleHolder(){DisplayName = I18N.String(I18N.LayoutEditorOrientationHorizontalLabel), Style = InterfaceElement.OrientationType.Horizontal}
        };

        public SliderEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
            // The preview starts at the middle of the range: Min 0 and Max 100 give 50.
            Value = Min + ((Max - Min) / 2.0f);

            // The field is set directly, so no orientation change or size swap runs during
            // construction; Single throws unless the stored orientation matches exactly one of the
            // two styles.
            selectedStyle = Styles.Single(s => (InterfaceElement.OrientationType)s.Style == Orientation);
        }

        public void HandleUpdate()
        {
            
        }
    }
}
