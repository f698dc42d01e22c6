/*
 * Holds the settings of a toggle-button element: a shape plus two parallel appearance sets, each
 * with a color, text color, size, weight, alignment and label. The defaults label the primary set
 * "Off" and the secondary set "On". The two labels are kept out of the JSON and carried inside
 * UserStrings. OnSerialized copies them in before writing, and OnDeserialized copies them back out
 * after loading. Every setter raises a change notification, and the enum values are written by
 * name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    //order of properties dedicates the order of attributes in the file
    internal class ToggleButtonElementProperties : ElementProperties
    { 

        /// <summary>
        /// This type's own copy of the shape choices, Rectangle and Circle. StringEnumConverter
        /// writes the chosen value by name.
        /// </summary>
        public enum Style
        {
            Rectangle,
            Circle
        };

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

        private string textColor;
        [JsonProperty(TextColorKey)]
        public string TextColor
        {
            get { return textColor; }
            set
            {
                textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        private int textSize;
        [JsonProperty(TextSizeKey)]
        public int TextSize 
        {
            get { return textSize; }
            set
            {
                textSize = value;
                OnPropertyChanged(nameof(TextSize));
            }
        }
       
        private InterfaceElement.TextWeightType textWeight;
        [JsonProperty(TextWeightKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.TextWeightType TextWeight
        {
            get { return textWeight; }
            set
            {
                textWeight = value;
                OnPropertyChanged(nameof(TextWeight));
            }
        }

        private ToggleButtonElementProperties.Style widgetStyle;
        [JsonProperty(WidgetStyleKey)][JsonConverter(typeof(StringEnumConverter))]
        public ToggleButtonElementProperties.Style WidgetStyle
        {
            get { return widgetStyle; }
            set
            {
                widgetStyle = value;
                OnPropertyChanged(nameof(WidgetStyle));
            }
        }

        /// <summary>
        /// An empty JObject at construction, so OnSerialized can write the two label keys even on
        /// an object built by GetDefaultProperties.
        /// </summary>
        private JObject userStrings = new JObject();
        [JsonProperty(UserStringsKey)]
        public JObject UserStrings
        {
            get { return userStrings; }
            set
            {
                userStrings = value;
                OnPropertyChanged(nameof(UserStrings));
            }
        }
        
        /// <summary>
        /// Both labels are JsonIgnore and persist only through UserStrings under primaryLabel and
        /// secondaryLabel. A change to either label shows up in UserStrings only at the next
        /// serialization.
        /// </summary>
        private string primaryLabel;
        [JsonIgnore]
        public string PrimaryLabel
        {
            get { return primaryLabel; }
            set
            {
                primaryLabel = value;
                OnPropertyChanged(nameof(PrimaryLabel));
            }
        }

        private string secondaryLabel;
        [JsonIgnore]
        public string SecondaryLabel
        {
            get { return secondaryLabel; }
            set
            {
                secondaryLabel = value;
                OnPropertyChanged(nameof(SecondaryLabel));
            }
        }

        /// <summary>
        /// Start of the secondary appearance set. Each value is stored under its own secondary key
        /// and is independent of the matching primary value.
        /// </summary>
        private string secondaryColor;
        [JsonProperty(SecondaryColorKey)]
        public string SecondaryColor
        {
            get { return secondaryColor; }
            set
            {
                secondaryColor = value;
                OnPropertyChanged(nameof(SecondaryColor));
            }
        }

        private string secondaryTextColor;
        [JsonProperty(SecondaryTextColorKey)]
        public string SecondaryTextColor
        {
            get { return secondaryTextColor; }
            set
            {
                secondaryTextColor = value;
                OnPropertyChanged(nameof(SecondaryTextColor));
            }
        }

        private int secondaryTextSize;
        [JsonProperty(SecondaryTextSizeKey)]
        public int SecondaryTextSize
        {
            get { return secondaryTextSize; }
            set
            {
                secondaryTextSize = value;
                OnPropertyChanged(nameof(SecondaryTextSize));
            }
        }

        private InterfaceElement.TextWeightType secondaryTextWeight;
        [JsonProperty(SecondaryTextWeightKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.TextWeightType SecondaryTextWeight
        {
            get { return secondaryTextWeight; }
            set
            {
                secondaryTextWeight = value;
                OnPropertyChanged(nameof(SecondaryTextWeight));
            }
        }

        private InterfaceElement.VertTextAlignment vertTextAlignment;
        [JsonProperty(VertTextAlignmentKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.VertTextAlignment VertTextAlignment
        {
            get { return vertTextAlignment; }
            set
            {
                vertTextAlignment = value;
                OnPropertyChanged(nameof(VertTextAlignment));
            }
        }


        private InterfaceElement.HorizTextAlignment horizTextAlignment;
        [JsonProperty(HorizTextAlignmentKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.HorizTextAlignment HorizTextAlignment
        {
            get { return horizTextAlignment; }
            set
            {
                horizTextAlignment = value;
                OnPropertyChanged(nameof(HorizTextAlignment));
            }
        }
        
        /// <summary>
        /// Alignment of the secondary text, kept separate from VertTextAlignment and
        /// HorizTextAlignment above.
        /// </summary>
        private InterfaceElement.VertTextAlignment secondaryVertTextAlignment;
        [JsonProperty(SecondaryVertTextAlignmentKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.VertTextAlignment SecondaryVertTextAlignment
        {
            get { return secondaryVertTextAlignment; }
            set
            {
                secondaryVertTextAlignment = value;
                OnPropertyChanged(nameof(SecondaryVertTextAlignment));
            }
        }

        private InterfaceElement.HorizTextAlignment secondaryHorizTextAlignment;
        [JsonProperty(SecondaryHorizTextAlignmentKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.HorizTextAlignment SecondaryHorizTextAlignment
        {
            get { return secondaryHorizTextAlignment; }
            set
            {
                secondaryHorizTextAlignment = value;
                OnPropertyChanged(nameof(SecondaryHorizTextAlignment));
            }
        }
        
        /// <summary>
        /// Preset toggle: 160 by 40 at (-1, -1) on page 0, rectangular. Both sets use the same text
        /// color, size 14, regular weight and centered alignment. Only the fill colors and the
        /// labels differ, with "Off" for the primary set and "On" for the secondary set.
        /// </summary>
        public static ToggleButtonElementProperties GetDefaultProperties()
        {
            var dprops = new ToggleButtonElementProperties();

            dprops.XPosition = -1;
            dprops.YPosition = -1;
            dprops.Height = 40;
            dprops.Width = 160;
            dprops.PageNumber = 0;
            dprops.WidgetStyle = ToggleButtonElementProperties.Style.Rectangle;
            dprops.PrimaryColor = "#009999";
            dprops.SecondaryColor = "#004444";
            dprops.TextColor = "#000000";
            dprops.TextSize = 14;
            dprops.TextWeight = InterfaceElement.TextWeightType.Regular;
            dprops.SecondaryTextColor = "#000000";
            dprops.SecondaryTextSize = 14;
            dprops.SecondaryTextWeight = InterfaceElement.TextWeightType.Regular;
            dprops.PrimaryLabel = "Off";
            dprops.SecondaryLabel = "On";

            dprops.HorizTextAlignment = InterfaceElement.HorizTextAlignment.Center;
            dprops.VertTextAlignment = InterfaceElement.VertTextAlignment.Center;
            dprops.SecondaryHorizTextAlignment = InterfaceElement.HorizTextAlignment.Center;
            dprops.SecondaryVertTextAlignment = InterfaceElement.VertTextAlignment.Center;
            
            return dprops;
        }

        /// <summary>
        /// Runs after Json.NET has filled UserStrings from the userStrings entry, and restores both
        /// labels from it.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            PrimaryLabel = UserStrings.StringOrEmpty(PrimaryLabelKey);
            SecondaryLabel = UserStrings.StringOrEmpty(SecondaryLabelKey);
        }

        /// <summary>
        /// Runs before writing because of OnSerializing and stores both labels into UserStrings so
        /// they appear in the userStrings entry. This also changes UserStrings on the live object.
        /// </summary>
        [OnSerializing]
        internal void OnSerialized(StreamingContext context)
        {
            UserStrings[PrimaryLabelKey] = PrimaryLabel;
            UserStrings[SecondaryLabelKey] = SecondaryLabel;
        }
    }
}
