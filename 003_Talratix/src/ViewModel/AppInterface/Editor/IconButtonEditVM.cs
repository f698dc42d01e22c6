/*
 * Edits an icon-only button: the chosen icon is written to the element's
 * IconButtonElementProperties, and the widget is kept square with a minimum of 20 by 20. The icon
 * selector binds to SelectedIcon, which forwards to Icon, so both names are notified on each
 * change. Colour, style, secondary icon and line-weight members are hidden and exist only to
 * satisfy the interface.
 */
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class IconButtonEditVM : WidgetEditVM, IIconButton
    {
        protected override double MinHeight => 20;
        protected override double MinWidth => 20;
        /// <summary>
        /// A fixed 1.0 ratio means icon buttons are always square.
        /// </summary>
        public override bool RatioLocked => true;
        public override double AspectRatio => 1.0;
        public override string FriendlyTypeName => WidgetInfo.IconButton.DisplayName;
        public override string Description => WidgetInfo.IconButton.Description;

        public string Icon
        {
            get { return CastElementProperties.PrimaryIconName; }
            set
            {
                CastElementProperties.PrimaryIconName = value;
                OnPropertyChanged(nameof(Icon));
            }
        }
        
        /// <summary>
        /// Throws InvalidCastException if the element holds a different properties type.
        /// </summary>
        private IconButtonElementProperties CastElementProperties
        {
            get { return (IconButtonElementProperties) element.ElementProperties; }
        }


        public bool ShowPrimaryStyleColor => false;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => false;
        public bool ShowIconSelector => true;
        /// <summary>
        /// No style selector is shown, so Styles is null and SelectedStyle is not used.
        /// </summary>
        public StyleHolder SelectedStyle { get; set; }
        public List<StyleHolder> Styles => null;

        public string SelectedIcon
        {
            get { return Icon; }
            // Writing through Icon stores the name in the element; then SelectedIcon is notified
            // as well.
            set
            {
                Icon = value;
                OnPropertyChanged(nameof(SelectedIcon));
            }
        }
        /// <summary>
        /// The colours are held only in the view model and never reach the element.
        /// </summary>
        public string PrimaryColor { get; set; } = "";

        public string SecondaryColor { get; set; } = "";
        
        public string PrimaryColorLabel => "";
        public string SecondaryColorLabel => "";
        public string StyleLabel => "";
        
        /// <summary>
        /// The selector offers exactly these two icon names.
        /// </summary>
        public List<string> Icons { get; } = new List<string>
        {
            "forward-default", "back-default"
        };

        public string IconLabel => I18N.String(I18N.LayoutEditorIconLabel);

        public bool ShowSecondaryIconSelector => false;
        public string SelectedSecondaryIcon { get; set; }
        public string SecondaryIconLabel => "";

        public bool ShowLineWeightSelector => false;
        public int LineWeight { get; set; }
        public string LineWeightLabel => "";

        public IconButtonEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
        }

        public void InvokeAction()
        {
            
        }
    }
}
