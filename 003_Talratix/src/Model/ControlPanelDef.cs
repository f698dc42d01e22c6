/*
 * Holds a control panel's static elements, page descriptors, style and orientation, and converts
 * between that model and JSON. The parameterless constructor starts with one blank page, Modern
 * style and Portrait orientation. The JSON constructor builds the static elements through
 * InterfaceElement, deserializes the pages and sorts them by number, then parses the two enums.
 * ToJson writes the same keys back, with numPages taken from the current page count rather than
 * from any stored value.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /*
     * ControlPanelDef is a container for the pages and static components of a user-designed control panel.
     * pages are containers for widgets (interactive components) and (optionally) static components.
     * A control panel must have at least one page, but does not have to have any static components.
     * 
     * JSON format:
     * <controlPanelDef>::= {
     * {"staticElements" : [<interfaceElement>,...]}   optional
     * {"numPages" : <int>}
     * {"pageDescriptors" : [{pageName:"Page 1", ...}, {pageName:"Page2",...}, ...]  // one for each page
     * {"panelStyle": <PanelStyleType>}
     * {"panelOrientation": <PanelOrientationType>}
     *
     */

    internal class ControlPanelDef : BaseObservable
    {
        public const string StaticComponentsKey = "staticElements";
        public const string NumPagesKey = "numPages";
        public const string PageDescriptorsKey = "pageDescriptors";
        public const string PanelStyleKey = "panelStyle";
        public const string PanelOrientationKey = "panelOrientation";

        public enum PanelStyleType { Modern };
        public enum PanelOrientationType { Portrait, Landscape };

        public List<InterfaceElement> StaticElements { get; } = new List<InterfaceElement>();

        public PreClearResetObservableCollection<PageDescriptor> PageDescriptors { get; } = new PreClearResetObservableCollection<PageDescriptor>();

        public int NumPages => PageDescriptors.Count;

        public PanelStyleType PanelStyle { get; }

        public PanelOrientationType PanelOrientation { get; }

        public ControlPanelDef()
        {
            // CreateBlankPage gives "Page 1", number 0, so the default panel meets the rule of at
            // least one page.
            PageDescriptors.Add(PageDescriptor.CreateBlankPage());
            PanelStyle = PanelStyleType.Modern;
            PanelOrientation = PanelOrientationType.Portrait;
        }

        public ControlPanelDef(JObject json)
        {
            // Both a missing key and an empty array leave StaticElements empty.
            if ((json[StaticComponentsKey] != null) && json[StaticComponentsKey].HasValues)
            {
                var staticElements = (JArray)json[StaticComponentsKey];

                foreach (JObject element in staticElements)
                {
                    // Each static element is built with mapping id -1.
                    var statEle = new InterfaceElement(element, -1);
                    StaticElements.Add(statEle);
                }
            }

            // Only this list sets the page count; the numPages value in the JSON is never read.
            var pageDescriptors = json[PageDescriptorsKey].ToObject<List<PageDescriptor>>();

            // Sorts ascending by PageNumber: descriptors numbered 2, 0, 1 end up in the order 0,
            // 1, 2.
            pageDescriptors.Sort((left, right) => left.PageNumber >= right.PageNumber ? 1 : -1);

            foreach (var page in pageDescriptors)
            {
                PageDescriptors.Add(page);
            }

            // The parse ignores case. When the text is missing or is no member name, TryParse
            // leaves the enum's first member, so the style falls back to Modern and the
            // orientation to Portrait.
            Enum.TryParse(json.StringOrEmpty(PanelStyleKey), true, out PanelStyleType panStyle);
            Enum.TryParse(json.StringOrEmpty(PanelOrientationKey), true, out PanelOrientationType panOrient);

            PanelStyle = panStyle;
            PanelOrientation = panOrient;
        }

        public JObject ToJson()
        {
            // The staticElements array is written even when it is empty.
            var arr = new JArray();

            foreach (InterfaceElement element in StaticElements)
            {
                arr.Add(element.ToJson());
            }

            // Styles are written as enum names such as "Landscape", which the JSON constructor's
            // case-insensitive parse reads back. Page descriptors are serialized under their
            // JsonProperty names.
            var json = new JObject
            {
                [StaticComponentsKey] = arr,
                [NumPagesKey] = NumPages,
                [PageDescriptorsKey] = JArray.FromObject(PageDescriptors),         
                [PanelStyleKey] = PanelStyle.ToString(),
                [PanelOrientationKey] = PanelOrientation.ToString()
            };

            return json;
        }
    }
}
