/*
 * One-axis joystick view model that takes its range from the action's Range constraint, or -100 to
 * 100 without one, and a rest position from Snap. HandleUpdate turns a position into the action's
 * type, drops repeats of the last sent value, and sends the rest through UISetValue. Incoming data
 * updates are ignored.
 */
using Talratix.Model;
using System;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class Joystick1DVM : WidgetVM, IJoystick1D
    {
        /// <summary>
        /// The last value sent; it starts at 0, so a first position of 0 (or one that truncates to
        /// 0) is never sent.
        /// </summary>
        private double prevVal;

        private Joystick1DElementProperties CastElementProperties
        {
            get { return (Joystick1DElementProperties)element.ElementProperties; }
        }

        public InterfaceElement.OrientationType Orientation
        {
            get { return CastElementProperties.ElementOrientation; }
        }

        public bool IsHorizontal
        {
            get { return Orientation == InterfaceElement.OrientationType.Horizontal; }
        }

        public bool IsVertical
        {
            get { return Orientation == InterfaceElement.OrientationType.Vertical; }
        }

        public double Max
        {
            get
            {
                // Without a Range constraint the default span is -100 to 100.
                if(Action.ValueConstraint.ConstraintType != MapperAction.ConstraintType.Range)
                {
                    return 100;
                }

                return Action.ValueConstraint.Max;
            }
        }

        public double Min
        {
            get
            {
                if (Action.ValueConstraint.ConstraintType != MapperAction.ConstraintType.Range)
                {
                    return -100;
                }
                return Action.ValueConstraint.Min;
            }
        }

        public double Snap
        {
            get
            {
                // A snap value outside the range falls back to the midpoint; with a range of 0 to
                // 10 and SnapValue 20 the result is 5.
                if (CastElementProperties.SnapValue >= Min && CastElementProperties.SnapValue <= Max)
                {
                    return CastElementProperties.SnapValue;
                }

                return (Max + Min) / 2.0;
            }
        }

        public Joystick1DVM(Model.InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {
        }

        /// <summary>
        /// Invokes the update action.
        /// </summary>
        /// <param name="pos"></param>
        public void HandleUpdate(double pos)
        {
            // For Integer actions the cast truncates toward zero, so 3.7 gives 3 and -3.7 gives
            // -3.
            double val = (Action.GetDataType() == MapperAction.ValueDataType.Integer)
              ? (int)pos
              : pos;
            // Moves that give the same value as last time send nothing; with truncation, 3.2
            // followed by 3.9 sends only once.
            if (prevVal != val)
            {
                prevVal = val;
                UISetValue(val);
            }
        }

        protected override void HandleValueUpdated()
        {
        }
    }
}
