/*
 * Slider element settings: the shared layout plus a fill color and an orientation, with each
 * setter raising a change notification.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    //order of properties dedicates the order of attributes in the file
    internal class SliderElementProperties : ElementProperties
    {
        /// <summary>
        /// Preset slider: 200 wide, 32 high, page 0, position (-1, -1), horizontal. There is no
        /// UserStrings or serialization callback, so both added properties go straight to their own
        /// JSON keys.
        /// </summary>
        public static SliderElementProperties GetDefaultProperties()
        {
            var dprops = new SliderElementProperties();
            dprops.XPosition = -1;
            dprops.YPosition = -1;
            dprops.Height = 32;
            dprops.Width = 200;
            dprops.PageNumber = 0;
            dprops.ElementOrientation = InterfaceElement.OrientationType.Horizontal;
            dprops.PrimaryColor = "#009999";
            
            return dprops;
        }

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
        /// StringEnumConverter writes the orientation by member name, so the file holds a string
        /// such as "Horizontal" rather than a number.
        /// </summary>
        private InterfaceElement.OrientationType elementOrientation;
        [JsonProperty(ElementOrientationKey)]
        [JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.OrientationType ElementOrientation
        {
            get { return elementOrientation; }
            set
            {
                elementOrientation = value;
                OnPropertyChanged(nameof(ElementOrientation));
            }
        }
    }
}
