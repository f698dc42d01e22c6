using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a square toggle showing one icon per state.
    /// </summary>
    internal class IconToggleButtonElementProperties : ElementProperties
    {
        private string primaryIconName;
        [JsonProperty(PrimaryIconNameKey)]
        public string PrimaryIconName { get => primaryIconName; set { primaryIconName = value; OnPropertyChanged(); } }

        private string secondaryIconName;
        [JsonProperty(SecondaryIconNameKey)]
        public string SecondaryIconName { get => secondaryIconName; set { secondaryIconName = value; OnPropertyChanged(); } }

        /// <summary>
        /// A 50 by 50 square, like the icon button. Each state gets its own icon name, so on and
        /// off look different.
        /// </summary>
        public static IconToggleButtonElementProperties GetDefaultProperties()
        {
            return new IconToggleButtonElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 50,
                Width = 50,
                PrimaryIconName = "forward-default",
                SecondaryIconName = "back-default"
            };
        }
    }
}
