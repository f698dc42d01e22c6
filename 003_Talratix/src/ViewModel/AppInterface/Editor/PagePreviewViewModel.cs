/*
 * Serves a static page preview built from a PageDescriptor, with page height, number, colour and
 * name read from the descriptor and the width fixed at the default page width. AddElements fills
 * the element list. The init and observe methods complete at once with true, so nothing is loaded
 * or watched.
 */
using Talratix.Model;
using Talratix.ViewModel.AppInterface.ControlPanel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel.AppInterface.Editor
{

    class PagePreviewViewModel : IPageProvider
    {
        private PageDescriptor pageDescriptor;

        /// <summary>
        /// Starts empty; only AddElements fills it, and each call appends to what is already there.
        /// </summary>
        public List<IPageElement> InterfaceElements { get; } = new List<IPageElement>();

        public PagePreviewViewModel(PageDescriptor pageDescriptor)
        {
            this.pageDescriptor = pageDescriptor;
        }

        public int PageWidth => PageVM.DEFAULT_PAGE_WIDTH;

        public int PageHeight => pageDescriptor.Height;

        public int PageNumber => pageDescriptor.PageNumber;

        public string BackgroundColor => pageDescriptor.BackgroundColor;

        public string PageName => pageDescriptor.PageName;


        public Task<bool> InitAsync(CancellationToken ctoken)
        {
            return Task.FromResult(true);
        }

        public Task<bool> StartObservingAsync(CancellationToken ctoken)
        {
            return Task.FromResult(true);
        }

        public Task<bool> StopObservingAsync(CancellationToken ctoken)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Static components are appended before widgets, so they come first in the list. Rules for
        /// which GetWidget returns null are dropped.
        /// </summary>
        internal void AddElements(List<MapperRule> elementList, List<InterfaceElement> staticElements)
        {
            foreach (InterfaceElement element in staticElements)
            {
                InterfaceElements.Add(PageVM.GetStaticComponent(element));
            }

            List<IPageElement> list = new List<IPageElement>();            
            foreach (MapperRule mapperRule in elementList)
            {
                var widget = WidgetContainerViewModel.GetWidget(mapperRule, null);
                if (widget != null)
                {
                    list.Add(widget);
                }
            }

            InterfaceElements.AddRange(list);
        }     
    }
}
