/*
 * Edits one page of a control panel. It wraps a PageDescriptor for the page's name, number, height
 * and background color, and holds two element lists: widgets built from mapping rules whose widget
 * sits on this page, and decoration elements built from static elements on this page.
 * StartObserving subscribes to the mapper definition's mapping list, each mapping and the page
 * descriptor list, so that widgets and the Pages name list follow model changes; StopObserving
 * removes those subscriptions. Refresh rebuilds both element lists from the model. Page removal
 * and reordering rewrite page numbers on descriptors, rule widgets and static elements.
 * ApplyConstraints is passed to every element view model to keep it inside the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
	class PageEditVM : BaseViewModel, IStylePageElement, ISizeable, IPagePositionValidator
	{
		/// <summary>
		/// Height range enforced by the PageHeight setter; PageWidth also returns MinPageHeight, so
		/// every page is 360 wide.
		/// </summary>
		const int MinPageHeight = 360;
		const int MaxPageHeight = 2048;

		/// <summary>
		/// Grid step in pixels that ApplySeedOffset uses to place elements that have no position
		/// yet.
		/// </summary>
		const int VerticalWidgetOffset = 25;
		const int HorizontalWidgetOffset = 25;

		#region Page Properties
		public string PageName { get { return pageDescriptor.PageName; }
			set { pageDescriptor.PageName = value; OnPropertyChanged("PageName"); } }
		/// <summary>
		/// The setter also raises CanMoveLeft, CanMoveRight and ShowMultiPageUI through
		/// NotifyPagesProperties, because they all depend on the page number.
		/// </summary>
		public int PageNumber { get { return pageDescriptor.PageNumber; }
			set { pageDescriptor.PageNumber = value; OnPropertyChanged("PageNumber");
				NotifyPagesProperties(); } }
		/// <summary>
		/// The value is clamped, so setting 5000 stores 2048 and setting 100 stores 360; Height is
		/// raised too because the ISizeable Height mirrors this value.
		/// </summary>
		public int PageHeight { get { return pageDescriptor.Height; }
			set { pageDescriptor.Height = MathExt.Clamp(value, MinPageHeight, MaxPageHeight);
				OnPropertyChanged("PageHeight"); OnPropertyChanged("Height"); } }
		/// <summary>
		/// Width is fixed, so SetWidth ignores its input and ShowWidth hides the width field.
		/// </summary>
		public int PageWidth { get { return MinPageHeight; } }
		/// <summary>
		/// PageX and PageY live only in this view model and are not written to the descriptor.
		/// </summary>
		int pageX;
		public int PageX { get { return pageX; } set { pageX = value; OnPropertyChanged("PageX"); } }
		int pageY;
		public int PageY { get { return pageY; } set { pageY = value; OnPropertyChanged("PageY"); } }
		public string BackgroundColor { get { return pageDescriptor.BackgroundColor; }
			private set { pageDescriptor.BackgroundColor = value; OnPropertyChanged("BackgroundColor"); } }
		public string BackgroundImageUri { get { return pageDescriptor.BackgroundImageUri; } }
		#endregion
		
		#region Style View Model
		/// <summary>
		/// Only the primary color, which is the page background, is offered in the style editor;
		/// the other style members return fixed or empty values.
		/// </summary>
		public bool ShowPrimaryStyleColor { get { return true; } }
		public bool ShowSecondaryStyleColor { get { return false; } }
		public bool ShowStyleSelector { get { return false; } }
		public bool ShowIconSelector { get { return false; } }
		public bool ShowSecondaryIconSelector { get { return false; } }
		public bool ShowLineWeightSelector { get { return false; } }

		/// <summary>
		/// Writing the primary color stores the page background and raises both BackgroundColor and
		/// PrimaryColor.
		/// </summary>
		public string PrimaryColor { get { return BackgroundColor; }
			set { BackgroundColor = value; OnPropertyChanged("PrimaryColor"); } }
		public string SecondaryColor { get; set; }

		public StyleHolder SelectedStyle { get; set; }
		public List<StyleHolder> Styles => null;

		public string SelectedIcon { get; set; }
		public List<string> Icons => null;
		public string SelectedSecondaryIcon { get; set; }

		public int LineWeight { get; set; }

		public string PrimaryColorLabel { get { return I18N.String(I18N.LayoutEditorPageBackgroundStyleLabel); } }
		public string SecondaryColorLabel { get { return ""; } }
		public string StyleLabel { get { return ""; } }
		public string IconLabel { get { return ""; } }
		public string SecondaryIconLabel { get { return ""; } }
		public string LineWeightLabel { get { return ""; } }
		#endregion

		#region Sizeable Properties
		public int Height => PageHeight;
		/// <summary>
		/// Fractions are truncated by the cast, and the PageHeight setter then clamps the result.
		/// </summary>
		public void SetHeight(double val) => PageHeight = (int)val;
		public int Width => PageWidth;
		public void SetWidth(double val) { }
		public bool RatioLocked => false;
		public bool SizeRatioLinked { get; set; }
		public bool ShowHeight => true;
		public bool ShowWidth => false;
		#endregion
		
		#region Multi-Page UI
		/// <summary>
		/// Pages holds one name per descriptor index, so these compare PageNumber against its
		/// range; Pages stays empty until SetupPages runs in StartObserving.
		/// </summary>
		public bool CanMoveLeft { get { return PageNumber > 0; } }
		public bool CanMoveRight { get { return PageNumber < Pages.Count - 1; } }
		public bool ShowMultiPageUI { get { return Pages.Count > 1; } }
		#endregion
		
		public ObservableCollection<PageElementEditVM> DecorationElements { get;
			private set; } = new ObservableCollection<PageElementEditVM>();
		public ObservableCollection<WidgetContainerViewModel> WidgetElements { get;
			private set; } = new ObservableCollection<WidgetContainerViewModel>();
		/// <summary>
		/// Page names indexed by page number, kept in the same order as the control panel's
		/// PageDescriptors.
		/// </summary>
		public ObservableCollection<string> Pages { get; private set; } = new ObservableCollection<string>();

		private readonly PageDescriptor pageDescriptor;
		
		MapperDef EditableMapperDef { get; }

		public PageEditVM(MapperDef def, PageDescriptor descriptor)
		{
			EditableMapperDef = def;
			pageDescriptor = descriptor;
		}

		/// <summary>
		/// Records whether StartObserving has run, so widgets added or removed later are started or
		/// stopped to match.
		/// </summary>
		bool IsObserving = false;

		/// <summary>
		/// Widgets already in WidgetElements are started here, and IsObserving is set last. Widgets
		/// added afterwards by TryAddWidget therefore start themselves.
		/// </summary>
		public void StartObserving()
		{
			EditableMapperDef.PropertyChanged += EditableMapperDef_PropertyChanged;
			EditableMapperDef.Mappings.CollectionChanged += Mappings_CollectionChanged;
			
			foreach (var mapping in EditableMapperDef.Mappings)
			{
				mapping.PropertyChanged += Mapping_PropertyChanged;
			}

			EditableMapperDef.Presentation.ControlPanel.PageDescriptors.CollectionChanged += PageDescriptors_CollectionChanged;
			SetupPages();

			foreach (var widget in WidgetElements)
			{
				widget.StartObserving();
			}

			IsObserving = true;
		}

		/// <summary>
		/// A change to a rule's Widget, or a notification with no property name, either drops the
		/// rule's widget or tries to add one. An add is skipped when the widget is on another page
		/// or is already shown.
		/// </summary>
		private void Mapping_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName.Equals("Widget"))
			{
				var rule = sender as MapperRule;
				if (rule != null)
				{
					if (rule.Widget == null || rule.Widget.WidgetType == InterfaceElement.WidgetKind.None)
					{
						RemoveWidget(rule);
					}
					else
					{
						TryAddWidget(rule);
					}
				}
			}
		}

		/// <summary>
		/// Undoes each subscription made in StartObserving and empties Pages.
		/// </summary>
		public void StopObserving()
		{
			EditableMapperDef.PropertyChanged -= EditableMapperDef_PropertyChanged;
			EditableMapperDef.Mappings.CollectionChanged -= Mappings_CollectionChanged;
			EditableMapperDef.Presentation.ControlPanel.PageDescriptors.CollectionChanged -= PageDescriptors_CollectionChanged;

			foreach (var mapping in EditableMapperDef.Mappings)
			{
				mapping.PropertyChanged -= Mapping_PropertyChanged;
			}

			TeardownPages();

			foreach (var widget in WidgetElements)
			{
				widget.StopObserving();
			}

			IsObserving = false;
		}

		/// <summary>
		/// Only the first added or removed item is read. Reset stops every shown widget and unhooks
		/// its rule, because the removed rules are not reported. Move leaves the widgets unchanged.
		/// </summary>
		private void Mappings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			var newMapping = e.NewItems != null && e.NewItems.Count > 0 ? e.NewItems[0] as MapperRule : null;
			var oldMapping = e.OldItems != null && e.OldItems.Count > 0 ? e.OldItems[0] as MapperRule : null;
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					newMapping.PropertyChanged += Mapping_PropertyChanged;
					TryAddWidget(newMapping);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					oldMapping.PropertyChanged -= Mapping_PropertyChanged;
					RemoveWidget(oldMapping);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					oldMapping.PropertyChanged -= Mapping_PropertyChanged;
					newMapping.PropertyChanged += Mapping_PropertyChanged;

					RemoveWidget(oldMapping);
					TryAddWidget(newMapping);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					{
						foreach (var widget in WidgetElements)
						{
							widget.StopObserving();
							widget.Rule.PropertyChanged -= Mapping_PropertyChanged;
						}
						WidgetElements.Clear();
					}
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					break;
			}
		}

		/// <summary>
		/// Applies only when both coordinates are -1, and it counts WidgetElements even when the
		/// element is a decoration. Example at height 360 and width 360: 14 rows and 14 columns.
		/// With 20 widgets in use, yRegion is 20 % 14 = 6 and xRegion is (20 / 14) % 14 = 1, giving
		/// position (25, 150).
		/// </summary>
		void ApplySeedOffset(PageElementEditVM vm)
		{
			if (vm.XPosition == -1 && vm.YPosition == -1)
			{
				var regionsInUse = WidgetElements.Count;
				var maxRegionsPerCol = PageHeight / VerticalWidgetOffset;
				var yRegion = regionsInUse % maxRegionsPerCol;
				var xRegion = (regionsInUse / maxRegionsPerCol) % (PageWidth / HorizontalWidgetOffset);

				vm.XPosition = xRegion * HorizontalWidgetOffset;
				vm.YPosition = yRegion * VerticalWidgetOffset;
			}
		}

		/// <summary>
		/// Returns true only when the rule has a widget on this page and no widget view model
		/// exists for that rule yet; the duplicate check keeps at most one per rule.
		/// </summary>
		bool TryAddWidget(MapperRule rule)
		{
			if (rule.Widget != null
				&& rule.Widget.PageNumber == PageNumber
				&& WidgetElements.Count(element => element.Rule == rule) == 0)
			{
				var wVM = new WidgetContainerViewModel(rule, ApplyConstraints);
				ApplySeedOffset(wVM.PageElement);

				// If the page is not observing yet, the widget is left for the loop in
				// StartObserving to start.
				if (IsObserving)
				{
					wVM.StartObserving();
				}
				WidgetElements.Add(wVM);
				return true;
			}
			return false;
		}

		void RemoveWidget(MapperRule rule)
		{
			// SingleOrDefault throws if two widgets share a rule; TryAddWidget's duplicate check
			// keeps that from happening.
			var widget = WidgetElements.SingleOrDefault(w => w.Rule == rule);
			if (widget != null)
			{
				if (IsObserving)
				{
					widget.StopObserving();
				}
				WidgetElements.Remove(widget);
			}
		}

		private void EditableMapperDef_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Raises every property that is derived from PageNumber or Pages.Count.
		/// </summary>
		void NotifyPagesProperties()
		{
			OnPropertyChanged("CanMoveLeft");
			OnPropertyChanged("CanMoveRight");
			OnPropertyChanged("ShowMultiPageUI");
			OnPropertyChanged("PageNumber");
		}
		
		/// <summary>
		/// Rebuilds Pages in descriptor order, so Pages[i] is the name of descriptor i, and
		/// subscribes to each descriptor for name and number changes.
		/// </summary>
		void SetupPages()
		{
			Pages.Clear();

			foreach (var pageDesc in EditableMapperDef.Presentation.ControlPanel.PageDescriptors)
			{
				pageDesc.PropertyChanged += Page_PropertyChanged;
				Pages.Add(pageDesc.PageName);
			}

			NotifyPagesProperties();
		}

		void TeardownPages()
		{
			foreach (var pageDesc in EditableMapperDef.Presentation.ControlPanel.PageDescriptors)
			{
				pageDesc.PropertyChanged -= Page_PropertyChanged;
			}
			Pages.Clear();

			NotifyPagesProperties();
		}

		/// <summary>
		/// Add, Remove and Replace read only the first item. Move repeats the same index move on
		/// Pages. Reset only unhooks the descriptors and empties Pages.
		/// </summary>
		private void PageDescriptors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
					AddPage(e.NewItems[0] as PageDescriptor);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
					RemovePage(e.OldItems[0] as PageDescriptor);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
					RemovePage(e.OldItems[0] as PageDescriptor);
					AddPage(e.NewItems[0] as PageDescriptor);
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
					Pages.Move(e.OldStartingIndex, e.NewStartingIndex);
					NotifyPagesProperties();
					break;
				case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
					TeardownPages();
					break;
			}
		}

		/// <summary>
		/// The name is removed at the removed page's number, except for this page's own descriptor;
		/// the subscription is dropped in both cases.
		/// </summary>
		private void RemovePage(PageDescriptor page)
		{
			if (page != pageDescriptor)
			{
				Pages.RemoveAt(page.PageNumber);
			}

			page.PropertyChanged -= Page_PropertyChanged;
			NotifyPagesProperties();
		}

		/// <summary>
		/// The name is inserted at the page's own number, so descriptor numbers must already match
		/// their list positions.
		/// </summary>
		private void AddPage(PageDescriptor page)
		{
			page.PropertyChanged += Page_PropertyChanged;
            Pages.Insert(page.PageNumber, page.PageName);
			
			NotifyPagesProperties();
		}

		/// <summary>
		/// A number change on this page's descriptor refreshes the move flags. A name change on any
		/// page rewrites the Pages entry at that page's number.
		/// </summary>
		private void Page_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var page = sender as PageDescriptor;
			if (page == pageDescriptor)
			{
				if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName.Equals("PageNumber"))
				{
					NotifyPagesProperties();
				}
			}

			if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName.Equals("PageName"))
			{
				if (page != null)
				{
					Pages[page.PageNumber] = page.PageName;
				}
			}
		}

		#region Widget Management
		/// <summary>
		/// Rebuilds both lists from the model. TryAddWidget filters mappings to this page, and
		/// static elements are filtered here by page number. ConstructStaticElementVM returns null
		/// for elements that get no view model.
		/// </summary>
		public void Refresh()
		{
			WidgetElements.Clear();
			DecorationElements.Clear();

			foreach (var mapping in EditableMapperDef.Mappings)
			{
				TryAddWidget(mapping);
			}

			foreach (var element in EditableMapperDef.Presentation.ControlPanel.StaticElements)
			{
				if (element.PageNumber == PageNumber)
				{
					var vm = ConstructStaticElementVM(element);
					if (vm != null)
					{
						DecorationElements.Add(vm);
					}
				}
			}
		}

		/// <summary>
		/// Stops each widget before clearing, then empties both lists.
		/// </summary>
		public void Teardown()
		{
			foreach (var widget in WidgetElements)
			{
				widget.StopObserving();
			}

			WidgetElements.Clear();
			DecorationElements.Clear();
		}

		/// <summary>
		/// Returns null for elements that are not control panel elements or not static components.
		/// A static kind without a dedicated view model falls back to the base PageElementEditVM.
		/// </summary>
		PageElementEditVM ConstructStaticElementVM(InterfaceElement element)
		{
			if (!element.IsControlPanelElement)
			{
				return null;
			}

			PageElementEditVM result = null;
			if (element.IsStaticComponent)
			{
				switch (element.StaticComponentType)
				{
					case InterfaceElement.StaticComponentKind.StaticText:
						{
							result = new StaticTextEditVM(element, ApplyConstraints);
						}
						break;

					case InterfaceElement.StaticComponentKind.StaticLine:
						{
							result = new StaticLineEditVM(element, ApplyConstraints);
						}
						break;

					case InterfaceElement.StaticComponentKind.StaticRectangle:
						{
							result = new StaticRectangleEditVM(element, ApplyConstraints);
						}
						break;
				}

				if (result == null)
				{
					result = new PageElementEditVM(element, ApplyConstraints);
				}
			}
			return result;
		}

		/// <summary>
		/// The element is added to the model first, then wrapped, seeded with a grid position if it
		/// has none, and shown.
		/// </summary>
		void AddStaticElement(InterfaceElement element)
		{
			EditableMapperDef.Presentation.ControlPanel.StaticElements.Add(element);
			var vm = ConstructStaticElementVM(element);
			ApplySeedOffset(vm);
			DecorationElements.Add(vm);
		}

		public void AddStaticTextElement()
		{
			AddStaticElement(new InterfaceElement(InterfaceElement.StaticComponentKind.StaticText));
		}

		public void AddStaticLineElement()
		{
			AddStaticElement(new InterfaceElement(InterfaceElement.StaticComponentKind.StaticLine));
		}

		public void AddStaticRectangleElement()
		{
			AddStaticElement(new InterfaceElement(InterfaceElement.StaticComponentKind.StaticRectangle));
		}

		/// <summary>
		/// The copy is built from the source element, so it gets a grid position only if the source
		/// had none (both coordinates -1).
		/// </summary>
		public void DuplicateStaticElement(InterfaceElementVM vm)
		{
			if (vm != null && vm.IsStaticComponent)
			{
				AddStaticElement(new InterfaceElement(vm.element));
			}
		}

		/// <summary>
		/// Removes the element from both the view and the model's static element list.
		/// </summary>
		public void DeleteStaticElement(PageElementEditVM vm)
		{
			if (vm != null && vm.IsStaticComponent)
			{
				DecorationElements.Remove(vm);
				EditableMapperDef.Presentation.ControlPanel.StaticElements.Remove(vm.element);
			}
		}

		/// <summary>
		/// Removes only the view model from this page's lists; the rule or static element stays in
		/// the model.
		/// </summary>
		public void RemoveElement(object element)
		{
			if (WidgetElements.Contains(element))
			{
				var widgetVM = element as WidgetContainerViewModel;
				WidgetElements.Remove(widgetVM);
			}
			else if (DecorationElements.Contains(element))
			{
				var decoVM = element as PageElementEditVM;
				DecorationElements.Remove(decoVM);
			}
			else
			{
				DebugAlert.Fail(string.Format("An element that doesn't exist was attempted to be removed: {0}", element));
			}
		}

		/// <summary>
		/// Sets this page's number and the offsets, truncated to int, so 12.7 becomes 12. Unlike
		/// TryAddWidget, no duplicate check or StartObserving call is made here.
		/// </summary>
		public void AddElement(object element, double offsetX, double offsetY)
		{
			if (element is WidgetContainerViewModel)
			{
				var widgetVM = element as WidgetContainerViewModel;
				widgetVM.PageElement.PageNumber = PageNumber;
				widgetVM.PageElement.XPosition = (int)offsetX;
				widgetVM.PageElement.YPosition = (int)offsetY;
				WidgetElements.Add(widgetVM);
			}
			else if (element is PageElementEditVM)
			{
				var decoVM = element as PageElementEditVM;
				decoVM.PageNumber = PageNumber;
				decoVM.XPosition = (int)offsetX;
				decoVM.YPosition = (int)offsetY;
				DecorationElements.Add(decoVM);
			}
			else
			{
				DebugAlert.Fail(string.Format("An element that isn't compatible was attempted to be added: {0}", element));
			}
		}
		#endregion

		#region Page Management
		/// <summary>
		/// Clears the widget of every rule shown here, then shifts every later page down by one on
		/// rule widgets, static elements and descriptors. Example: removing page 1 of pages 0 to 3
		/// turns pages 2 and 3 into 1 and 2.
		/// </summary>
		public void RemovePage()
		{
			var pageNum = pageDescriptor.PageNumber;

			// Rules are collected first because clearing Widget fires Mapping_PropertyChanged,
			// which removes from WidgetElements while it would still be iterated.
			List<MapperRule> peerSolverMappings = new List<MapperRule>();
			foreach (var widget in WidgetElements)
			{
				var rule = EditableMapperDef.Mappings.SingleOrDefault(m => m == widget.Rule);
				if (rule != null)
				{
					peerSolverMappings.Add(rule);
				}
			}
			foreach (var rule in peerSolverMappings)
			{
				rule.Widget = null;
			}

			foreach (var rule in EditableMapperDef.Mappings)
			{
				if (rule.Widget != null && rule.Widget.PageNumber > pageNum)
				{
					rule.Widget.ElementProperties.PageNumber -= 1; // Shift down
				}
			}

			// Removal is deferred because StaticElements cannot be changed while the foreach walks
			// it.
			var invalidStatics = new List<InterfaceElement>();
			foreach (var element in EditableMapperDef.Presentation.ControlPanel.StaticElements)
			{
				if (element.PageNumber == pageNum)
				{
					invalidStatics.Add(element);
				}
				else if (element.PageNumber > pageNum)
				{
					element.ElementProperties.PageNumber -= 1;
				}
			}
			foreach (var element in invalidStatics)
			{
				EditableMapperDef.Presentation.ControlPanel.StaticElements.Remove(element);
			}

			// This raises CollectionChanged, which updates Pages on every observing page.
			EditableMapperDef.Presentation.ControlPanel.PageDescriptors.Remove(pageDescriptor);
			foreach (var page in EditableMapperDef.Presentation.ControlPanel.PageDescriptors)
			{
				if (page.PageNumber > pageNum)
				{
					page.PageNumber -= 1;
				}
			}
		}

		public void ReorderPageMovePrevious()
		{
			// Cannot move the first page back
			if (PageNumber > 0)
			{
				var newPageNum = PageNumber - 1;
				MovePage(newPageNum);
			}
		}

		public void ReorderPageMoveNext()
		{
			// Cannot move the last page forward
			if (PageNumber < Pages.Count - 1)
			{
				var newPageNum = PageNumber + 1;
				MovePage(newPageNum);
			}
		}

		/// <summary>
		/// Swaps this page with its neighbor. Example: moving page 2 to 1 gives descriptor 1 and
		/// everything on page 1 number 2, then this page's elements number 1. The model loops run
		/// before this page's elements are renumbered; otherwise they would match this page's
		/// elements too.
		/// </summary>
		void MovePage(int newPageNum)
		{
			EditableMapperDef.Presentation.ControlPanel.PageDescriptors[newPageNum]
				.PageNumber = PageNumber;

			foreach (var rule in EditableMapperDef.Mappings)
			{
				if (rule.Widget != null && rule.Widget.PageNumber == newPageNum)
				{
					rule.Widget.ElementProperties.PageNumber = PageNumber;
				}
			}

			foreach (var element in EditableMapperDef.Presentation.ControlPanel.StaticElements)
			{
				if (element.PageNumber == newPageNum)
				{
					element.ElementProperties.PageNumber = PageNumber;
				}
			}

			foreach (var element in WidgetElements)
			{
				element.PageElement.PageNumber = newPageNum;
			}

			foreach (var element in DecorationElements)
			{
				element.PageNumber = newPageNum;
			}

			// The old number is saved before PageNumber is overwritten, because Move needs the
			// source index.
			var index = PageNumber;
            var finalNum = newPageNum;
			PageNumber = newPageNum;
			EditableMapperDef.Presentation.ControlPanel.PageDescriptors.Move(index, finalNum);
		}
		#endregion

		#region IPageElementValidator
        /// <summary>
        /// Shrinks the size to the page, then shifts the position so the rectangle fits. Example at
        /// width 360: x=300, y=-10, w=100, h=50 needs no shrink; x+w=400 exceeds 360, so x becomes
        /// 260, and y is raised to 0, giving Rect(260, 0, 100, 50).
        /// </summary>
        public Rect ApplyConstraints(double xPos, double yPos, double width, double height)
		{
			// If width or height extend past the size of the page,
			// shrink to be the size of the page
			if (width > PageWidth)
			{
				width = PageWidth;
			}
			if (height > PageHeight)
			{
				height = PageHeight;
			}

			// Shift the picture if it's too close to an edge
			if (xPos < 0)
			{
				xPos = 0;
			}
			else if (xPos + width > PageWidth)
			{
				xPos = PageWidth - width;
			}

			if (yPos < 0)
			{
				yPos = 0;
			}
			else if (yPos + height > PageHeight)
			{
				yPos = PageHeight - height;
			}

			return new Rect(xPos, yPos, width, height);
		}
		#endregion
		
		public override string ToString()
		{
			return "";
		}
	}
}
