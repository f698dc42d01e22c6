/*
 * Edits a two-state icon button whose primary and secondary icon names are stored in the element's
 * IconToggleButtonElementProperties. Value is a preview-only toggle state that starts true and
 * flips on each InvokeAction. When the action is constrained to an enum, OnData and OffData show
 * which constants the two states send: the second constant for on and the first for off. Otherwise
 * both show a placeholder. The widget is square, with a minimum of 20 by 20.
 */
using System.Collections.Generic;
using Talratix.Model;
using Talratix.ViewModel;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class IconToggleButtonEditVM : WidgetEditVM, IIconToggleButton
    {
        /// <summary>
        /// The preview's on/off state is kept here and never written to the element.
        /// </summary>
        private bool value;
        protected override double MinHeight => 20;
        protected override double MinWidth => 20;
        /// <summary>
        /// The ratio is locked at 1.0, so the toggle is always square.
        /// </summary>
        public override bool RatioLocked => true;
        public override double AspectRatio => 1.0;
        public override string FriendlyTypeName => WidgetInfo.IconToggleButton.DisplayName;
        public override string Description => WidgetInfo.IconToggleButton.Description;

        private IconToggleButtonElementProperties CastElementProperties
        {
            get { return (IconToggleButtonElementProperties) element.ElementProperties; }
        }

        /// <summary>
        /// The primary selector is labelled as the toggled icon (IconLabel), and the secondary as
        /// the untoggled one.
        /// </summary>
        public string PrimaryIcon
        {
            get { return CastElementProperties.PrimaryIconName; }
            set
            {
                CastElementProperties.PrimaryIconName = value;
                OnPropertyChanged(nameof(PrimaryIcon));
            }
        }

        public string SecondaryIcon
        {
            get { return CastElementProperties.SecondaryIconName; }
            set
            {
                CastElementProperties.SecondaryIconName = value;
                OnPropertyChanged(nameof(SecondaryIcon));
            }
        }

        public string PrimaryColor { get; set; } = "";

        public string SecondaryColor { get; set; } = "";

        public bool Value
        {
            get { return value; }
            set
            {
                this.value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Data labels are meaningful only for enum-constrained actions; any other constraint type
        /// hides them.
        /// </summary>
        public bool ShowData => Action.ValueConstraint.ConstraintType == MapperAction.ConstraintType.Enum;

        /// <summary>
        /// This is the second constant, so ["Off", "On"] gives "On". With fewer than two constants,
        /// or no enum constraint, the placeholder is shown.
        /// </summary>
        public string OnData
        {
            get
            {
                return (ShowData && Action.ValueConstraint.EnumConstants.Count >= 2)
                    ? Action.ValueConstraint.EnumConstants[1] : I18N.String(I18N.LayoutEditorNoDataPlaceholder);
            }
        }
        /// <summary>
        /// This is the first constant, so a single constant ["Idle"] gives OffData "Idle" while
        /// OnData falls back to the placeholder.
        /// </summary>
        public string OffData
        {
            get
            {
                return (ShowData && Action.ValueConstraint.EnumConstants.Count >= 1)
                    ? Action.ValueConstraint.EnumConstants[0] : I18N.String(I18N.LayoutEditorNoDataPlaceholder);
            }
        }

        public bool ShowPrimaryStyleColor => false;
        public bool ShowSecondaryStyleColor => false;
        public bool ShowStyleSelector => false;
        public bool ShowIconSelector => true;
        public bool ShowSecondaryIconSelector => true;
        public StyleHolder SelectedStyle { get; set; }
        public List<StyleHolder> Styles => null;

        /// <summary>
        /// Both icon selectors share these two names.
        /// </summary>
        public List<string> Icons { get; } = new List<string>
        {
            "forward-default", "back-default"
        } ;

        /// <summary>
        /// The editor binds SelectedIcon and SelectedSecondaryIcon; they forward to the stored
        /// icons and notify both names.
        /// </summary>
        public string SelectedIcon
        {
            get { return PrimaryIcon; }
            set
            {
                PrimaryIcon = value;
                OnPropertyChanged(nameof(SelectedIcon));
            }
        }

        public string SelectedSecondaryIcon
        {
            get { return SecondaryIcon; }
            set
            {
                SecondaryIcon = value;
                OnPropertyChanged(nameof(SelectedSecondaryIcon));
            }
        }

        public string PrimaryColorLabel => "";
        public string SecondaryColorLabel => "";
        public string StyleLabel => "";
        public string IconLabel => I18N.String(I18N.LayoutEditorIconToggleButtonToggledIconLabel);
        public string SecondaryIconLabel => I18N.String(I18N.LayoutEditorIconToggleButtonUntoggledIconLabel);

        public bool ShowLineWeightSelector => false;
        public int LineWeight { get; set; }
        public string LineWeightLabel => "";

        public IconToggleButtonEditVM(InterfaceElement element, MapperAction action, PositionValidator positionValidationFunc)
            : base(element, action, positionValidationFunc)
        {
            // The preview starts in the on state.
            Value = true;
        }

        public void InvokeAction()
        {
            // Flips only the preview state; nothing is stored in the element.
            Value = !Value;
        }
    }
}
