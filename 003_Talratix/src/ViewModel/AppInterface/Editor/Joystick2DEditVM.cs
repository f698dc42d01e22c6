/*
 * Editor view-model for a two-axis joystick widget that keeps the element square, with the aspect
 * ratio locked at 1.0 and a minimum size of 40 by 40.
 */
namespace Talratix.ViewModel.AppInterface.Editor
{
    class Joystick2DEditVM : WidgetEditVM, IJoystick2D
    {
        protected override double MinHeight => 40;

        protected override double MinWidth => 40;

        public override bool RatioLocked => true;

        public override double AspectRatio => 1.0;

        public override string FriendlyTypeName => WidgetInfo.Joystick2D.DisplayName;

        public override string Description => WidgetInfo.Joystick2D.Description;

        public Joystick2DEditVM(Model.InterfaceElement element, Model.MapperAction action, PositionValidator positionValidationFunc)
            :base(element, action, positionValidationFunc)
        {
        }

        public void HandleUpdate(int x, int y)
        {
        }
    }
}
