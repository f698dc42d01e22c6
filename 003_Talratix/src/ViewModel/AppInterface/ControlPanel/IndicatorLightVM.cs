/*
 * Indicator light view model whose bool Value comes from the data value through
 * HandleEnumValueUpdated, and whose Label shows either the on label or the off label to match that
 * state. The label setters write straight into the shared element properties, so an edit changes
 * the model itself and also refreshes Label. Colors, text size, weight and alignment are read from
 * the element properties on each access.
 */
using Talratix.Model;
using static Talratix.Model.IndicatorLightElementProperties;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class IndicatorLightVM : WidgetVM, IIndicatorLight
    {
        /// <summary>
        /// Stays false until the first HandleValueUpdated, because the constructor does not set it.
        /// </summary>
        private bool value;

        public string OnLabel
        {
            get { return CastElementProperties.PrimaryLabel; }
            set
            {
                // Writes into the element's properties, not into a local copy, so the model itself
                // is changed.
                CastElementProperties.PrimaryLabel = value;
                OnPropertyChanged(nameof(OnLabel));
                // Label depends on this text, so its binding must be refreshed as well.
                OnPropertyChanged(nameof(Label));
            }
        }

        public string OffLabel
        {
            get { return CastElementProperties.SecondaryLabel; }
            set
            {
                CastElementProperties.SecondaryLabel = value;
                OnPropertyChanged(nameof(OffLabel));
                OnPropertyChanged(nameof(Label));
            }
        }

        public bool Value {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                // Besides Value and Label, the two alignment properties are also notified so that
                // bound views read them again.
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(Label));
                OnPropertyChanged(nameof(VerticalTextAlignment));
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
        }

        public string Label
        {
            get
            {
                // With Value false this returns SecondaryLabel through OffLabel; with Value true
                // it returns PrimaryLabel.
                if(!Value)
                {
                    return OffLabel;
                } else
                {
                    return OnLabel;
                }
            }
        }

        public string PrimaryColor
        {
            get { return CastElementProperties.PrimaryColor; }
        }

        public string SecondaryColor
        {
            get { return CastElementProperties.SecondaryColor; }
        }

        public string TextColor
        {
            get { return CastElementProperties.TextColor; }
        }

        public int TextSize
        {
            get { return CastElementProperties.TextSize; }
        }

        public InterfaceElement.TextWeightType TextWeight
        {
            get { return CastElementProperties.TextWeight; }
        }

        public InterfaceElement.VertTextAlignment VerticalTextAlignment
        {
            get { return CastElementProperties.VertTextAlignment; }
        }

        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment
        {
            get { return CastElementProperties.HorizTextAlignment; }
        }

        /// <summary>
        /// The cast throws InvalidCastException if the element's properties are of another type.
        /// </summary>
        private Model.IndicatorLightElementProperties CastElementProperties
        {
            get { return (Model.IndicatorLightElementProperties)element.ElementProperties; }
        }

        public IndicatorLightVM(Model.InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {

        }

        protected override void HandleValueUpdated()
        {
           // Each data update sets Value, which in turn refreshes Label.
           Value = HandleEnumValueUpdated();
        }
    }
}
