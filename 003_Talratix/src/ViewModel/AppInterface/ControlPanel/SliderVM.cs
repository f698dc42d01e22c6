/*
 * Slider view model that keeps a double Value for updates in both directions. The UI writes Value
 * and then calls HandleUpdate, which pushes it through UISetValue, while HandleValueUpdated pulls
 * the data value back into Value. Range and step come from the action's value constraint.
 * Orientation and color come from the element's slider properties, and IsHorizontal and IsVertical
 * are boolean views of the orientation.
 */
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class SliderVM : WidgetVM, ISlider
    {
        #region Properties

        public double Max => Action.ValueConstraint.Max;
        public double Min => Action.ValueConstraint.Min;
        public double Interval => Action.ValueConstraint.Interval;

        [DoNotNotify]
        private SliderElementProperties CastElementProperties => (SliderElementProperties) element.ElementProperties;

        public InterfaceElement.OrientationType Orientation => CastElementProperties.ElementOrientation;
        public bool IsHorizontal => Orientation == InterfaceElement.OrientationType.Horizontal;
        public bool IsVertical => Orientation == InterfaceElement.OrientationType.Vertical;
        public string PrimaryColor => CastElementProperties.PrimaryColor;

        private double value;

        public double Value
        {
            get => value;
            set
            {
                this.value = value;

                OnPropertyChanged("Value");
            }
        }

        #endregion

        public SliderVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper)
        {
            // Without a stored raw value the slider starts centered, so Min -10 and Max 30 give
            // 10.
            if (DataValue.RawValue == null)
            {
                Value = Min + (Max - Min) / 2;
            }
        }

        /// <summary>
        /// Sends whatever Value holds at call time, so the UI must assign Value before calling
        /// this.
        /// </summary>
        public void HandleUpdate()
        {
            UISetValue(Value);
        }

        protected override void HandleValueUpdated()
        {
            Value = GetValue();
        }

        private double GetValue()
        {
            // Only the Number type is read as NumberValue; every other type goes through IntValue.
            if (DataValue.GetModel().ValueDataType != MapperAction.ValueDataType.Number)
            {
                return DataValue.IntValue;
            } else
            {
                return DataValue.NumberValue;
            }
        }
    }
}
