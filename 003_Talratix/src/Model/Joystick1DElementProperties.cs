using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a one-axis joystick; SnapValue is where the stick returns when released (NaN: not set yet).
    /// </summary>
    internal class Joystick1DElementProperties : ElementProperties
    {
        private InterfaceElement.OrientationType elementOrientation;
        [JsonProperty(ElementOrientationKey)][JsonConverter(typeof(StringEnumConverter))]
        public InterfaceElement.OrientationType ElementOrientation { get => elementOrientation; set { elementOrientation = value; OnPropertyChanged(); } }

        private double snapValue;
        [JsonProperty(SnapValueKey)]
        public double SnapValue { get => snapValue; set { snapValue = value; OnPropertyChanged(); } }

        public static Joystick1DElementProperties GetDefaultProperties()
        {
            // NaN never equals itself, so any test for "not set" must use double.IsNaN, not ==.
            // The 200 by 40 size suits the horizontal default.
            return new Joystick1DElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 40,
                Width = 200,
                ElementOrientation = InterfaceElement.OrientationType.Horizontal,
                SnapValue = double.NaN
            };
        }
    }
}
