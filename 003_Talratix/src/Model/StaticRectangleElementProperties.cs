using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a rectangle outline.
    /// </summary>
    internal class StaticRectangleElementProperties : ElementProperties
    {
        private string primaryColor;
        [JsonProperty(PrimaryColorKey)]
        public string PrimaryColor { get => primaryColor; set { primaryColor = value; OnPropertyChanged(); } }

        private int lineWeight;
        [JsonProperty(LineWeightKey)]
        public int LineWeight { get => lineWeight; set { lineWeight = value; OnPropertyChanged(); } }

        public static StaticRectangleElementProperties GetDefaultProperties()
        {
            // A 100 by 100 square outline with a 2-unit line. Each call builds a new object.
            return new StaticRectangleElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 100,
                Width = 100,
                PrimaryColor = "#000000",
                LineWeight = 2
            };
        }
    }
}
