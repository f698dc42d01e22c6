using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a square button showing one icon.
    /// </summary>
    internal class IconButtonElementProperties : ElementProperties
    {
        private string primaryIconName;
        [JsonProperty(PrimaryIconNameKey)]
        public string PrimaryIconName { get => primaryIconName; set { primaryIconName = value; OnPropertyChanged(); } }

        /// <summary>
        /// Width and height are equal, which keeps the button square. Each call returns a new
        /// object.
        /// </summary>
        public static IconButtonElementProperties GetDefaultProperties()
        {
            return new IconButtonElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 50,
                Width = 50,
                PrimaryIconName = "forward-default"
            };
        }
    }
}
