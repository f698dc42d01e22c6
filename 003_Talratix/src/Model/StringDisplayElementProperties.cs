/*
 * Holds the text settings of a string-display element: color, size, weight and alignment, plus a
 * primary and a secondary label whose defaults are "Prefix " and " Postfix". The labels are
 * JsonIgnore and reach the JSON only through UserStrings. OnSerialized fills UserStrings before
 * writing and OnDeserialized reads from it after loading. The enum-valued settings are written by
 * name through StringEnumConverter.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    //order of properties dedicates the order of attributes in the file
    internal class StringDisplayElementProperties : ElementProperties
    {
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
        /// Initialized to an empty JObject so OnSerialized can index into it even when nothing was
        /// loaded.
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
        /// Held only in memory. OnSerialized copies it into UserStrings under the primaryLabel key,
        /// and otherwise it stays out of the JSON.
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
        /// Preset: 100 by 20 at (-1, -1) on page 0, left-aligned and vertically centered, with
        /// regular text of size 14. The label defaults keep their spaces: "Prefix " ends with one
        /// and " Postfix" starts with one.
        /// </summary>
        public static StringDisplayElementProperties GetDefaultProperties()
        {
            var dprops = new StringDisplayElementProperties();

            dprops.XPosition = -1;
            dprops.YPosition = -1;
            dprops.Height = 20;
            dprops.Width = 100;
            dprops.PageNumber = 0;
            dprops.TextColor = "#000000";
            dprops.TextSize = 14;
            dprops.TextWeight = InterfaceElement.TextWeightType.Regular;
            dprops.PrimaryLabel = "Prefix ";
            dprops.SecondaryLabel = " Postfix";

            dprops.HorizTextAlignment = InterfaceElement.HorizTextAlignment.Left;
            dprops.VertTextAlignment = InterfaceElement.VertTextAlignment.Center;

            return dprops;
        }
        
        /// <summary>
        /// Json.NET calls this once loading is complete, so both labels are read from the
        /// already-loaded UserStrings under the primaryLabel and secondaryLabel keys.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            PrimaryLabel = UserStrings.StringOrEmpty(PrimaryLabelKey);
            SecondaryLabel = UserStrings.StringOrEmpty(SecondaryLabelKey);
        }
        /// <summary>
        /// Runs before writing, so both labels are in UserStrings when userStrings is serialized.
        /// Those two keys are overwritten, and any other keys in UserStrings are kept.
        /// </summary>
        [OnSerializing]
        internal void OnSerialized(StreamingContext context)
        {
            UserStrings[PrimaryLabelKey] = PrimaryLabel;
            UserStrings[SecondaryLabelKey] = SecondaryLabel;
        }
    }
}
