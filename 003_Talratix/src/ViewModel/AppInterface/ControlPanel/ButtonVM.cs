/*
 * Button view model that reads its style, colors, text and alignment from the element's button
 * properties on every access. Pressing the button sends the action's valuation expression through
 * UISetValue, and value updates coming back from the data are ignored.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class ButtonVM : WidgetVM, IButton
    {
        public Model.ButtonElementProperties.Style Style
        {
            get { return CastElementProperties.WidgetStyle; }
        }

        public string PrimaryColor
        {
            get { return CastElementProperties.PrimaryColor; }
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

        /// <summary>
        /// The cast runs on every property read and throws InvalidCastException if the element's
        /// properties are not ButtonElementProperties.
        /// </summary>
        private Model.ButtonElementProperties CastElementProperties
        {
            get { return (Model.ButtonElementProperties)element.ElementProperties; }
        }

        public string Text
        {
            get { return CastElementProperties.PrimaryLabel ; }
        }
        
        public InterfaceElement.VertTextAlignment VerticalTextAlignment
        {
            get { return CastElementProperties.VertTextAlignment; }
        }
        
        public InterfaceElement.HorizTextAlignment HorizontalTextAlignment
        {
            get { return CastElementProperties.HorizTextAlignment; }
        }

        public ButtonVM(Model.InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {

        }

        /// <summary>
        /// The button sends the action's ValuationExpression itself, not a value held by the
        /// widget.
        /// </summary>
        public void InvokeAction()
        {
                UISetValue(Action.ValuationExpression);    
        }

        /// <summary>
        /// Left empty because a button shows no data value, so it has nothing to refresh.
        /// </summary>
        protected override void HandleValueUpdated()
        { 
        }
    }
}
