/*
 * Represents one control-panel page: its descriptor and the view models of the elements on it.
 * AddElements turns each control-panel element into a widget or static view model through
 * ConstructElementVM. It also indexes widgets by mapping id. Initialisation runs over all
 * elements, but observation starts and stops only the indexed widgets. Serialize writes the
 * descriptor, a static-element array and a widget object keyed by mapping id. The JSON constructor
 * reads back exactly that shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Cloud;
using Talratix.Model;
using GalaSoft.MvvmLight.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.ViewModel.AppInterface.ControlPanel
{
    internal class PageVM : ConnectedViewModel, IPageProvider
    {
        private readonly PageDescriptor pageDescriptor;

        /// <summary>
        /// These keys are shared by Serialize and the JSON constructor, and must match for a round
        /// trip.
        /// </summary>
        private const string PageDescriptorKey = "PageDescriptor";
        private const string StaticElementsListKey = "StaticElementsList";
        private const string WidgetElementsListKey = "WidgetElementsList";

        public string PageName => pageDescriptor.PageName;
        public int PageNumber => pageDescriptor.PageNumber;
        public int PageHeight => pageDescriptor.Height;

        /// <summary>
        ///  Pages have width of 360 px by default. If phone width
        ///  less than 360 px. Then it does not scale down.
        /// </summary>
        public const int DEFAULT_PAGE_WIDTH = 360;
        /// <summary>
        /// Always the constant, whatever the descriptor says.
        /// </summary>
        public int PageWidth => DEFAULT_PAGE_WIDTH;

        public string BackgroundColor => pageDescriptor.BackgroundColor;
        public string BackgroundImageUri => pageDescriptor.BackgroundImageUri;

        /// <summary>
        /// Typed by interface, but AddElements only adds PageElementVM instances, which the cast in
        /// InitInternalAsync relies on.
        /// </summary>
        public List<IPageElement> InterfaceElements { get; } = new List<IPageElement>();

        /// <summary>
        /// Keyed by widget MappingId and filled by ConstructElementVM. These are the only elements
        /// that take part in observation.
        /// </summary>
        private Dictionary<int, WidgetVM> mappingIdsToWidgetVMs { get; } = new Dictionary<int, WidgetVM>();

        public PageVM(PageDescriptor pd)
        {
            pageDescriptor = pd;
        }

        /// <summary>
        /// Expects the JSON that Serialize produces.
        /// </summary>
        public PageVM(string json, Mapper mapper)
        {
            JObject jobject = JObject.Parse(json);
            pageDescriptor = jobject[PageDescriptorKey].ToObject<PageDescriptor>();
            var elements = new List<InterfaceElement>();

            foreach (var element in jobject[StaticElementsListKey] as JArray)
            {
                // Static elements are built with -1 as the second argument, where widgets pass
                // their mapping id.
                elements.Add(new InterfaceElement(element as JObject, -1));
            }

            foreach (var element in jobject[WidgetElementsListKey] as JObject)
            {
                // Widget keys are parsed as integer mapping ids. A non-numeric key makes int.Parse
                // throw a FormatException.
                elements.Add(new InterfaceElement(element.Value as JObject, int.Parse(element.Key)));
            }

            AddElements(elements, mapper);
        }

        protected override Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            // A page has nothing of its own to refresh, so this always reports success.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Appends to the existing elements, so calling it twice adds both sets. Elements for which
        /// ConstructElementVM returns null are skipped.
        /// </summary>
        public void AddElements(List<InterfaceElement> elements, Mapper mapper)
        {
            var pageElements = new List<PageElementVM>();
            foreach (var element in elements)
            {
                var pageElement = ConstructElementVM(element, mapper);
                if (pageElement != null)
                {
                    pageElements.Add(pageElement);
                }
            }

            InterfaceElements.AddRange(pageElements);
            OnAllPropertiesChanged();
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            bool ret = true;
            // Every element is initialised. The &= keeps the result false if any element failed.
            foreach (PageElementVM se in InterfaceElements)
            {
                ret &= await se.InitAsync(cancellationToken);
            }

            return ret;
        }


        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            bool res = true;
            // Static elements are not observed, only widgets.
            foreach (var element in mappingIdsToWidgetVMs.Values)
            {
                res &= await element.StartObservingAsync(cancellationToken);
            }

            return res;
        }

        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            bool res = true;
            foreach (var element in mappingIdsToWidgetVMs.Values)
            {
                res &= await element.StopObservingAsync(ctoken);
            }

            return res;
        }

        public string Serialize()
        {
            JArray staticElements = new JArray();
            foreach (var staticElement in InterfaceElements.Where(element => element.IsStaticComponent))
            {
                staticElements.Add(((PageElementVM)staticElement).element.ToJson());
            }

            JObject widgetElements = new JObject();
            foreach (var widgetElement in InterfaceElements.Where(element => element.IsWidget))
            {
                widgetElements[((PageElementVM)widgetElement).element.MappingId.ToString()] = 
                    ((PageElementVM)widgetElement).element.ToJson();
            }

            return new JObject
            {
                [PageDescriptorKey] = JObject.FromObject(pageDescriptor),
                [StaticElementsListKey] = staticElements,
                [WidgetElementsListKey] = widgetElements,
            }.ToString();
        }

        private PageElementVM ConstructElementVM(InterfaceElement element, Mapper mapper)
        {
            if (element.IsControlPanelElement == false)
            {
                return null;
            }

            PageElementVM ret = null;
            // The widget check comes before the static check, so an element flagged as both is
            // built as a widget.
            if (element.IsWidget)
            {
                switch (element.WidgetType)
                {
                    case InterfaceElement.WidgetKind.Button:
                        ret = new ButtonVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.EnumDropdown:
                        ret = new EnumDropdownVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.IconButton:
                        ret = new IconButtonVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.IconToggleButton:
                        ret = new IconToggleButtonVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.JoyStick1D:
                        ret = new Joystick1DVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.JoyStick2D:
                        ret = new Joystick2DVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.NumericSlider:
                        ret = new SliderVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.TextInput:
                        ret = new TextInputVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.ToggleButton:
                        ret = new ToggleButtonVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.ToggleSwitch:
                        ret = new ToggleSwitchVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.TimeDuration:
                        ret = new TimeDurationVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.StringDisplay:
                        ret = new StringDisplayVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.IndicatorLight:
                        ret = new IndicatorLightVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.VideoDisplay:
                        ret = new VideoDisplayVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.ImageDisplay:
                        ret = new ImageDisplayVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.ProgressBar:
                        ret = new ProgressBarVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.TimeSelection:
                        ret = new TimeSelectorVM(element, mapper);
                        break;
                    case InterfaceElement.WidgetKind.ColorSelector:
                    // These three kinds share one view model type.
                    case InterfaceElement.WidgetKind.EnumWheel:
                    case InterfaceElement.WidgetKind.MultiStateIndicator:
                        ret = new TestWidgetVM(element, mapper);
                        break;
                    default:
                        // An unlisted widget kind throws, which aborts the AddElements call in
                        // progress.
                        throw new ArgumentOutOfRangeException();
                }

                // Dictionary.Add throws ArgumentException if a widget with the same mapping id is
                // already on this page.
                mappingIdsToWidgetVMs.Add(((WidgetVM)ret).MappingId, (WidgetVM)ret);
                return ret;
            }

            if (element.IsStaticComponent)
            {
                // A static kind without its own view model falls back to a plain PageElementVM. An
                // element that is neither widget nor static returns null and is skipped.
                ret = GetStaticComponent(element);
                if (ret == null)
                {
                    return new PageElementVM(element);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns null for StaticIcon and any unlisted kind, leaving the fallback to the caller.
        /// </summary>
        public static PageElementVM GetStaticComponent(InterfaceElement element)
        {
            switch (element.StaticComponentType)
            {
                case InterfaceElement.StaticComponentKind.StaticText:
                    return new StaticTextVM(element);
                case InterfaceElement.StaticComponentKind.StaticLine:
                    return new StaticLineVM(element);
                case InterfaceElement.StaticComponentKind.StaticRectangle:
                    return new StaticRectangleVM(element);
                case InterfaceElement.StaticComponentKind.StaticIcon:
                default:
                    return null;
            }
        }
    }
}
