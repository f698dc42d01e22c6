/*
 * Wraps one InterfaceElement for placement on a control-panel page, exposing its position, size
 * and page number from the element's properties. Width and height are virtual so subclasses can
 * override them.
 */
using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class PageElementVM : InterfaceElementVM, IPageElement
    {
        public int XPosition => element.ElementProperties.XPosition;
        public int YPosition => element.ElementProperties.YPosition;
        public virtual int ElementWidth => element.ElementProperties.Width;
        public virtual int ElementHeight => element.ElementProperties.Height;
        public int PageNumber => element.ElementProperties.PageNumber;

        public PageElementVM(InterfaceElement element) : base(element)
        {
        }
    }
}
