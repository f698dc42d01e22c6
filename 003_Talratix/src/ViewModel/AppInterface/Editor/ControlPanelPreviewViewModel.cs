/*
 * Builds a read-only preview of every control-panel page from a MapperDef. It first buckets static
 * elements and widget-bearing rules by page number, then creates one PagePreviewViewModel per page
 * descriptor, fills it from those buckets, and publishes the result in Pages. Page navigation is
 * disabled. CurrentPageIndex picks the page whose width SelectedPageWidth reports.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talratix.Model;
using Talratix.ViewModel.AppInterface.ControlPanel;

namespace Talratix.ViewModel.AppInterface.Editor
{
    class ControlPanelPreviewViewModel : BaseObservable, IControlPanelProvider
    {
        public ObservableCollection<IPageProvider> Pages { get; private set; } =
            new ObservableCollection<IPageProvider>();

        public int CurrentPageIndex
        {
            get { return currentPageIndex; }
            set
            {
                currentPageIndex = value;
                OnPropertyChanged(nameof(CurrentPageIndex));
                // The width is derived from the index, so both are notified together.
                OnPropertyChanged(nameof(SelectedPageWidth));
            }
        }

        public bool NextPageEnabled => false;

        public bool PreviousPageEnabled => false;

        /// <summary>
        /// This throws if CurrentPageIndex is outside Pages, for example when the definition has no
        /// pages.
        /// </summary>
        public int SelectedPageWidth => Pages[CurrentPageIndex].PageWidth;
        private int currentPageIndex;

        public ControlPanelPreviewViewModel(MapperDef def)
        {
            SetDefinition(def);
        }

        private void SetDefinition(MapperDef def)
        {
            ControlPanelDef cp = def.Presentation.ControlPanel;
            ObservableCollection<MapperRule> rules = def.Mappings;
            // The buckets are sized by NumPages, so an element or rule whose PageNumber is
            // negative or at least NumPages throws IndexOutOfRangeException.
            var widgetsPerPage = new List<MapperRule>[cp.NumPages];
            var staticElementsPerPage = new List<InterfaceElement>[cp.NumPages];
            for (int i = 0; i < widgetsPerPage.Length; i++)
            {
                widgetsPerPage[i] = new List<MapperRule>();
                staticElementsPerPage[i] = new List<InterfaceElement>();
            }
            // Populate static elements
            foreach (InterfaceElement iel in cp.StaticElements)
                staticElementsPerPage[iel.PageNumber].Add(iel);

            // Populate elements by page.
            foreach (MapperRule rule in rules)
            {
                // Look for UI elements
                if (rule.Widget != null && rule.Widget.WidgetType != InterfaceElement.WidgetKind.None)
                {
                    // Rules with no widget, or with WidgetKind.None, never reach a page.
                    widgetsPerPage[rule.Widget.PageNumber].Add(rule);
                }
            }

            // The slots are indexed by page number. A page number with no descriptor leaves a null
            // slot, and that null is still added to Pages below.
            var pages = new PagePreviewViewModel[cp.NumPages];
            foreach (PageDescriptor pageDescriptor in cp.PageDescriptors)
            {
                PagePreviewViewModel p = new PagePreviewViewModel(pageDescriptor);
                // Pages are placed by their own PageNumber, not by the order of the descriptors,
                // so descriptors may come in any order.
                pages[p.PageNumber] = p;
                List<MapperRule> widgetsForPage = widgetsPerPage[p.PageNumber];

                p.AddElements(widgetsForPage, staticElementsPerPage[p.PageNumber]);
            }

            // Pages is cleared before it is refilled so observers see exactly the new set.
            // OnAllPropertiesChanged then refreshes values derived from it, such as
            // SelectedPageWidth.
            Pages.Clear();
            foreach (PagePreviewViewModel pagePreviewViewModel in pages)
                Pages.Add(pagePreviewViewModel);
            OnAllPropertiesChanged();
        }
    }
}
