/*
 * Non-interactive line element that exposes weight and color from its line properties and sizes
 * itself from its orientation.
 */
using Talratix.Model;
using JetBrains.Annotations;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class StaticLineVM : PageElementVM, IStaticLine
    {
        #region Properties

        [DoNotNotify]
        private StaticLineElementProperties CastElementProperties =>
            (StaticLineElementProperties) element.ElementProperties;

        public int LineWeight => CastElementProperties.LineWeight;
        public string PrimaryColor => CastElementProperties.PrimaryColor;

        /// <summary>
        /// The line weight replaces the size across the line. A vertical line of weight 3 is 3 wide
        /// and keeps its stored height, and a horizontal one is 3 high and keeps its stored width.
        /// Any other orientation keeps both stored sizes.
        /// </summary>
        public override int ElementWidth => CastElementProperties.ElementOrientation == InterfaceElement.OrientationType.Vertical ? CastElementProperties.LineWeight : element.ElementProperties.Width;
        public override int ElementHeight => CastElementProperties.ElementOrientation == InterfaceElement.OrientationType.Horizontal ? CastElementProperties.LineWeight : element.ElementProperties.Height;

        #endregion

        public StaticLineVM(InterfaceElement element)
            : base(element) { }
    }
}
