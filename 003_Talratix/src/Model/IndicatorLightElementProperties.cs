using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of an on/off light; PrimaryLabel is shown when on, SecondaryLabel when off, both kept in UserStrings.
    /// </summary>
    internal class IndicatorLightElementProperties : ElementProperties
    {
        private string primaryColor;
        [JsonProperty(PrimaryColorKey)]
        public string PrimaryColor { get => primaryColor; set { primaryColor = value; OnPropertyChanged(); } }

        private string secondaryColor;
        [JsonProperty(SecondaryColorKey)]
        public string SecondaryColor { get => secondaryColor; set { secondaryColor = value; OnPropertyChanged(); } }

        private string textColor;
        [JsonProperty(TextColorKey)]
        public string TextColor { get => textColor; set { textColor = value; OnPropertyChanged(); } }

        private int textSize;
        [JsonProperty(TextSizeKey)]
        public int TextSize { get => textSize; set { textSize = value; OnPropertyChanged(); } }

        private InterfaceElement.TextWeightType textWeight;
        [JsonProperty(TextWeightKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.TextWeightType TextWeight { get => textWeight; set { textWeight = value; OnPropertyChanged(); } }

        private InterfaceElement.VertTextAlignment vertTextAlignment;
        [JsonProperty(VertTextAlignmentKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.VertTextAlignment VertTextAlignment { get => vertTextAlignment; set { vertTextAlignment = value; OnPropertyChanged(); } }

        private InterfaceElement.HorizTextAlignment horizTextAlignment;
        [JsonProperty(HorizTextAlignmentKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.HorizTextAlignment HorizTextAlignment { get => horizTextAlignment; set { horizTextAlignment = value; OnPropertyChanged(); } }

        /// <summary>
        /// Starts as an empty object, so both callbacks below can read and write it when the saved
        /// JSON has no user strings.
        /// </summary>
        private JObject userStrings = new JObject();
        [JsonProperty(UserStringsKey)]
        public JObject UserStrings { get => userStrings; set { userStrings = value; OnPropertyChanged(); } }

        private string primaryLabel;
        /// <summary>
        /// Labels are ignored by the serializer. They reach the saved file only through
        /// UserStrings, which OnSerialized fills first.
        /// </summary>
        [JsonIgnore]
        public string PrimaryLabel { get => primaryLabel; set { primaryLabel = value; OnPropertyChanged(); } }

        private string secondaryLabel;
        [JsonIgnore]
        public string SecondaryLabel { get => secondaryLabel; set { secondaryLabel = value; OnPropertyChanged(); } }

        public static IndicatorLightElementProperties GetDefaultProperties()
        {
            return new IndicatorLightElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 40,
                Width = 40,
                PrimaryColor = "#00CC00",
                SecondaryColor = "#444444",
                TextColor = "#000000",
                TextSize = 14,
                TextWeight = InterfaceElement.TextWeightType.Regular,
                VertTextAlignment = InterfaceElement.VertTextAlignment.Center,
                HorizTextAlignment = InterfaceElement.HorizTextAlignment.Center,
                PrimaryLabel = "On",
                SecondaryLabel = "Off"
            };
        }

        /// <summary>
        /// The labels are read from UserStrings once it has been loaded, and written back before saving.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Runs after all members are read, so UserStrings already holds the loaded object. A
            // missing key gives the StringOrEmpty result, not the "On"/"Off" defaults.
            PrimaryLabel = UserStrings.StringOrEmpty(PrimaryLabelKey);
            SecondaryLabel = UserStrings.StringOrEmpty(SecondaryLabelKey);
        }

        /// <summary>
        /// [OnSerializing] makes this run before any member is written, so the labels are copied
        /// into the UserStrings that is saved. They also stay in UserStrings afterwards.
        /// </summary>
        [OnSerializing]
        internal void OnSerialized(StreamingContext context)
        {
            UserStrings[PrimaryLabelKey] = PrimaryLabel;
            UserStrings[SecondaryLabelKey] = SecondaryLabel;
        }
    }
}
