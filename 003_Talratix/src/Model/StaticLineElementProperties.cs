using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a straight line; LineWeight is its thickness across ElementOrientation.
    /// </summary>
    internal class StaticLineElementProperties : ElementProperties
    {
        private string primaryColor;
        [JsonProperty(PrimaryColorKey)]
        public string PrimaryColor { get => primaryColor; set { primaryColor = value; OnPropertyChanged(); } }

        private int lineWeight;
        [JsonProperty(LineWeightKey)]
        public int LineWeight { get => lineWeight; set { lineWeight = value; OnPropertyChanged(); } }

        private InterfaceElement.OrientationType elementOrientation;
        [JsonProperty(ElementOrientationKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.OrientationType ElementOrientation { get => elementOrientation; set { elementOrientation = value; OnPropertyChanged(); } }

        /// <summary>
        /// Height 2 equals LineWeight 2, so the default horizontal line exactly fills its box.
        /// Width 150 is its length. Change the two values together.
        /// </summary>
        public static StaticLineElementProperties GetDefaultProperties()
        {
            return new StaticLineElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 2,
                Width = 150,
                PrimaryColor = "#000000",
                LineWeight = 2,
                ElementOrientation = InterfaceElement.OrientationType.Horizontal
            };
        }
    }
}
