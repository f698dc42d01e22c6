/*
 * Read-only progress bar view model. Min and Max come from the mapped action's value constraint,
 * and style, color and line weight come from the element's progress bar properties.
 * HandleValueUpdated overrides the base hook: it reads the data value as an int or a number,
 * depending on the model's declared type, and stores it through the Value setter, which raises the
 * change notification.
 */
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class ProgressBarVM : WidgetVM, IProgressBar
    {
        #region Properties

        [DoNotNotify]
        private ProgressBarElementProperties CastElementProperties =>
            (ProgressBarElementProperties) element.ElementProperties;

        public double Max => Action.ValueConstraint.Max;
        public double Min => Action.ValueConstraint.Min;

        public ProgressBarElementProperties.Style WidgetStyle => CastElementProperties.WidgetStyle;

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

        public string PrimaryColor => CastElementProperties.PrimaryColor;
        public int LineWeight => CastElementProperties.LineWeight;

        #endregion

        public ProgressBarVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper)
        {
            // With no stored raw value the bar starts at the midpoint, so Min 0 and Max 100 give
            // 50.
            if (DataValue.RawValue == null)
            {
                Value = Min + (Max - Min) / 2;
            }
        }

        protected override void HandleValueUpdated()
        {
            Value = GetValue();
        }

        private double GetValue()
        {
            // Every declared type other than Number is read through IntValue and widened to
            // double; only Number uses NumberValue.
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
