/*
 * Static rectangle element with no data binding. It only exposes outline weight and color, read on
 * each access by casting the element's properties to the rectangle type.
 */
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class StaticRectangleVM : PageElementVM, IStaticRectangle
    {
        #region Properties

        [DoNotNotify]
        private StaticRectangleElementProperties CastElementProperties => (StaticRectangleElementProperties) element.ElementProperties;

        public int LineWeight => CastElementProperties.LineWeight;
        public string PrimaryColor => CastElementProperties.PrimaryColor;

        #endregion

        public StaticRectangleVM(InterfaceElement element)
            : base(element) { }
    }
}
