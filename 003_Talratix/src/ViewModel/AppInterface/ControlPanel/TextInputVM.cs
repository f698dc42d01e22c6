/*
 * Text entry widget view model that pairs a string Value held here with styling stored on the
 * element's text input properties. Most styling properties write through to those properties and
 * raise their own notification, so edits land on the element itself; PrimaryColor is read-only.
 * The UI edits Value and calls HandleUpdate to send it through UISetValue, and HandleValueUpdated
 * copies the data value's string back in.
 */
using System;
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class TextInputVM : WidgetVM, ITextInput
    {
        #region Properties

        [DoNotNotify]
        private TextInputElementProperties CastElementProperties => (TextInputElementProperties) element.ElementProperties;

        /// <summary>
        /// The button label lives in PrimaryLabel and the placeholder in SecondaryLabel. Each
        /// setter writes into the element's properties object and then raises its own notification.
        /// </summary>
        public string ButtonLabel
        {
            get => CastElementProperties.PrimaryLabel;
            set
            {
                CastElementProperties.PrimaryLabel = value;
                OnPropertyChanged("ButtonLabel");
            }
        }

        public string PlaceholderText
        {
            get => CastElementProperties.SecondaryLabel;
            set
            {
                CastElementProperties.SecondaryLabel = value;
                OnPropertyChanged("PlaceholderText");
            }
        }

        /// <summary>
        /// The "TextEntry" properties map to the Secondary text fields of the properties, while
        /// TextColor, TextSize and TextWeight map to the primary ones.
        /// </summary>
        public string TextEntryColor
        {
            get => CastElementProperties.SecondaryTextColor;
            set
            {
                CastElementProperties.SecondaryTextColor = value;
                OnPropertyChanged("TextEntryColor");
            }
        }

        public InterfaceElement.TextWeightType TextEntryWeight
        {
            get => CastElementProperties.SecondaryTextWeight;
            set
            {
                CastElementProperties.SecondaryTextWeight = value;
                OnPropertyChanged("TextEntryWeight");
            }
        }

        public int TextEntrySize
        {
            get => CastElementProperties.SecondaryTextSize;
            set
            {
                CastElementProperties.SecondaryTextSize = value;
                OnPropertyChanged("TextEntrySize");
            }
        }

        public string PrimaryColor => CastElementProperties.PrimaryColor;

        public string TextColor
        {
            get => CastElementProperties.TextColor;
            set
            {
                CastElementProperties.TextColor = value;
                OnPropertyChanged("TextColor");
            }
        }

        public int TextSize
        {
            get => CastElementProperties.TextSize;
            set
            {
                CastElementProperties.TextSize = value;
                OnPropertyChanged("TextSize");
            }
        }

        public InterfaceElement.TextWeightType TextWeight
        {
            get => CastElementProperties.TextWeight;
            set
            {
                CastElementProperties.TextWeight = value;
                OnPropertyChanged("TextWeight");
            }
        }

        private string value;

        public string Value
        {
            get => value;
            set
            {
                // Line endings are normalized to LF and null becomes empty, so "a\r\nb\rc" is
                // stored as "a\nb\nc". CRLF must be replaced before a lone CR, or each CRLF would
                // turn into two newlines.
                this.value = value?.Replace("\r\n", "\n").Replace("\r", "\n") ?? string.Empty;
                OnPropertyChanged("Value");
            }
        }

        #endregion

        public TextInputVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper)
        {
            try
            {
                // If reading the string value throws an invalid cast or a null reference, the
                // input starts empty and construction does not fail.
                Value = DataValue.StringValue;
            } catch (Exception e) when (e is InvalidCastException || e is NullReferenceException)
            {
                Value = string.Empty;
            }
        }

        public void HandleUpdate()
        {
            // Sends Value as stored, after line-ending normalization.
            UISetValue(Value);
        }

        protected override void HandleValueUpdated()
        {
            Value = DataValue.StringValue;
        }
    }
}
