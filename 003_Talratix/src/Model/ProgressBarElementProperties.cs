using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a read-only bar or ring.
    /// </summary>
    internal class ProgressBarElementProperties : ElementProperties
    {
        /// <summary>
        /// StringEnumConverter saves these by name. Renaming a member breaks saved files;
        /// reordering the members does not.
        /// </summary>
        public enum Style
        {
            Horizontal,
            Vertical,
            Ring
        }

        private Style widgetStyle;
        [JsonProperty(WidgetStyleKey)][JsonConverter(typeof(StringEnumConverter))]
        public Style WidgetStyle { get => widgetStyle; set { widgetStyle = value; OnPropertyChanged(); } }

        private string primaryColor;
        [JsonProperty(PrimaryColorKey)]
        public string PrimaryColor { get => primaryColor; set { primaryColor = value; OnPropertyChanged(); } }

        private int lineWeight;
        [JsonProperty(LineWeightKey)]
        public int LineWeight { get => lineWeight; set { lineWeight = value; OnPropertyChanged(); } }

        public static ProgressBarElementProperties GetDefaultProperties()
        {
            // A horizontal bar 200 wide and 10 tall, drawn in a 4-unit line. Each call builds a
            // new object.
            return new ProgressBarElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 10,
                Width = 200,
                WidgetStyle = Style.Horizontal,
                PrimaryColor = "#009999",
                LineWeight = 4
            };
        }
    }
}
