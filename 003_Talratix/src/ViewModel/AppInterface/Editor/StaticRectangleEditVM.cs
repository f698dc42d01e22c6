/*
 * Edit-time view model for a plain rectangle. It exposes only its outline weight and primary
 * color, each written straight to StaticRectangleElementProperties with a change notification. It
 * has a fixed 10 by 10 minimum size and no orientation.
 */
using System;
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class StaticRectangleEditVM : PageElementEditVM, IStaticRectangle
    {
        protected override double MinHeight => 10;
        protected override double MinWidth => 10;

        /// <summary>
        /// Cast on each access, so the element must carry StaticRectangleElementProperties or every
        /// property here throws InvalidCastException.
        /// </summary>
        private StaticRectangleElementProperties CastElementProperties => (StaticRectangleElementProperties)element.ElementProperties;
        public int LineWeight
        {
            get => CastElementProperties.LineWeight;
            set
            {
                CastElementProperties.LineWeight = value;
                OnPropertyChanged(nameof(LineWeight));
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
        /// Only the color and line weight controls are shown; style and icon lists are null, their
        /// labels empty, and SelectedStyle is a plain stored property nothing here reads.
        /// </summary>
        public bool ShowPrimaryStyleColor => true;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => false;
        public bool ShowIconSelector => false;
        public bool ShowSecondaryIconSelector => false;
        public bool ShowLineWeightSelector => true;
        public StyleHolder SelectedStyle { get; set; }

        public List<StyleHolder> Styles => null;
        public string SelectedIcon { get; set; }
        public List<string> Icons => null;
        public string SelectedSecondaryIcon { get; set; }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToolboxColorLabel);
        public string SecondaryColorLabel => "";
        public string StyleLabel => "";
        public string IconLabel => "";
        public string SecondaryIconLabel => "";
        public string LineWeightLabel => I18N.String(I18N.LayoutEditorLineWeightLabel);

        public string SecondaryColor { get; set; } = "";

        public StaticRectangleEditVM(InterfaceElement element, PositionValidator positionValidationFunc) : base(element, positionValidationFunc)
        {
        }
    }
}
