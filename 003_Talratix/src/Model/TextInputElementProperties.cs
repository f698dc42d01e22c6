using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a text entry field; the hint (PrimaryLabel) and the send button text (SecondaryLabel) live in UserStrings.
    /// </summary>
    internal class TextInputElementProperties : ElementProperties
    {
        private string primaryColor;
        [JsonProperty(PrimaryColorKey)]
        public string PrimaryColor { get => primaryColor; set { primaryColor = value; OnPropertyChanged(); } }

        private string textColor;
        [JsonProperty(TextColorKey)]
        public string TextColor { get => textColor; set { textColor = value; OnPropertyChanged(); } }

        private int textSize;
        [JsonProperty(TextSizeKey)]
        public int TextSize { get => textSize; set { textSize = value; OnPropertyChanged(); } }

        private InterfaceElement.TextWeightType textWeight;
        [JsonProperty(TextWeightKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.TextWeightType TextWeight { get => textWeight; set { textWeight = value; OnPropertyChanged(); } }

        private string secondaryTextColor;
        [JsonProperty(SecondaryTextColorKey)]
        public string SecondaryTextColor { get => secondaryTextColor; set { secondaryTextColor = value; OnPropertyChanged(); } }

        private int secondaryTextSize;
        [JsonProperty(SecondaryTextSizeKey)]
        public int SecondaryTextSize { get => secondaryTextSize; set { secondaryTextSize = value; OnPropertyChanged(); } }

        private InterfaceElement.TextWeightType secondaryTextWeight;
        [JsonProperty(SecondaryTextWeightKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.TextWeightType SecondaryTextWeight { get => secondaryTextWeight; set { secondaryTextWeight = value; OnPropertyChanged(); } }

        /// <summary>
        /// Starts as an empty object, so both callbacks can use it when the saved JSON has no user
        /// strings.
        /// </summary>
        private JObject userStrings = new JObject();
        [JsonProperty(UserStringsKey)]
        public JObject UserStrings { get => userStrings; set { userStrings = value; OnPropertyChanged(); } }

        private string primaryLabel;
        /// <summary>
        /// Neither label is serialized directly; both are saved through UserStrings.
        /// </summary>
        [JsonIgnore]
        public string PrimaryLabel { get => primaryLabel; set { primaryLabel = value; OnPropertyChanged(); } }

        private string secondaryLabel;
        [JsonIgnore]
        public string SecondaryLabel { get => secondaryLabel; set { secondaryLabel = value; OnPropertyChanged(); } }

        public static TextInputElementProperties GetDefaultProperties()
        {
            // The hint defaults to an empty string and the button text to "Send". Each call builds
            // a new object.
            return new TextInputElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 40,
                Width = 200,
                PrimaryColor = "#009999",
                TextColor = "#000000",
                TextSize = 14,
                TextWeight = InterfaceElement.TextWeightType.Regular,
                SecondaryTextColor = "#000000",
                SecondaryTextSize = 14,
                SecondaryTextWeight = InterfaceElement.TextWeightType.Regular,
                PrimaryLabel = "",
                SecondaryLabel = "Send"
            };
        }

        /// <summary>
        /// The labels are read from UserStrings once it has been loaded, and written back before saving.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Runs after all members are read, so the labels come from the loaded UserStrings. A
            // missing key gives the StringOrEmpty result, not "Send".
            PrimaryLabel = UserStrings.StringOrEmpty(PrimaryLabelKey);
            SecondaryLabel = UserStrings.StringOrEmpty(SecondaryLabelKey);
        }

        /// <summary>
        /// [OnSerializing] runs before members are written, so both labels are in UserStrings when
        /// it is saved. They also stay there afterwards.
        /// </summary>
        [OnSerializing]
        internal void OnSerialized(StreamingContext context)
        {
            UserStrings[PrimaryLabelKey] = PrimaryLabel;
            UserStrings[SecondaryLabelKey] = SecondaryLabel;
        }
    }
}
