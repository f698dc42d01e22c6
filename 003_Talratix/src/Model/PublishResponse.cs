using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    /// <summary>
    /// The cloud's answer to publishing an app or soft device.
    /// </summary>
    internal class PublishResponse
    {
        private const string FirstUserPublishKey = "firstUserPublish";

        /// <summary>
        /// True when this was the user's first publication (the account status then changes).
        /// </summary>
        public bool FirstUserPublish { get; }

        public PublishResponse(JObject json)
        {
            FirstUserPublish = json.BoolOrDefault(FirstUserPublishKey, false);
        }
    }
}
