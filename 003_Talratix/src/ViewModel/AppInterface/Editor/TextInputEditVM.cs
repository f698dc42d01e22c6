/*
 * Backs the layout editor's text-input widget. It reads and writes styling and labels straight
 * through to the element's TextInputElementProperties and raises a change notification after each
 * write. The properties come in two layers. Widget-specific names (ButtonLabel, PlaceholderText,
 * TextEntryColor/Weight/Size) hold the storage. The generic text-page names (Text, SecondaryText,
 * SecondaryTextColor and the rest) forward to them, so one edit from a property page notifies both
 * names. The Show* flags and labels tell the editor pages which controls to offer. Value is a
 * preview string kept only in this view model.
 */
using System;
using System.Collections.Generic;
using Talratix.Model;
using static Talratix.Model.InterfaceElement;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class TextInputEditVM : WidgetEditVM, ITextInput, ITextPageElement, IStylePageElement, ISecondaryTextPageElement
    {
        /// <summary>
        /// Preview text for the widget in the editor; unlike the styling properties it lives only
        /// here and is never written to the element properties.
        /// </summary>
        private string value;

        public override string FriendlyTypeName => WidgetInfo.TextBox.DisplayName;
        public override string Description => WidgetInfo.TextBox.Description;
        protected override double MinHeight => 40;
        protected override double MinWidth => 20;

        /// <summary>
        /// Stored in PrimaryLabel; the generic Text property forwards here, so both names always
        /// read the same string.
        /// </summary>
        public string ButtonLabel
        {
            get => CastElementProperties.PrimaryLabel;
            set
            {
                CastElementProperties.PrimaryLabel = value;
                OnPropertyChanged(nameof(ButtonLabel));
            }
        }

        /// <summary>
        /// Stored in SecondaryLabel and shown on the secondary text page through SecondaryText.
        /// </summary>
        public string PlaceholderText
        {
            get => CastElementProperties.SecondaryLabel;
            set
            {
                CastElementProperties.SecondaryLabel = value;
                OnPropertyChanged(nameof(PlaceholderText));
            }
        }

        /// <summary>
        /// The TextEntry properties keep the typed-text styling in the Secondary* fields of the
        /// element properties, separate from the label styling held by TextColor, TextSize and
        /// TextWeight.
        /// </summary>
        public string TextEntryColor
        {
            get => CastElementProperties.SecondaryTextColor;
            set
            {
                CastElementProperties.SecondaryTextColor = value;
                OnPropertyChanged(nameof(TextEntryColor));
            }
        }
        public TextWeightType TextEntryWeight
        {
            get => CastElementProperties.SecondaryTextWeight;
            set
            {
                CastElementProperties.SecondaryTextWeight = value;
                OnPropertyChanged(nameof(TextEntryWeight));
            }
        }
        public int TextEntrySize
        {
            get => CastElementProperties.SecondaryTextSize;
            set
            {
                CastElementProperties.SecondaryTextSize = value;
                OnPropertyChanged(nameof(TextEntrySize));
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

        public TextWeightType TextWeight
        {
            get => CastElementProperties.TextWeight;
            set
            {
                CastElementProperties.TextWeight = value;
                OnPropertyChanged(nameof(TextWeight));
            }
        }


        /// <summary>
        /// Cast again on every access rather than cached, so it follows the base class's current
        /// element properties; a direct cast throws InvalidCastException if they are not
        /// TextInputElementProperties.
        /// </summary>
        TextInputElementProperties CastElementProperties => (TextInputElementProperties)element.ElementProperties;

        public string Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        #region ViewModel Display
        public bool ShowText => true;
        public bool ShowTextColor => true;
        public bool ShowTextSize => true;
        public bool ShowTextWeight => true;
        /// <summary>
        /// The primary text box on the text page edits the button label.
        /// </summary>
        public string TextLabel => I18N.String(I18N.LayoutEditorTextInputButtonLabel);
        /// <summary>
        /// Setting Text goes through ButtonLabel, so one edit writes PrimaryLabel once and raises
        /// notifications for ButtonLabel, then Text.
        /// </summary>
        public string Text
        {
            get => ButtonLabel;
            set
            {
                ButtonLabel = value;
                OnPropertyChanged(nameof(Text));
            }
        }
        public bool ShowTextAlignment => false;

        /// <summary>
        /// Plain auto-properties kept only in this view model; with ShowTextAlignment false the
        /// page does not offer them.
        /// </summary>
        public VertTextAlignment VerticalTextAlignment { get; set; }
        public HorizTextAlignment HorizontalTextAlignment { get; set; }

        public string SecondaryTextLabel => I18N.String(I18N.LayoutEditorTextInputTextBoxLabel);
        public bool ShowSecondaryTextColor => true;
        public bool ShowSecondaryTextSize => true;
        public bool ShowSecondaryTextWeight => true;
        /// <summary>
        /// Same forwarding chain: a page edit of SecondaryText writes PlaceholderText, which
        /// notifies PlaceholderText and then SecondaryText.
        /// </summary>
        public string SecondaryText
        {
            get => PlaceholderText;
            set
            {
                PlaceholderText = value;
                OnPropertyChanged(nameof(SecondaryText));
            }
        }
        /// <summary>
        /// Forwards to TextEntryColor, so the typed-text colour edited on the secondary page lands
        /// in SecondaryTextColor of the element properties.
        /// </summary>
        public string SecondaryTextColor
        {
            get => TextEntryColor;
            set
            {
                TextEntryColor = value;
                OnPropertyChanged(nameof(SecondaryTextColor));
            }
        }
        public TextWeightType SecondaryTextWeight
        {
            get => TextEntryWeight;
            set
            {
                TextEntryWeight = value;
                OnPropertyChanged(nameof(SecondaryTextWeight));
            }
        }
        public int SecondaryTextSize
        {
            get => TextEntrySize;
            set
            {
                TextEntrySize = value;
                OnPropertyChanged(nameof(SecondaryTextSize));

            }
        }

        public bool ShowSecondaryTextAlignment => false;

        public VertTextAlignment SecondaryVerticalTextAlignment { get; set; }
        public HorizTextAlignment SecondaryHorizontalTextAlignment { get; set; }

        public int LineWeight { get; set; }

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
        /// Not persisted and not offered, since ShowSecondaryStyleColor is false; it starts as an
        /// empty string and raises no notification.
        /// </summary>
        public string SecondaryColor { get; set; } = "";

        public bool ShowPrimaryStyleColor => true;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => false;
        public bool ShowIconSelector => false;
        public bool ShowSecondaryIconSelector => false;
        public bool ShowLineWeightSelector => false;

        public StyleHolder SelectedStyle { get; set; }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToolboxColorLabel);
        public string SecondaryColorLabel => "";
        public string StyleLabel => "";
        public string IconLabel => "";
        public string SecondaryIconLabel => "";
        public string LineWeightLabel => I18N.String(I18N.LayoutEditorLineWeightLabel);
        /// <summary>
        /// Null because ShowStyleSelector is false.
        /// </summary>
        public List<StyleHolder> Styles => null;
        public string SelectedIcon { get; set; }
        public string SelectedSecondaryIcon { get; set; }
        /// <summary>
        /// Null because ShowIconSelector is false.
        /// </summary>
        public List<string> Icons => null;
        #endregion

        public TextInputEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
            // Goes through the setter, so the preview starts empty and a Value notification is
            // raised.
            this.Value = string.Empty;
        }

        /// <summary>
        /// Empty body, so a call leaves the view model unchanged.
        /// </summary>
        public void HandleUpdate()
        {
        }
    }
}
