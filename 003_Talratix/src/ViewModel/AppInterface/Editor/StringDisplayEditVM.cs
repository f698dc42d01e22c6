/*
 * Edit-time view model for a widget that shows a value between a prefix and a postfix. The prefix
 * is the element's PrimaryLabel and the postfix its SecondaryLabel, with a localized placeholder
 * between them in the preview. The element has one set of color, size, weight and alignment
 * fields, edited only through the secondary (postfix) text group. The primary group shows only the
 * prefix text: its alignment forwards to the secondary one, and its color, size and weight can be
 * read but not set.
 */
using System;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class StringDisplayEditVM : WidgetEditVM, ITextPageElement, ISecondaryTextPageElement, IStringDisplay
    {
        protected override double MinHeight => 10;
        protected override double MinWidth => 10;

        public override string FriendlyTypeName => WidgetInfo.StringDisplay.DisplayName;
        public override string Description => WidgetInfo.StringDisplay.Description;

        public string Prefix
        {
            // Null and empty labels both read as an empty string.
            get => !string.IsNullOrEmpty(CastElementProperties.PrimaryLabel) ? CastElementProperties.PrimaryLabel : string.Empty;
            set
            {
                CastElementProperties.PrimaryLabel = value;
                // DisplayValue is built from Prefix and Postfix, so it is announced as well.
                OnPropertyChanged(nameof(Prefix));
                OnPropertyChanged(nameof(DisplayValue));
            }
        }

        public string Postfix
        {
            get => !string.IsNullOrEmpty(CastElementProperties.SecondaryLabel) ? CastElementProperties.SecondaryLabel : string.Empty;
            set
            {
                CastElementProperties.SecondaryLabel = value;
                OnPropertyChanged(nameof(Postfix));
                OnPropertyChanged( nameof(DisplayValue));
            }
        }

        public string Value => I18N.String(I18N.LayoutEditorStringDisplayDefaultValue);
        /// <summary>
        /// E.g. prefix "Temp: " and postfix " C" give "Temp: " + placeholder + " C".
        /// </summary>
        public string DisplayValue => Prefix + Value + Postfix;

        private StringDisplayElementProperties CastElementProperties => (StringDisplayElementProperties)element.ElementProperties;        

        /// <summary>
        /// Only the prefix text field of the primary group is visible; its color, size and weight
        /// controls are hidden.
        /// </summary>
        public bool ShowText => true;
        public bool ShowTextColor => false;
        public bool ShowTextSize => false;
        public bool ShowTextWeight => false;

        public string TextLabel => I18N.String(I18N.LayoutEditorStringDisplayPrefixLabel);
        public string Text
        {
            get => Prefix;
            set
            {
                // Goes through Prefix so DisplayValue is announced too, then Text itself.
                Prefix = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public string TextColor
        {
            get => CastElementProperties.TextColor;
            // The shared color is edited through SecondaryTextColor; setting it here throws
            // NotSupportedException.
            set => throw new NotSupportedException();
        }

        public int TextSize
        {
            get => CastElementProperties.TextSize;
            set => throw new NotSupportedException();
        }

        public InterfaceElement.TextWeightType TextWeight
        {
            get => CastElementProperties.TextWeight;
            set => throw new NotSupportedException();
        }

        public bool ShowTextAlignment => false;
        public InterfaceElement.VertTextAlignment VerticalTextAlignment
        {
            // Both groups share one stored alignment, so the primary one forwards to the secondary
            // properties, whose setters announce both names.
            get => SecondaryVerticalTextAlignment;
            set => SecondaryVerticalTextAlignment = value;
        }

        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment
        {
            get => SecondaryHorizontalTextAlignment;
            set => SecondaryHorizontalTextAlignment = value;

        }

        public string SecondaryTextLabel => I18N.String(I18N.LayoutEditorStringDisplayPostfixLabel);

        public bool ShowSecondaryTextColor => true;
        public bool ShowSecondaryTextSize => true;
        public bool ShowSecondaryTextWeight => true;
        public string SecondaryText
        {
            // Stored as Postfix, so setting it also announces DisplayValue.
            get => Postfix;
            set
            {
                Postfix = value;
                OnPropertyChanged( nameof(SecondaryText));
            }
        }

        public string SecondaryTextColor
        {
            // The primary TextColor reads this same field, so both names are announced on change.
            get => CastElementProperties.TextColor;
            set
            {
                CastElementProperties.TextColor = value;
                OnPropertyChanged(nameof(SecondaryTextColor));
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public int SecondaryTextSize
        {
            get => CastElementProperties.TextSize;
            set
            {
                CastElementProperties.TextSize = value;
                OnPropertyChanged(nameof(SecondaryTextSize));
                OnPropertyChanged(nameof(TextSize));
            }
        }

        public InterfaceElement.TextWeightType SecondaryTextWeight
        {
            get => CastElementProperties.TextWeight;
            set
            {
                CastElementProperties.TextWeight= value;
                OnPropertyChanged( nameof(SecondaryTextWeight));
                OnPropertyChanged(nameof(TextWeight));
            }
        }
        public bool ShowSecondaryTextAlignment => true;
        public InterfaceElement.VertTextAlignment SecondaryVerticalTextAlignment
        {
            get => CastElementProperties.VertTextAlignment;
            set
            {
                CastElementProperties.VertTextAlignment= value;
                OnPropertyChanged( nameof(SecondaryVerticalTextAlignment));
                OnPropertyChanged(nameof(VerticalTextAlignment));
            }
        }

        public InterfaceElement.HorizTextAlignment SecondaryHorizontalTextAlignment
        {
            get => CastElementProperties.HorizTextAlignment;
            set
            {
                CastElementProperties.HorizTextAlignment= value;
                OnPropertyChanged( nameof(SecondaryHorizontalTextAlignment));
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
        }

        public StringDisplayEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc) : base(element, action, positionValidationFunc)
        {
        }
    }
}
