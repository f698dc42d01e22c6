/*
 * Reads the username and timestamp that identify a stored post from the nested "name" object of a
 * put response.
 */
namespace Talratix.Model
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// This represents the response JSON data of putting a post.
    /// </summary>
    internal class PostPutResponse
    {
        private const string NameKey = "name";
        private const string UsernameKey = "username";
        private const string TimeStampKey = "timestamp";

        public string Username { get; }
        public long Timestamp { get; }

        public PostPutResponse(JObject json)
        {
            // The response must contain "name" as an object, because any other value fails the
            // cast.
            var name = (JObject)json[NameKey];
            Username = name.StringOrEmpty(UsernameKey);
            Timestamp = name.LongOrZero(TimeStampKey);
        }
    }
}
