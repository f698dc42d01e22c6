/*
 * Top-level editor view-model that holds one PageEditVM per page descriptor of the mapper
 * definition, plus zoom, grid and toolbar enable state. Pages are built in page-number order at
 * construction. Once StartObserving is called, additions, moves and removals in the definition's
 * PageDescriptors collection are mirrored into Pages, and StopObserving detaches again. Refresh,
 * Teardown and the observing calls are forwarded to every page. Zoom moves in steps of 0.25
 * between 0.25 and 2, and the zoom buttons' enabled flags and a percent label are recomputed on
 * every change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
    internal class LayoutEditorViewModel : BaseObservable
    {
        private const float ZoomStep = 0.25f;

        private float zoomLevel;
        private bool zoomInEnabled;
        private bool zoomOutEnabled;
        private string zoomLabel;

        private bool multiSelectActive;
        private bool showGrid;
        /// <summary>
        /// Default grid spacing, used until the user sets one.
        /// </summary>
        private int gridSize = 60;

        private bool deleteEnabled;
        private bool copyEnabled;
        private bool alignmentEnabled;

        public ObservableCollection<PageEditVM> Pages { get; } = new ObservableCollection<PageEditVM>();
        public MapperDef EditableMapperDef { get; }

        public float ZoomLevel {
            get => zoomLevel;
            set {
                // Every write is clamped, so 2.5 becomes 2. The zoom-in and zoom-out flags and the
                // label are derived from the clamped value; for example, 0.75 gives a percent
                // label of 75 in the current culture's format.
                zoomLevel = MathExt.Clamp(value, MinZoomLevel, MaxZoomLevel);
                OnPropertyChanged(nameof(ZoomLevel));
                ZoomInEnabled = ZoomLevel < MaxZoomLevel;
                ZoomOutEnabled = ZoomLevel > MinZoomLevel;
                ZoomLabel = $"{ZoomLevel:P0}";
            }
        }
        public bool ZoomInEnabled {
            get => zoomInEnabled;
            set {
                zoomInEnabled = value;
                OnPropertyChanged(nameof(ZoomInEnabled));
            }
        }
        public bool ZoomOutEnabled {
            get => zoomOutEnabled;
            set {
                zoomOutEnabled = value;
                OnPropertyChanged(nameof(ZoomOutEnabled));
            }
        }

        public string ZoomLabel { 
            get => zoomLabel;
            set
            {
                zoomLabel = value;
                OnPropertyChanged(nameof(ZoomLabel));
            } 
        }

        public float MinZoomLevel => ZoomStep;
        public float MaxZoomLevel => 2;
        public bool MultiSelectActive
        {
            get => this.multiSelectActive;
            set
            {
                this.multiSelectActive = value;
                OnPropertyChanged(nameof(MultiSelectActive));
            }
        }

        public bool ShowGrid
        {
            get => this.showGrid;
            set
            {
                this.showGrid = value;
                OnPropertyChanged(nameof(ShowGrid));
            }
        }

        public int GridSize {
            get => this.gridSize;
            set
            {
                this.gridSize = value;
                OnPropertyChanged(nameof(GridSize));
            }
        }

        public bool DeleteEnabled
        {
            get => this.deleteEnabled;
            set
            {
                this.deleteEnabled = value;
                OnPropertyChanged(nameof(DeleteEnabled));
            }
        }

        public bool CopyEnabled
        {
            get => this.copyEnabled;
            set
            {
                this.copyEnabled = value;
                OnPropertyChanged(nameof(CopyEnabled));
            }
        }

        public bool AlignmentEnabled
        {
            get => this.alignmentEnabled;
            set
            {
                this.alignmentEnabled = value;
                OnPropertyChanged(nameof(AlignmentEnabled));
            }
        }

        // Ctor

        public LayoutEditorViewModel(MapperDef def)
        {
            EditableMapperDef = def;
            // Pages are added sorted by page number, so the indexes in Pages line up with the
            // descriptors in page-number order.
            foreach (var descriptor in def.Presentation.ControlPanel.PageDescriptors.OrderBy(d => d.PageNumber)) {
                Pages.Add(new PageEditVM(EditableMapperDef, descriptor));
            }

            // Assigning through the property also sets up the zoom flags and the label.
            ZoomLevel = 1.0f;
        }

        // Public API

        public void Refresh()
        {
            foreach (var page in Pages) {
                page.Refresh();
            }
        }

        public void Teardown() {
            foreach (var page in Pages) {
                page.Teardown();
            }
        }

        public void StartObserving()
        {
            // Each call adds another handler, so every call must be paired with StopObserving.
            this.EditableMapperDef.Presentation.ControlPanel.PageDescriptors.CollectionChanged += PageDescriptors_CollectionChanged;
            foreach (var page in Pages) {
                page.StartObserving();
            }

        }

        // CollectiobChanged needs to be done here, because only the VM level can do things like create
        // new PageEditVMs when new ones are added to the Definition.PageDescriptors collection. Views don't have that
        // authority.
        private void PageDescriptors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action) {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add: {
                        // Only the first new item is handled. It is inserted at the same index it
                        // took in the descriptor collection, so Pages mirrors that collection.
                        var newDescriptor = e.NewItems[0] as PageDescriptor;
                        var newPage = new PageEditVM(this.EditableMapperDef, newDescriptor);
                        // A page created while observing starts observing at once, like the pages
                        // that existed before it.
                        newPage.StartObserving();
                        Pages.Insert(e.NewStartingIndex, newPage);
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move: {
                        Pages.Move(e.OldStartingIndex, e.NewStartingIndex);
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove: {
                        var removed = e.OldItems[0] as PageDescriptor;
                        // The page is matched by page number rather than by index. SingleOrDefault
                        // throws if two pages share a number and returns null if none match.
                        var removedPage = Pages.SingleOrDefault((p) => p.PageNumber == removed.PageNumber);
                        if (removedPage != null) {
                            removedPage.StopObserving();
                            Pages.Remove(removedPage);
                        }
                        break;
                    }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset: {
                        Pages.Clear();
                        break;
                    }
                // Replace changes are not mirrored into Pages.
                default:
                    return;
            }

        }

        public void StopObserving()
        {
            this.EditableMapperDef.Presentation.ControlPanel.PageDescriptors.CollectionChanged -= PageDescriptors_CollectionChanged;
            foreach (var page in Pages) {
                page.StopObserving();
            }
        }

        public void ZoomIn()
        {
            // From 1.75 this gives 2, after which ZoomInEnabled turns false.
            ZoomLevel = Math.Min(MaxZoomLevel, ZoomLevel + ZoomStep);
        }
        public void ZoomOut()
        {
            ZoomLevel = Math.Max(MinZoomLevel, ZoomLevel - ZoomStep);
        }

        public bool TryValidateForGridSize(string value, out int parsedValue)
        {
            parsedValue = 0;
            if (string.IsNullOrWhiteSpace(value)) {
                return false;
            }

            try {
                // int.Parse throws on non-numeric or out-of-range text, and the catch turns that
                // into failure. Zero or negative numbers also fail, but they are still left in
                // parsedValue.
                parsedValue = int.Parse(value);
                return parsedValue > 0;
            } catch (Exception) {
                return false;
            }
        }

        public void TryAddPage()
        {
            // At most 20 pages can exist.
            if (Pages.Count < 20) {
                // The current page count, for example 3, is passed to the new descriptor. Pages
                // itself is updated only by the CollectionChanged handler, so no page view-model
                // appears unless observing has started.
                var newDescriptor = new PageDescriptor(this.Pages.Count);
                EditableMapperDef.Presentation.ControlPanel.PageDescriptors.Add(newDescriptor);
            }
        }

    }
}
