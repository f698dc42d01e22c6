using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a duration picker field.
    /// </summary>
    internal class TimeDurationElementProperties : ElementProperties
    {
        private int textSize;
        [JsonProperty(TextSizeKey)]
        public int TextSize { get => textSize; set { textSize = value; OnPropertyChanged(); } }

        /// <summary>
        /// Each call builds a new object, so callers may change it freely. The size matches the
        /// time selector default.
        /// </summary>
        public static TimeDurationElementProperties GetDefaultProperties()
        {
            return new TimeDurationElementProperties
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
