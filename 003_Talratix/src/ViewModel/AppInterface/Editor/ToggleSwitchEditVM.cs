/*
 * Backs the layout editor's toggle-switch widget, whose aspect ratio is always locked. The primary
 * colour is the only setting persisted, through ToggleSwitchElementProperties. Value is preview
 * state that starts on, and it is not stored in the element. OnData and OffData read the action's
 * enum constants when the value constraint is an Enum. The other style-page members are
 * placeholders: they are auto-properties, null lists or empty labels, and the false Show flags
 * hide them.
 */
using System;
using System.Collections.Generic;
using Talratix.Model;
using static Talratix.Model.InterfaceElement;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class ToggleSwitchEditVM : WidgetEditVM, IToggleSwitch, IStylePageElement, ITogglePreviewControl
    {
        private bool value;

        public override bool RatioLocked => true;
        /// <summary>
        /// The minimums below keep this ratio: 10 high × 1.85 = 18.5 wide.
        /// </summary>
        public override double AspectRatio => 1.85;
        protected override double MinHeight => 10;
        protected override double MinWidth => 18.5;

        public override string FriendlyTypeName => WidgetInfo.ToggleSwitch.DisplayName;
        public override string Description => WidgetInfo.ToggleSwitch.Description;

        public bool Value
        {
            get => value;
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// True only for an Enum value constraint; otherwise both data labels show the placeholder.
        /// </summary>
        public bool ShowData => Action.ValueConstraint.ConstraintType == MapperAction.ConstraintType.Enum;
        /// <summary>
        /// Precedence makes the condition ShowData &amp;&amp; Count &gt;= 2; the on state shows
        /// constant index 1 and the off state index 0.
        /// </summary>
        public string OnData => ShowData && (Action.ValueConstraint.EnumConstants.Count >= 2) ? Action.ValueConstraint.EnumConstants[1] : I18N.String(I18N.LayoutEditorNoDataPlaceholder);
        public string OffData => ShowData && (Action.ValueConstraint.EnumConstants.Count >= 1) ? Action.ValueConstraint.EnumConstants[0] : I18N.String(I18N.LayoutEditorNoDataPlaceholder);

        /// <summary>
        /// Cast on each access; a direct cast throws InvalidCastException if the element properties
        /// are of another type.
        /// </summary>
        ToggleSwitchElementProperties CastElementProperties => (ToggleSwitchElementProperties)element.ElementProperties;

        #region ViewModel Display
        public bool ShowPrimaryStyleColor => true;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => false;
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
        /// <summary>
        /// Not persisted and hidden, since ShowSecondaryStyleColor is false; setting it raises no
        /// notification.
        /// </summary>
        public string SecondaryColor { get; set; }

        public StyleHolder SelectedStyle { get; set; }
        public string SelectedIcon { get; set; }
        public List<string> Icons => null;
        public string SelectedSecondaryIcon { get; set; }
        public int LineWeight { get; set; }

        public string PrimaryColorLabel => I18N.String(I18N.LayoutEditorToolboxColorLabel);
        public string SecondaryColorLabel => "";
        public string StyleLabel => "";
        public string IconLabel => "";
        public string SecondaryIconLabel => "";
        public string LineWeightLabel => "";
        public List<StyleHolder> Styles => null;
        #endregion

  
        public ToggleSwitchEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(  element, action, positionValidationFunc)
        {
            // Set through the setter, so the preview starts in the on state with a notification
            // raised.
            Value = true; // Default On
        }
        
        /// <summary>
        /// Empty body; calling it changes nothing.
        /// </summary>
        public void HandleUpdate()
        {
        }
    }
}
