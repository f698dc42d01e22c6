/*
 * Holds the settings of a push-button element on top of the shared size, position and page fields,
 * and each setter raises a change notification so bound listeners see edits. Json.NET reads and
 * writes the fields through their JsonProperty keys, and StringEnumConverter stores the enum
 * values as their member names. The button label has no JSON field of its own. Before writing,
 * OnSerialized copies it into the UserStrings object, and after loading, OnDeserialized reads it
 * back, so the label travels inside the userStrings entry.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    //order of properties dedicates the order of attributes in the file
    internal class ButtonElementProperties : ElementProperties
    { 
        

        /// <summary>
        /// Shape choice for WidgetStyle. StringEnumConverter writes it to JSON as the member name,
        /// Rectangle or Circle, not as a number.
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
        
        

        private ButtonElementProperties.Style widgetStyle;
        [JsonProperty(WidgetStyleKey)][JsonConverter(typeof(StringEnumConverter))]
        public ButtonElementProperties.Style WidgetStyle
        {
            get { return widgetStyle; }
            set
            {
                widgetStyle = value;
                OnPropertyChanged(nameof(WidgetStyle));
            }
        }

        /// <summary>
        /// Starts as an empty JObject so OnSerialized can store the label key even on an object
        /// made by the constructor or GetDefaultProperties. A userStrings entry in loaded JSON
        /// replaces it.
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

        private string primaryLabel;
        /// <summary>
        /// Kept out of the JSON directly, so its value reaches a file only through UserStrings.
        /// Setting it does not touch UserStrings until the next serialization.
        /// </summary>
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
        
        public ButtonElementProperties()
        {
            
        }
        
        /// <summary>
        /// Builds a button ready to place: 160 wide, 40 high, page 0, both positions -1,
        /// rectangular, with centered regular text of size 14 and the label "Button". UserStrings
        /// stays empty here, and the label enters it only when the object is first serialized.
        /// </summary>
        public static ButtonElementProperties GetDefaultProperties()
        {
            var dprops = new ButtonElementProperties();

            dprops.XPosition = -1;
            dprops.YPosition = -1;
            dprops.Height = 40;
            dprops.Width = 160;
            dprops.PageNumber = 0;
            dprops.WidgetStyle = ButtonElementProperties.Style.Rectangle;
            dprops.PrimaryColor = "#009999";
            dprops.TextColor = "#000000";
            dprops.TextSize = 14;
            dprops.TextWeight = InterfaceElement.TextWeightType.Regular;
            dprops.PrimaryLabel = "Button";

            dprops.HorizTextAlignment = InterfaceElement.HorizTextAlignment.Center;
            dprops.VertTextAlignment = InterfaceElement.VertTextAlignment.Center;

            return dprops;
        }

        /// <summary>
        /// Json.NET calls this after it has filled every JSON property, so UserStrings already
        /// holds the loaded object when the label is read from it under the primaryLabel key.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            PrimaryLabel = UserStrings.StringOrEmpty(PrimaryLabelKey);
        }

        /// <summary>
        /// The OnSerializing attribute makes this run before Json.NET writes the object, so the
        /// current label is inside UserStrings when that property is written. The stored label
        /// stays in UserStrings afterwards.
        /// </summary>
        [OnSerializing]
        internal void OnSerialized(StreamingContext context)
        {
            UserStrings[PrimaryLabelKey] = PrimaryLabel;
        }
    }
}
