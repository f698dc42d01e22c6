/*
 * Describes one control-panel page: its name, zero-based number, height, background color and
 * optional background image. Json.NET serializes it through the JsonProperty names. Setting the
 * name or number raises a change notification, but setting the height, color or image does not.
 * Pages come from the parameterless constructor used for deserialization, from a zero-based index,
 * or from CreateBlankPage.
 */
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Android.Graphics;

namespace Talratix.Model
{
    //   JSON format:  {"pageName":"Page 1",  "pageNumber":0,  "pageHeight":640,  "backgroundColor":"#FFFFFF",  "backgroundImageUri":<string>}

    [Obfuscation(Feature = "renaming", Exclude = true)]
    internal class PageDescriptor : BaseObservable
    {
        public const string PageNameKey = "pageName";
        public const string PageNumberKey = "pageNumber";
        public const string HeightKey = "pageHeight";
        public const string BackgroundColorKey = "backgroundColor";
        public const string BackgroundImageURIKey = "backgroundImageUri";

        public const string DefaultBackgroundColor = "#FFFFFF";
        public const int DefaultPageHeight = 640;

        private string pageName;
        private int pageNumber;

        // JSON INterface for serialization and deserialization

        [JsonProperty(PageNameKey)]
        public string PageName
        {
            get => pageName;
            set
            {
                pageName = value;
                OnPropertyChanged(nameof(PageName));
            }
        }

        [JsonProperty(PageNumberKey)]
        public int PageNumber
        {
            get => pageNumber;
            set
            {
                pageNumber = value;
                OnPropertyChanged(nameof(PageNumber));
            }
        }

        [JsonProperty(HeightKey)]
        public int Height { get; set; }

        [JsonProperty(BackgroundColorKey)]
        public string BackgroundColor { get; set; }

        [JsonProperty(BackgroundImageURIKey)]
        public string BackgroundImageUri { get; set; }
        
        /// <summary>
        /// Json.NET uses this constructor, so a property missing from the JSON keeps the type
        /// default instead of the page defaults. For example, {"pageName":"A"} gives Height 0 and a
        /// null BackgroundColor, not 640 and "#FFFFFF".
        /// </summary>
        [JsonConstructor]
        public PageDescriptor()
        {
        }

        /// <summary>
        /// The index is zero-based and the name one-based: index 2 gives "Page 3" with PageNumber
        /// 2, height 640, a white background and no image.
        /// </summary>
        public PageDescriptor(int index)
        {
            PageName = $"Page {index + 1}";
            PageNumber = index;
            Height = DefaultPageHeight;
            BackgroundColor = DefaultBackgroundColor;
        }

        /// <summary>
        /// Builds the same page as new PageDescriptor(0): "Page 1", number 0, height 640, "#FFFFFF"
        /// and no background image.
        /// </summary>
        public static PageDescriptor CreateBlankPage()
        {
            return new PageDescriptor
            {
                PageName = "Page 1",
                PageNumber = 0,
                Height = DefaultPageHeight,
                BackgroundColor = DefaultBackgroundColor
            };
        }
    }
}
