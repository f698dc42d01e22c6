/*
 * Minimal widget with no properties of its own that ignores value updates from the data side.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class TestWidgetVM : WidgetVM
    {
        public TestWidgetVM(InterfaceElement element, Mapper mapper)
            : base(element, mapper) { }

        protected override void HandleValueUpdated()
        {
        }
    }
}
