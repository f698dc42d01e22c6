/*
 * View model for a two-dimensional joystick widget. HandleUpdate takes integer x and y positions,
 * drops a pair equal to the last one sent, and forwards each new pair to UISetValue as a JSON
 * object with "x" and "y" keys. Incoming value updates are ignored.
 */
using Talratix.Model;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class Joystick2DVM : WidgetVM, IJoystick2D
    {
        #region Properties

        [DoNotNotify]
        private int prevX = 0;

        [DoNotNotify]
        private int prevY = 0;

        #endregion

        public Joystick2DVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper) { }

        public void HandleUpdate(int x, int y)
        {
            // A pair is sent only when either axis changes, so calling (3, 4) twice sends once.
            // Because both fields start at 0, an initial (0, 0) is never sent.
            if (x != prevX || y != prevY)
            {
                prevX = x;
                prevY = y;

                JObject cursorLocationMessage = new JObject
                {
                    ["x"] = x,
                    ["y"] = y,
                };

                UISetValue(cursorLocationMessage);
            }
        }

        protected override void HandleValueUpdated()
        {
        }
    }
}
