/*
 * Edit-time view model for a straight line element, horizontal or vertical. Orientation decides
 * which dimension is the line's length and which its thickness: the length is the stored width or
 * height, and the thickness is LineWeight. The resize mode, minimum sizes and visible size fields
 * follow from that. The style selector sets orientation, and each property that depends on it is
 * re-announced on change.
 */
using System.Collections.Generic;
using System.Linq;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class StaticLineEditVM : PageElementEditVM, IStaticLine
    {
        public override int ElementWidth
        {
            // The width of a vertical line is its thickness, so it reads LineWeight instead of the
            // stored width.
            get => Orientation==InterfaceElement.OrientationType.Horizontal ? element.ElementProperties.Width : LineWeight;
            set
            {
                // Both stored dimensions get the same value, so the length carries over when
                // orientation flips: setting a horizontal line to 120 stores 120 as width and
                // height, and after switching to vertical ElementHeight reads 120 while
                // ElementWidth reads LineWeight.
                base.ElementWidth = value;
                base.ElementHeight = value;
            }
        }

        public override int ElementHeight
        {
            get => Orientation==InterfaceElement.OrientationType.Horizontal ? LineWeight : element.ElementProperties.Height;
            set
            {
                base.ElementHeight = value;
                base.ElementWidth = value;
            }
        }

        /// <summary>
        /// Resizing is limited to the length axis.
        /// </summary>
        public override ResizeMode ResizeMode => Orientation == InterfaceElement.OrientationType.Horizontal ? ResizeMode.X : ResizeMode.Y;

        /// <summary>
        /// Thickness may go down to 1, while length needs at least 10.
        /// </summary>
        protected override double MinHeight => Orientation == InterfaceElement.OrientationType.Horizontal ? 1 : 10;
        protected override double MinWidth => Orientation == InterfaceElement.OrientationType.Horizontal ? 10 : 1;
        public override bool ShowHeight => Orientation == InterfaceElement.OrientationType.Vertical;
        public override bool ShowWidth => Orientation == InterfaceElement.OrientationType.Horizontal;

        private InterfaceElement.OrientationType Orientation
        {
            get => CastElementProperties.ElementOrientation;
            set
            {
                // Sizes, resize mode and visible fields all read Orientation, so each is announced
                // to keep bound size fields and handles current.
                CastElementProperties.ElementOrientation = value;
                OnPropertyChanged(nameof(Orientation));
                OnPropertyChanged(nameof(ShowHeight));
                OnPropertyChanged(nameof(ShowWidth));
                OnPropertyChanged(nameof(ResizeMode));
                OnPropertyChanged( nameof(ElementWidth));
                OnPropertyChanged(nameof(ElementHeight));
                OnPropertyChanged( nameof(Height));
                OnPropertyChanged(nameof(Width));
            }
        }

        private StaticLineElementProperties CastElementProperties => (StaticLineElementProperties)element.ElementProperties;

        public int LineWeight
        {
            get => CastElementProperties.LineWeight;
            set
            {
                // One of ElementWidth and ElementHeight reads LineWeight as the thickness, hence
                // both notifications.
                CastElementProperties.LineWeight = value;
                OnPropertyChanged(nameof(LineWeight));
                OnPropertyChanged( nameof(ElementWidth));
                OnPropertyChanged(nameof(ElementHeight));
            }
        }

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
        /// Color, orientation selector and line weight are shown; the icon and secondary color
        /// members return empty defaults.
        /// </summary>
        public bool ShowPrimaryStyleColor => true;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => true;
        public bool ShowIconSelector => false;
        public bool ShowSecondaryIconSelector => false;
        public bool ShowLineWeightSelector => true;

        public StyleHolder SelectedStyle
        {
            get => selectedStyle;
            set
            {
                // Null is ignored; a real choice goes through Orientation so every dependent
                // property refreshes.
                if (value != null)
                {
                    selectedStyle = value;
                    OnPropertyChanged(nameof(SelectedStyle));
                    Orientation = (InterfaceElement.OrientationType)selectedStyle.Style;
                }
            }
        }        

        public string SelectedIcon { get; set; }
        public List<string> Icons => null;

        public string SelectedSecondaryIcon { get; set; }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToolboxColorLabel);
        public string SecondaryColorLabel => "";
        public string StyleLabel => I18N.String(I18N.LayoutEditorOrientationLabel);
        public string IconLabel => "";
        public string SecondaryIconLabel => "";
        public string LineWeightLabel => I18N.String(I18N.LayoutEditorLineWeightLabel);

        public string SecondaryColor { get; set; } = "";

        public List<StyleHolder> Styles { get; } = new List<StyleHolder>()
        {
            new StyleHolder(){DisplayName = I18N.String(I18N.LayoutEditorOrientationVerticalLabel), Style = InterfaceElement.OrientationType.Vertical},
            new StyleHolder(){DisplayName = I18N.String(I18N.LayoutEditorOrientationHorizontalLabel), Style = InterfaceElement.OrientationType.Horizontal}
        };

        private StyleHolder selectedStyle;

        public StaticLineEditVM(InterfaceElement element, PositionValidator positionValidationFunc) : base(element, positionValidationFunc)
        {
            // The field is set directly, so no notifications fire during construction; Single
            // throws unless the stored orientation matches exactly one of the two styles.
            selectedStyle = Styles.Single(s=>(InterfaceElement.OrientationType)s.Style==Orientation);
        }
    }
}
