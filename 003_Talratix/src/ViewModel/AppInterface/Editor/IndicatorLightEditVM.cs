/*
 * Editor view-model for an indicator light widget that shows one of two labels, depending on a
 * boolean preview state. The on and off labels, colors, alignment and text styling are read from
 * and written to the element's IndicatorLightElementProperties. Each setter raises change
 * notifications for every property derived from the same stored value, so bound panels stay in
 * step. One object serves the on/off text pages, the style page and the preview toggle through the
 * interfaces it implements. The on/off data strings come from the mapped action's enum constraint.
 */
using System;
using System.Collections.Generic;
namespace Talratix.ViewModel.AppInterface.Editor
{
    class IndicatorLightEditVM : WidgetEditVM, ITextPageElement, ISecondaryTextPageElement, IIndicatorLight, IStylePageElement, ITogglePreviewControl
    {
        /// <summary>
        /// Preview-only state that picks which label Label returns; it is not written to the
        /// element properties.
        /// </summary>
        bool value;

        protected override double MinHeight => 10;

        protected override double MinWidth => 10;

        public override string FriendlyTypeName => WidgetInfo.IndicatorLight.DisplayName;

        public override string Description => WidgetInfo.IndicatorLight.Description;

        public string OnLabel
        {
            get => CastElementProperties.PrimaryLabel;
            set
            {
                CastElementProperties.PrimaryLabel = value;
                OnPropertyChanged(nameof(OnLabel));
                // Label is derived from OnLabel, so it must be announced again whenever the on
                // text changes.
                OnPropertyChanged(nameof(Label));
            }
        }

        public string OffLabel
        {
            get => CastElementProperties.SecondaryLabel;
            set
            {
                CastElementProperties.SecondaryLabel = value;
                OnPropertyChanged(nameof(OffLabel));
                OnPropertyChanged(nameof(Label));
            }
        }

