using Newtonsoft.Json;

namespace Talratix.Model
{
    /// <summary>
    /// Saved settings of a video view; the stream comes from the bound value.
    /// </summary>
    internal class VideoDisplayElementProperties : ElementProperties
    {
        public static VideoDisplayElementProperties GetDefaultProperties()
        {
            return new VideoDisplayElementProperties
            {
                XPosition = -1,
                YPosition = -1,
                PageNumber = 0,
                Height = 180,
                Width = 320
            };
        }
    }
}
