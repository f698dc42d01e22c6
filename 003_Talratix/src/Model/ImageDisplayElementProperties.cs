using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a image view; the image comes from the bound value.
    /// </summary>
    internal class ImageDisplayElementProperties : ElementProperties
    {
        public static ImageDisplayElementProperties GetDefaultProperties()
        {
            return new ImageDisplayElementProperties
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
