/*
 * Static text element that exposes text, color, size, weight and both alignments straight from its
 * text properties, with no data binding and no change notifications of its own.
 */
using JetBrains.Annotations;
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class StaticTextVM : PageElementVM, IStaticText
    {
        #region Properties

        [DoNotNotify]
        private StaticTextElementProperties CastElementProperties => (StaticTextElementProperties) element.ElementProperties;

        /// <summary>
        /// The shown text is the PrimaryLabel of the properties.
        /// </summary>
        public string Text => CastElementProperties.PrimaryLabel;
        public string TextColor => CastElementProperties.TextColor;
        public int TextSize => CastElementProperties.TextSize;
        public InterfaceElement.TextWeightType TextWeight => CastElementProperties.TextWeight;

        public InterfaceElement.VertTextAlignment VerticalTextAlignment => CastElementProperties.VertTextAlignment;

        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment =>
            CastElementProperties.HorizTextAlignment;

        #endregion

        public StaticTextVM(InterfaceElement element)
            : base(element) { }
    }
}
