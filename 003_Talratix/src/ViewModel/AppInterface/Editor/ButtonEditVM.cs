/*
 * Edits a button widget in the layout editor by reading and writing each visible setting straight
 * into the element's ButtonElementProperties and raising change notifications for the bound
 * controls. The style choice drives sizing: choosing Circle locks the aspect ratio to 1.0 and
 * resizes the element at once. The style selector binds to SelectedStyle, which picks one of the
 * two Styles entries and forwards it to Style. The Show* flags tell the editor panel which
 * controls to display, and the icon and line-weight members are hidden placeholders.
 */
using System.Collections.Generic;
using System.Linq;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class ButtonEditVM : WidgetEditVM, ITextPageElement, IButton
    {
        protected override double MinHeight
        {
            get { return Style == ButtonElementProperties.Style.Circle ? 20 : 20; }
        }
        /// <summary>
        /// A rectangle button cannot be narrower than 40, while a circle can shrink to 20 wide.
        /// </summary>
        protected override double MinWidth
        {
            get { return Style == ButtonElementProperties.Style.Circle ? 20 : 40; }
        }
        public override bool RatioLocked
        {
            get { return Style == ButtonElementProperties.Style.Circle; }
        }
        /// <summary>
        /// A circle forces width equal to height; other styles use the base ratio.
        /// </summary>
        public override double AspectRatio
        {
            get { return Style == ButtonElementProperties.Style.Circle ? 1.0 : base.AspectRatio; }
        }

        public override string FriendlyTypeName => WidgetInfo.TextButton.DisplayName;
        public override string Description => WidgetInfo.TextButton.Description;

        /// <summary>
        /// The style lives in the element properties, so changing it edits the model directly.
        /// RatioLocked is re-notified because it is derived from the style.
        /// </summary>
        public ButtonElementProperties.Style Style
        {
            get { return CastElementProperties.WidgetStyle; }
            set
            {
                CastElementProperties.WidgetStyle = value;
                OnPropertyChanged(nameof(Style));
                OnPropertyChanged(nameof(RatioLocked));
                // Resizing happens only when switching into a locked style; going back to
                // Rectangle leaves the size and SizeRatioLinked as they were.
                if (RatioLocked)
                {
                    // This branch runs only when RatioLocked is true, so the link is always
                    // switched on here.
                    SizeRatioLinked = RatioLocked;
                    var newSize = ComputeElementSize(ElementWidth, ElementHeight);
                    // The int cast truncates, so a computed 40.7 is stored as 40.
                    ElementWidth = (int) newSize.Item1;
                    ElementHeight = (int) newSize.Item2;
                }
            }
        }

        public string PrimaryColor
        {
            get { return CastElementProperties.PrimaryColor; }
            set
            {
                CastElementProperties.PrimaryColor = value;
                OnPropertyChanged(nameof(PrimaryColor));
            }
        }

        public string TextColor
        {
            get { return CastElementProperties.TextColor; }
            set
            {
                CastElementProperties.TextColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public int TextSize
        {
            get { return CastElementProperties.TextSize; }
            set
            {
                CastElementProperties.TextSize = value;
                OnPropertyChanged(nameof(TextSize));
            }
        }

        public InterfaceElement.TextWeightType TextWeight
        {
            get { return CastElementProperties.TextWeight; }
            set
            {
                CastElementProperties.TextWeight = value;
                OnPropertyChanged(nameof(TextWeight));
            }
        }

        /// <summary>
        /// Every text, colour and style property goes through this cast. It throws
        /// InvalidCastException if the element carries a different properties type.
        /// </summary>
        private ButtonElementProperties CastElementProperties
        {
            get { return (ButtonElementProperties) element.ElementProperties; }
        }
        public bool ShowText => true;
        public bool ShowTextColor => true;
        public bool ShowTextSize => true;
        public bool ShowTextWeight => true;
        public string TextLabel => I18N.String(I18N.LayoutEditorSingleTextLabel);
        public string Text
        {
            get { return CastElementProperties.PrimaryLabel; }
            set
            {
                CastElementProperties.PrimaryLabel = value;
                OnPropertyChanged(nameof(Text));
            }
        }
        public bool ShowTextAlignment => true;

        public InterfaceElement.VertTextAlignment VerticalTextAlignment
        {
            get { return CastElementProperties.VertTextAlignment; }
            set
            {
                CastElementProperties.VertTextAlignment = value;
                OnPropertyChanged(nameof(VerticalTextAlignment));
            }
        }

        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment
        {
            get { return CastElementProperties.HorizTextAlignment; }
            set
            {
                CastElementProperties.HorizTextAlignment = value;
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
        }

        /// <summary>
        /// Only a primary colour and the style selector are offered; the secondary colour control
        /// stays hidden.
        /// </summary>
        public bool ShowPrimaryStyleColor => true;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => true;

        
        /// <summary>
        /// This is set directly in the constructor, so the first selection raises no notification
        /// and triggers no resize.
        /// </summary>
        private StyleHolder selectedStyle;
        public StyleHolder SelectedStyle
        {
            get { return selectedStyle; }
            set
            {
                // A null selection, such as a list clearing its selected item, is ignored and the
                // previous style is kept.
                if (value != null)
                {
                    selectedStyle = value;
                    OnPropertyChanged(nameof(SelectedStyle));
                    // The write goes through the Style setter, so choosing Circle also links the
                    // ratio and squares the element.
                    Style = (ButtonElementProperties.Style) selectedStyle.Style;
                }
            }
        }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToolboxColorLabel);
        public string SecondaryColorLabel => "";
        public string StyleLabel => I18N.String(I18N.LayoutEditorToolboxStyleLabel);

        /// <summary>
        /// Buttons have no icon, secondary icon or line weight, so these selectors are hidden and
        /// their values are not stored in the element.
        /// </summary>
        public bool ShowIconSelector => false;
        public string SelectedIcon { get; set; }
        public List<string> Icons => null;
        public string IconLabel => "";

        public bool ShowSecondaryIconSelector => false;
        public string SelectedSecondaryIcon { get; set; }
        public string SecondaryIconLabel => "";

        public bool ShowLineWeightSelector => false;
        public int LineWeight { get; set; }
        public string LineWeightLabel => "";

        /// <summary>
        /// The two choices, Rectangle and Circle, get their labels localised when the view model is
        /// constructed.
        /// </summary>
        public List<StyleHolder> Styles { get;} = new List<StyleHolder>
        {
            new StyleHolder{ Style=ButtonElementProperties.Style.Rectangle, DisplayName=I18N.String(I18N.LayoutEditorButtonStyleRectangleLabel) },
            new StyleHolder{ Style=ButtonElementProperties.Style.Circle, DisplayName=I18N.String(I18N.LayoutEditorButtonStyleCircleLabel) },
        };

        /// <summary>
        /// Unlike PrimaryColor, this value is held only by the view model and never reaches the
        /// element.
        /// </summary>
        public string SecondaryColor { get; set; } = "";
        
        public ButtonEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
            // Single throws if the element's current style matches neither entry, so the stored
            // style must be Rectangle or Circle.
            selectedStyle = Styles.Single(s => (ButtonElementProperties.Style)s.Style == Style);
        }

        public void InvokeAction()
        {
            
        }
    }
}
