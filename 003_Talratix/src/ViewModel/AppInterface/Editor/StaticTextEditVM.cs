/*
 * Edit-time view model for a fixed text label. Each text property reads and writes the matching
 * field of StaticTextElementProperties and raises its own change notification. Every text control,
 * including alignment, is shown.
 */
using System;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class StaticTextEditVM : PageElementEditVM, ITextPageElement, IStaticText
    {
        protected override double MinHeight => 10;
        protected override double MinWidth => 10;

        /// <summary>
        /// Cast on each access, so the element must carry StaticTextElementProperties or every
        /// property here throws InvalidCastException.
        /// </summary>
        private StaticTextElementProperties CastElementProperties => (StaticTextElementProperties)element.ElementProperties;
        public string Text
        {
            // The text is stored as the element's PrimaryLabel.
            get => CastElementProperties.PrimaryLabel;
            set
            {
                CastElementProperties.PrimaryLabel = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public string TextColor
        {
            get => CastElementProperties.TextColor;
            set
            {
                CastElementProperties.TextColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public int TextSize
        {
            get => CastElementProperties.TextSize;
            set
            {
                CastElementProperties.TextSize = value;
                OnPropertyChanged(nameof(TextSize));
            }
        }

        public InterfaceElement.TextWeightType TextWeight
        {
            get => CastElementProperties.TextWeight;
            set
            {
                CastElementProperties.TextWeight = value;
                OnPropertyChanged(nameof(TextWeight));
            }
        }

        /// <summary>
        /// Unlike StringDisplayEditVM, which hides the primary color, size and weight, all text
        /// controls are shown and editable here.
        /// </summary>
        public bool ShowText => true;
        public bool ShowTextColor => true;
        public bool ShowTextSize => true;
        public bool ShowTextWeight => true;

        public string TextLabel => I18N.String(I18N.LayoutEditorSingleTextLabel);
        public bool ShowTextAlignment => true;

        public InterfaceElement.VertTextAlignment VerticalTextAlignment
        {
            get => CastElementProperties.VertTextAlignment;
            set
            {
                CastElementProperties.VertTextAlignment = value;
                OnPropertyChanged( nameof(VerticalTextAlignment));
            }
        }

        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment
        {
            get => CastElementProperties.HorizTextAlignment;
            set
            {
                CastElementProperties.HorizTextAlignment = value;
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
        }

        public StaticTextEditVM(InterfaceElement element, PositionValidator positionValidationFunc) : base(element, positionValidationFunc)
        {
        }
    }
}
