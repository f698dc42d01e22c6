using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a two-axis joystick; it has no settings beyond size and place.
    /// </summary>
    internal class Joystick2DElementProperties : ElementProperties
    {
        public static Joystick2DElementProperties GetDefaultProperties()
        {
            return new Joystick2DElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 150,
                Width = 150
            };
        }
    }
}
