using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a dropdown of the action's enumeration values.
    /// </summary>
    internal class EnumDropdownElementProperties : ElementProperties
    {
        private int textSize;
        [JsonProperty(TextSizeKey)]
        public int TextSize { get => textSize; set { textSize = value; OnPropertyChanged(); } }

        /// <summary>
        /// Each call builds a new object, so a caller can change the result without touching any
        /// other element.
        /// </summary>
        public static EnumDropdownElementProperties GetDefaultProperties()
        {
            return new EnumDropdownElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 40,
                Width = 160,
                TextSize = 14
            };
        }
    }
}
