/*
 * Backs the layout editor's text toggle-button widget, with settings persisted in
 * ToggleButtonElementProperties. The Primary* fields hold the off state and the Secondary* fields
 * the on state. The preview-only Value chooses which label, size and weight Content,
 * ContentTextSize and ContentTextWeight report. Every setter that feeds one of those also notifies
 * it. The style chosen through SelectedStyle from Styles decides minimum size and ratio locking,
 * and switching to Circle resizes the element. ShowData, OnData and OffData show the action's enum
 * constants for each state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talratix.Model;
using static Talratix.Model.InterfaceElement;
using static Talratix.Model.ToggleButtonElementProperties;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class ToggleButtonEditVM : WidgetEditVM, IToggleButton, ITogglePreviewControl, ITextPageElement, ISecondaryTextPageElement, IStylePageElement
    {
        /// <summary>
        /// Preview toggle state only; not written to the element properties.
        /// </summary>
        private bool value;
        /// <summary>
        /// Both styles have a minimum height of 20; a circle's minimum width is also 20, matching
        /// its locked 1:1 ratio, while a rectangle needs 40.
        /// </summary>
        protected override double MinHeight => Style == Model.ToggleButtonElementProperties.Style.Circle ? 20 : 20;
        protected override double MinWidth => Style == Model.ToggleButtonElementProperties.Style.Circle ? 20 : 40;
        public override bool RatioLocked => Style == Model.ToggleButtonElementProperties.Style.Circle; // Circles always have ratio of 1
        /// <summary>
        /// A circle reports 1 so width equals height; a rectangle defers to the base ratio.
        /// </summary>
        public override double AspectRatio => Style == Model.ToggleButtonElementProperties.Style.Circle ? 1 : base.AspectRatio;

        /// <summary>
        /// Filled in the constructor from Styles by the element's current WidgetStyle; the setter
        /// keeps the last non-null value.
        /// </summary>
        StyleHolder selectedStyle;

        public override string FriendlyTypeName => WidgetInfo.TextToggleButton.DisplayName;
        public override string Description => WidgetInfo.TextToggleButton.Description;

        /// <summary>
        /// The toggled label lives in SecondaryLabel; changing it also notifies Content, since the
        /// preview shows it while Value is true.
        /// </summary>
        public string OnLabel
        {
            get => CastElementProperties.SecondaryLabel;
            set
            {
                CastElementProperties.SecondaryLabel = value;
                OnPropertyChanged(nameof(OnLabel));
                OnPropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// The untoggled label lives in PrimaryLabel and also drives Content while Value is false.
        /// </summary>
        public string OffLabel
        {
            get => CastElementProperties.PrimaryLabel;
            set
            {
                CastElementProperties.PrimaryLabel = value;
                OnPropertyChanged(nameof(OffLabel));
                OnPropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// Picks the label for the current preview state: Value false gives OffLabel, true gives
        /// OnLabel.
        /// </summary>
        public string Content
        {
            get
            {
                if (this.Value == false)
                {
                    return OffLabel;
                }

                return OnLabel;
            }
        }

        /// <summary>
        /// Cast on each access, so it follows the base class's current element properties; a direct
        /// cast throws InvalidCastException if they are a different type.
        /// </summary>
        ToggleButtonElementProperties CastElementProperties => (ToggleButtonElementProperties)element.ElementProperties;

        public string TextColor
        {
            get => CastElementProperties.TextColor;
            set
            {
                CastElementProperties.TextColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }


        /// <summary>
        /// Also notifies ContentTextSize, because while Value is false the preview uses this size.
        /// </summary>
        public int TextSize
        {
            get => CastElementProperties.TextSize;
            set
            {
                CastElementProperties.TextSize = value;
                OnPropertyChanged(nameof(TextSize));
                OnPropertyChanged(nameof(ContentTextSize));
            }
        }

        /// <summary>
        /// Also notifies ContentTextWeight for the same reason as TextSize.
        /// </summary>
        public TextWeightType TextWeight
        {
            get => CastElementProperties.TextWeight;
            set
            {
                CastElementProperties.TextWeight = value;
                OnPropertyChanged(nameof(TextWeight));
                OnPropertyChanged(nameof(ContentTextWeight));
            }
        }

        public string SecondaryTextColor
        {
            get => CastElementProperties.SecondaryTextColor;
            set
            {
                CastElementProperties.SecondaryTextColor = value;
                OnPropertyChanged(nameof(SecondaryTextColor));
            }
        }

        #region ViewModel Display
        public bool ShowText => true;
        public bool ShowTextColor => true;
        public bool ShowTextSize => true;
        public bool ShowTextWeight => true;
        public string TextLabel => I18N.String(I18N.LayoutEditorToggleButtonUntoggledLabel);

        /// <summary>
        /// Forwards to OffLabel, so one edit raises OffLabel, Content and then Text notifications.
        /// </summary>
        public string Text
        {
            get => OffLabel;
            set
            {
                OffLabel = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public bool ShowTextAlignment => true;

        public VertTextAlignment VerticalTextAlignment
        {
            get => CastElementProperties.VertTextAlignment;
            set
            {
                CastElementProperties.VertTextAlignment = value;
                OnPropertyChanged(nameof(VerticalTextAlignment));
            }
        }

        public HorizTextAlignment HorizontalTextAlignment
        {
            get => CastElementProperties.HorizTextAlignment;
            set
            {
                CastElementProperties.HorizTextAlignment = value;
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
        }

        public Model.ToggleButtonElementProperties.Style Style
        {
            get => CastElementProperties.WidgetStyle;
            set
            {
                // Set corresponding element properties
                CastElementProperties.WidgetStyle = value;
                // RatioLocked is computed from Style, so its notification must follow the
                // assignment; switching from Circle back to Rectangle only notifies and leaves the
                // size as it was.
                OnPropertyChanged(nameof(Style));
                OnPropertyChanged(nameof(RatioLocked));

                // Because circle buttons are fixed ratio, fit height to width on style change
                if (RatioLocked)
                {
                    SizeRatioLinked = RatioLocked;
                    var (newWidth, newHeight) = ComputeElementSize(ElementWidth, ElementHeight);
                    // The casts truncate the computed sizes toward zero, so a fractional result
                    // loses its fraction.
                    ElementWidth = (int)newWidth;
                    ElementHeight = (int)newHeight;
                }
            }
        }

        /// <summary>
        /// Notifies Content, ContentTextSize and ContentTextWeight as well, since all three switch
        /// on Value.
        /// </summary>
        public bool Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(Content));
                OnPropertyChanged(nameof(ContentTextSize));
                OnPropertyChanged(nameof(ContentTextWeight));
            }
        }

        /// <summary>
        /// True only when the action's value constraint is an Enum.
        /// </summary>
        public bool ShowData => Action.ValueConstraint.ConstraintType == MapperAction.ConstraintType.Enum;
        /// <summary>
        /// The &amp;&amp; binds tighter than ?:, so index 1 is used only when ShowData holds and
        /// there are at least two constants; with constants ["a","b"] OnData is "b", and with one
        /// constant it shows the placeholder.
        /// </summary>
        public string OnData => ShowData && (Action.ValueConstraint.EnumConstants.Count >= 2) ? Action.ValueConstraint.EnumConstants[1] : I18N.String(I18N.LayoutEditorNoDataPlaceholder);
        /// <summary>
        /// Index 0 needs only one constant; with ["a"] OffData is "a" while OnData falls back to
        /// the placeholder.
        /// </summary>
        public string OffData => ShowData && (Action.ValueConstraint.EnumConstants.Count >= 1) ? Action.ValueConstraint.EnumConstants[0] : I18N.String(I18N.LayoutEditorNoDataPlaceholder);

        /// <summary>
        /// Example: Value true with SecondaryTextSize 14 and TextSize 12 gives 14; false gives 12.
        /// </summary>
        public int ContentTextSize => Value ? SecondaryTextSize : TextSize;
        public TextWeightType ContentTextWeight => Value ? SecondaryTextWeight : TextWeight;

        public string SecondaryTextLabel => I18N.String(I18N.LayoutEditorToggleButtonToggledLabel);
        public bool ShowSecondaryTextColor => true;
        public bool ShowSecondaryTextSize => true;
        public bool ShowSecondaryTextWeight => true;

        /// <summary>
        /// Forwards to OnLabel, so a toggled-label edit notifies OnLabel, Content and
        /// SecondaryText.
        /// </summary>
        public string SecondaryText
        {
            get => OnLabel;
            set
            {
                OnLabel = value;
                OnPropertyChanged(nameof(SecondaryText));
            }
        }

        public TextWeightType SecondaryTextWeight
        {
            get => CastElementProperties.SecondaryTextWeight;
            set
            {
                CastElementProperties.SecondaryTextWeight = value;
                OnPropertyChanged(nameof(SecondaryTextWeight));
                OnPropertyChanged(nameof(ContentTextWeight));
            }
        }

        public int SecondaryTextSize
        {
            get => CastElementProperties.SecondaryTextSize;
            set
            {
                CastElementProperties.SecondaryTextSize = value;
                OnPropertyChanged(nameof(SecondaryTextSize));
                OnPropertyChanged(nameof(ContentTextSize));
            }
        }

        public bool ShowSecondaryTextAlignment => true;

        public VertTextAlignment SecondaryVerticalTextAlignment
        {
            get => CastElementProperties.SecondaryVertTextAlignment;
            set
            {
                CastElementProperties.SecondaryVertTextAlignment = value;
                OnPropertyChanged(nameof(SecondaryVerticalTextAlignment));
            }
        }

        public HorizTextAlignment SecondaryHorizontalTextAlignment
        {
            get => CastElementProperties.SecondaryHorizTextAlignment;
            set
            {
                CastElementProperties.SecondaryHorizTextAlignment = value;
                OnPropertyChanged(nameof(SecondaryHorizontalTextAlignment));
            }
        }


        public bool ShowPrimaryStyleColor => true;
        public bool ShowSecondaryStyleColor => true;
        public bool ShowStyleSelector => true;
        public bool ShowIconSelector => false;
        public bool ShowSecondaryIconSelector => false;
        public bool ShowLineWeightSelector => false;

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
        /// A null assignment is ignored, leaving the previous style in place; otherwise the
        /// holder's Style is cast and assigned to Style, which runs the ratio lock and resize.
        /// </summary>
        public StyleHolder SelectedStyle
        {
            get => selectedStyle;
            set
            {
                if (value != null)
                { 
                    selectedStyle = value;
                    OnPropertyChanged(nameof(SelectedStyle));
                    Style = (Model.ToggleButtonElementProperties.Style)selectedStyle.Style;
                }
            }
        }
        public string SelectedIcon { get; set; }
        public List<string> Icons => null;
        public string SelectedSecondaryIcon { get; set; }
        public int LineWeight { get; set; }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToggleButtonUntoggledColorLabel);
        public string SecondaryColorLabel => I18N.String(I18N.LayoutEditorToggleButtonToggledColorLabel);
        public string StyleLabel => I18N.String(I18N.LayoutEditorToolboxStyleLabel);
        public string IconLabel => "";
        public string SecondaryIconLabel => "";
        public string LineWeightLabel => "";
        /// <summary>
        /// Fixed list of two holders, Rectangle then Circle; the constructor's Single lookup
        /// expects exactly one entry to match the element's style.
        /// </summary>
        public List<StyleHolder> Styles { get; } = new List<StyleHolder>
        {
            new StyleHolder() { Style = Model.ToggleButtonElementProperties.Style.Rectangle, DisplayName = I18N.String(I18N.LayoutEditorButtonStyleRectangleLabel) },
            new StyleHolder() { Style = Model.ToggleButtonElementProperties.Style.Circle, DisplayName = I18N.String(I18N.LayoutEditorButtonStyleCircleLabel) }
        };
        #endregion

        public ToggleButtonEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
            Value = true; // Default On
            // Assigns the field directly, bypassing the SelectedStyle setter, so Style is not
            // reassigned and no resize runs; Single throws InvalidOperationException unless
            // exactly one holder matches WidgetStyle.
            selectedStyle = Styles.Single(s => (Model.ToggleButtonElementProperties.Style)s.Style == Style);
        }

        /// <summary>
        /// Empty body; calling it does nothing here.
        /// </summary>
        public void HandleUpdate()
        {
        }
    }
}
