/*
 * Read-only text display that shows the data value's string between an optional prefix and
 * postfix, taken from the element's primary and secondary labels. Value and DisplayValue are
 * computed on every read, so HandleValueUpdated only has to raise change notifications for both.
 */
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class StringDisplayVM : WidgetVM, IStringDisplay
    {
        #region Properties

        [DoNotNotify]
        private StringDisplayElementProperties CastElementProperties => (StringDisplayElementProperties) element.ElementProperties;

        /// <summary>
        /// A null or empty label becomes an empty string. With prefix "T: " and no postfix, the
        /// value "20" is shown as "T: 20".
        /// </summary>
        public string Prefix => !string.IsNullOrEmpty(CastElementProperties.PrimaryLabel) ? CastElementProperties.PrimaryLabel : string.Empty;
        public string Postfix => !string.IsNullOrEmpty(CastElementProperties.SecondaryLabel) ? CastElementProperties.SecondaryLabel : string.Empty;
        public string Value => DataValue.StringValue;
        public string DisplayValue => Prefix + Value + Postfix;
        public string TextColor => CastElementProperties.TextColor;
        public int TextSize => CastElementProperties.TextSize;
        public InterfaceElement.TextWeightType TextWeight => CastElementProperties.TextWeight;

        public InterfaceElement.VertTextAlignment VerticalTextAlignment => CastElementProperties.VertTextAlignment;

        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment =>
            CastElementProperties.HorizTextAlignment;

        #endregion

        public StringDisplayVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper) { }

        protected override void HandleValueUpdated()
        {
            // DisplayValue is built from Value, so both names must be raised or the composed text
            // goes stale.
            OnPropertyChanged("Value");
            OnPropertyChanged("DisplayValue");
        }
    }
}
