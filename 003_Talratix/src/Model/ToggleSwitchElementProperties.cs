using Newtonsoft.Json;

namespace Talratix.Model
{
    //order of properties dedicates the order of attributes in the file
    internal class ToggleSwitchElementProperties : ElementProperties
    {
        private string primaryColor; //in the following properties, camelCase naming convention matches the JSON key std
        [JsonProperty(PrimaryColorKey)]
        public string PrimaryColor
        {
            get { return primaryColor; }
            set
            {
                primaryColor = value;
                OnPropertyChanged(nameof(PrimaryColor));
            }
        }

        /// <summary>
        /// Switch defaults: unplaced, on page 0, teal.
        /// </summary>
        public static ToggleSwitchElementProperties GetDefaultProperties()
        {
            var dprops = new ToggleSwitchElementProperties();

            dprops.XPosition = -1;
            dprops.YPosition = -1;
            dprops.Height = 20;
            // Width is derived from height so the switch keeps its proportions. The cast
            // truncates: 1.85 × 20 = 37.0, so the width is 37. Height must be set first or the
            // width comes out as 0.
            dprops.Width = (int) (1.85 * dprops.Height);
            dprops.PageNumber = 0;
            dprops.PrimaryColor = "#009999";
            

            return dprops;
        }
    }
}