        public bool Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(Label));
            }
        }

        public string Label
        {
            get
            {
                // When Value is false the off label is shown, otherwise the on label; the
                // constructor starts Value at true.
                if (!Value)
                {
                    return this.OffLabel;
                }

                return this.OnLabel;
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

        public string SecondaryColor
        {
            get => CastElementProperties.SecondaryColor;
            set
            {
                CastElementProperties.SecondaryColor = value;
                OnPropertyChanged(nameof(SecondaryColor));
            }
        }

        /// <summary>
        /// Data strings are shown only when the action's value constraint is an enum.
        /// </summary>
        public bool ShowData => this.Action.ValueConstraint.ConstraintType == Model.MapperAction.ConstraintType.Enum;

        public string OnData
        {
            get
            {
                // Index 1 of the enum constants is treated as the on value and index 0 as the off
                // value. With constants ["0","1"], OnData is "1" and OffData is "0". A list
                // shorter than two gives the placeholder here.
                if (ShowData && this.Action.ValueConstraint.EnumConstants.Count >= 2)
                {
                    return this.Action.ValueConstraint.EnumConstants[1];
                }
                else
                {
                    return I18N.String(I18N.LayoutEditorNoDataPlaceholder);
                }
            }
        }

        public string OffData
        {
            get
            {
                if (ShowData && this.Action.ValueConstraint.EnumConstants.Count >= 1)
                {
                    return this.Action.ValueConstraint.EnumConstants[0];
                }
                else
                {
                    return I18N.String(I18N.LayoutEditorNoDataPlaceholder);
                }
            }
        }

        // ITextPageElement, ISecondaryTextPageElement Implementation

        private Model.IndicatorLightElementProperties CastElementProperties => (Model.IndicatorLightElementProperties)this.element.ElementProperties;

        // Primary (On) text
        public bool ShowText => true;

        public bool ShowTextColor => false;

        public bool ShowTextSize => false;

        public bool ShowTextWeight => false;

        public string TextLabel => I18N.String(I18N.LayoutEditorIndicatorPrimaryTextLabel);

        public string Text
        {
            // The primary text on the text page is the on label. Setting it goes through OnLabel,
            // so the OnLabel and Label notifications fire before Text.
            get => OnLabel;
            set
            {
                OnLabel = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Alignment editing is hidden in the primary section but shown in the secondary one, and
        /// both sections read and write the same two alignment values.
        /// </summary>
        public bool ShowTextAlignment => false;

        public Model.InterfaceElement.VertTextAlignment VerticalTextAlignment
        {
            get => CastElementProperties.VertTextAlignment;
            set
            {
                CastElementProperties.VertTextAlignment = value;
                OnPropertyChanged(nameof(VerticalTextAlignment));
            }
        }

        public Model.InterfaceElement.HorizTextAlignment HorizontalTextAlignment
        {
            get => CastElementProperties.HorizTextAlignment;
            set
            {
                CastElementProperties.HorizTextAlignment = value;
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
        }

        // Secondary (Off) text
        public string SecondaryTextLabel => I18N.String(I18N.LayoutEditorIndicatorSecondaryTextLabel);

        public bool ShowSecondaryTextColor => true;

        public bool ShowSecondaryTextSize => true;

        public bool ShowSecondaryTextWeight => true;

        public string SecondaryText
        {
            get => OffLabel;
            set
            {
                OffLabel = value;
                OnPropertyChanged(nameof(SecondaryText));
            }
        }

        public string SecondaryTextColor
        {
            // The element stores a single text color, size and weight. The secondary section edits
            // them, and the style page's TextColor, TextSize and TextWeight read the same values,
            // hence the extra notifications.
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

        public Model.InterfaceElement.TextWeightType SecondaryTextWeight
        {
            get => CastElementProperties.TextWeight;
            set
            {
                CastElementProperties.TextWeight = value;
                OnPropertyChanged(nameof(SecondaryTextWeight));
                OnPropertyChanged(nameof(TextWeight));
            }
        }

        public bool ShowSecondaryTextAlignment => true;

        public Model.InterfaceElement.VertTextAlignment SecondaryVerticalTextAlignment
        {
            // Delegates to VerticalTextAlignment, so that property's own notification fires as
            // well, before this one.
            get => this.VerticalTextAlignment;
            set
            {
                this.VerticalTextAlignment = value;
                OnPropertyChanged(nameof(SecondaryVerticalTextAlignment));
            }
        }

        public Model.InterfaceElement.HorizTextAlignment SecondaryHorizontalTextAlignment
        {
            get => this.HorizontalTextAlignment;
            set
            {
                this.HorizontalTextAlignment = value;
                OnPropertyChanged(nameof(SecondaryHorizontalTextAlignment));
            }
        }

        // IStylePageElement Implementation

        public string TextColor { get => CastElementProperties.TextColor; set { } }
        public int TextSize { get => CastElementProperties.TextSize; set { } }
        public Model.InterfaceElement.TextWeightType TextWeight { get => CastElementProperties.TextWeight; set { } }

        public bool ShowPrimaryStyleColor => true;

        public bool ShowSecondaryStyleColor => true;

        /// <summary>
        /// The style and icon selectors are hidden, which is why Styles and Icons are null and
        /// their labels are empty.
        /// </summary>
        public bool ShowStyleSelector => false;
        public bool ShowIconSelector => false;

        public bool ShowSecondaryIconSelector => false;

        public StyleHolder SelectedStyle { get; set; }

        public List<StyleHolder> Styles => null;

        public string SelectedIcon { get; set; }
        public List<string> Icons => null;

        public string SelectedSecondaryIcon { get; set; }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorIndicatorPrimaryColorLabel);

        public string SecondaryColorLabel => I18N.String(I18N.LayoutEditorIndicatorSecondaryColorLabel);

        public string StyleLabel => "";

        public string IconLabel => "";

        public string SecondaryIconLabel => "";

        public bool ShowLineWeightSelector => false;

        public int LineWeight { get; set; }

        public string LineWeightLabel => "";

        public IndicatorLightEditVM(Model.InterfaceElement element, Model.MapperAction action, PositionValidator positionValidationFunc) 
            : base(element, action, positionValidationFunc)
        {
            // Starting in the on state makes the preview show OnLabel first.
            Value = true;
        }




    }


}
