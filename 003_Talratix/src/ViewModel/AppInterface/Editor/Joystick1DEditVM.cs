/*
 * Editor view-model for a one-axis joystick widget. Its orientation is chosen through a two-entry
 * style list, and changing it swaps the minimum size and the width and height. The range comes
 * from the mapped action's range constraint, falling back to -100 to 100. The snap value is edited
 * as text: SnapText parses into Snap, Snap writes back into SnapText, and validateSnap separately
 * sets SnapValid and SnapErrorText for the entered string. A missing snap value is stored as NaN
 * and replaced on first read by the midpoint of the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class Joystick1DEditVM : WidgetEditVM, IJoystick1D, IStylePageElement
    {
        string snapText;
        bool snapValid;
        string snapErrorText;

        StyleHolder selectedStyle;

        /// <summary>
        /// Horizontal gives a minimum of 30 wide by 15 high; vertical gives the reverse.
        /// </summary>
        protected override double MinHeight => Orientation == Model.InterfaceElement.OrientationType.Horizontal ? 15 : 30;

        protected override double MinWidth => Orientation == Model.InterfaceElement.OrientationType.Horizontal ? 30 : 15;

        public override string FriendlyTypeName => WidgetInfo.Joystick1D.DisplayName;

        public override string Description => WidgetInfo.Joystick1D.Description;

        // construct

        public Joystick1DEditVM(Model.InterfaceElement element, Model.MapperAction action, PositionValidator positionValidationFunc) 
            : base(element, action, positionValidationFunc)
        {
            // Styles holds one entry per orientation, so Single finds the entry for the stored
            // orientation; an orientation matching neither entry would make Single throw.
            this.selectedStyle = Styles.Single(s => (Model.InterfaceElement.OrientationType)s.Style == Orientation);
            // Reading Snap here also assigns the default snap when none is stored yet.
            SnapText = Snap.ToString();
        }

        // typeSpecificProperties

        Model.Joystick1DElementProperties CastElementProperties => (Model.Joystick1DElementProperties)this.element.ElementProperties;

        public Model.InterfaceElement.OrientationType Orientation {
            get => CastElementProperties.ElementOrientation;
            set {
                // The old orientation is captured before the write so that the swap happens only
                // on a real change. Swapping turns a 30 by 15 horizontal element into 15 by 30
                // when vertical, matching the swapped minimums.
                var previousOrientation = Orientation;
                CastElementProperties.ElementOrientation = value;
                if (previousOrientation != value)
                {
                    // Invert width/height when needed, it feels more intuitive
                    var temp = this.ElementWidth;
                    this.ElementWidth = this.ElementHeight;
                    this.ElementHeight = temp;
                }
                OnPropertyChanged(nameof(Orientation));
            }
        }

        public double Max
        {
            get
            {
                // Without a range constraint the range defaults to -100 to 100.
                if (this.Action.ValueConstraint.ConstraintType != Model.MapperAction.ConstraintType.Range)
                {
                    return 100.0;
                }
                return this.Action.ValueConstraint.Max;
            }
        }
        public double Min
        {
            get
            {
                if (this.Action.ValueConstraint.ConstraintType != Model.MapperAction.ConstraintType.Range)
                {
                    return -100.0;
                }
                return this.Action.ValueConstraint.Min;
            }
        }

        public double Snap
        {
            get
            {
                if (Double.IsNaN(this.CastElementProperties.SnapValue))
                {
                    // Snap value not assigned yet. Assign a default.
                    double mid = (this.Max + this.Min) / 2.0;
                    // Example: a range of 0 to 5 gives a midpoint of 2.5, stored as 2 for integer
                    // actions and 2.5 otherwise; the default range of -100 to 100 gives 0.
                    this.CastElementProperties.SnapValue = Action.GetDataType() == Model.MapperAction.ValueDataType.Integer ? 
                                                            (int)mid : mid;
                }
                return this.CastElementProperties.SnapValue;
            }
            set
            {
                // The equality check stops a loop between Snap and SnapText: SnapText parses the
                // same number again, so the nested Snap set finds no change.
                if (Snap != value)
                {
                    this.CastElementProperties.SnapValue = value;
                    OnPropertyChanged(nameof(Snap));
                    SnapText = value.ToString();
                }
            }
        }

        public string SnapText
        {
            get => this.snapText;
            set {
                snapText = value;
                // Text that does not parse leaves Snap unchanged, while SnapText still holds what
                // was typed.
                if (Double.TryParse(this.snapText, out double newSnap))
                {
                    Snap = newSnap;
                }
                OnPropertyChanged(nameof(SnapText));
            }
        }

        public bool SnapValid
        {
            get => snapValid;
            set {
                snapValid = value;
                OnPropertyChanged(nameof(SnapValid));
            }
        }

        public string SnapErrorText
        {
            get => snapErrorText;
            set {
                snapErrorText = value;
                OnPropertyChanged(nameof(SnapErrorText));
            }
        }

        public Action<string> ValidateSnap => this.validateSnap;

        private void validateSnap(string value)
        {
            // The snap is valid only when the text parses and lies within Min to Max inclusive.
            // With the default range, 150 fails and the message is formatted with -100 and 100.
            if (Double.TryParse(value, out double snapValue) && snapValue >= this.Min && snapValue <= this.Max)
            {
                this.SnapValid = true;
                this.SnapErrorText = String.Empty;
            }
            else
            {
                this.SnapValid = false;
                string error = I18N.Format(this.Action.GetDataType() == Model.MapperAction.ValueDataType.Integer ?
                                                                    I18N.LayoutEditorJoystickIntError : I18N.LayoutEditorJoystickNumberError,
                                            Min, Max);
                this.SnapErrorText = error;
            }
        }

        public void HandleUpdate(double pos)
        {
        }

        // IStylePageElement Implementation

        public bool ShowPrimaryStyleColor => false;

        public bool ShowSecondaryStyleColor => false;

        public bool ShowStyleSelector => true;

        public bool ShowIconSelector => false;

        public bool ShowSecondaryIconSelector => false;

        public StyleHolder SelectedStyle
        {
            get => this.selectedStyle;
            set
            {
                // A null selection is ignored, so the current style and orientation stay as they
                // are.
                if (value != null)
                {
                    this.selectedStyle = value;
                    OnPropertyChanged(nameof(SelectedStyle));
                    // Choosing a style drives Orientation, which swaps width and height when it
                    // changes.
                    this.Orientation = (Model.InterfaceElement.OrientationType)this.selectedStyle.Style;
                }
            }
        }

        public string SelectedIcon { get; set; }
        public List<string> Icons => null;

        public string SelectedSecondaryIcon { get; set; }

        public string PrimaryColor { get; set; } = "";
        public string SecondaryColor { get; set; } = "";

        public List<StyleHolder> Styles { get; } = new List<StyleHolder>()
        {
            new StyleHolder
            {
                DisplayName = I18N.String(I18N.LayoutEditorOrientationVerticalLabel),
                Style = Model.InterfaceElement.OrientationType.Vertical
            },
            new StyleHolder
            {
                DisplayName = I18N.String(I18N.LayoutEditorOrientationHorizontalLabel),
                Style = Model.InterfaceElement.OrientationType.Horizontal
            }
        };

        /// <summary>
        /// Color and icon options are hidden for this widget, so their labels are empty and Icons
        /// is null.
        /// </summary>
        public string PrimaryColorLabel => "";

        public string SecondaryColorLabel => "";

        public string StyleLabel => I18N.String(I18N.LayoutEditorOrientationLabel);

        public string IconLabel => "";

        public string SecondaryIconLabel => "";

        public bool ShowLineWeightSelector => false;

        public int LineWeight { get; set; }

        public string LineWeightLabel => "";
    }
}
