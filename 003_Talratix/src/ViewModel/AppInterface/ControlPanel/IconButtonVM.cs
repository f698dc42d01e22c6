/*
 * Icon button view model that exposes the icon name from its element properties and, when pressed,
 * sends the current data value again through UISetValue; incoming updates are ignored.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    class IconButtonVM : WidgetVM, IIconButton
    {
        public string Icon
        {
            get { return CastElementProperties.PrimaryIconName; }
        }

        private Model.IconButtonElementProperties CastElementProperties
        {
            get { return (Model.IconButtonElementProperties)element.ElementProperties; }
        }

        public IconButtonVM(Model.InterfaceElement element, Model.Mapper mapper) : base(element, mapper)
        {

        }

        protected override void HandleValueUpdated()
        {
        }

        /// <summary>
        /// Invokes the action with the current value.
        /// </summary>
        public void InvokeAction()
        {
            // When DataValue is null, null is sent as the value.
            UISetValue(DataValue?.GetModel().Value);
        }
    }
}
