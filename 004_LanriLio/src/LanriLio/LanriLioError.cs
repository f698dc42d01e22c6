/*
 * Serializable error payload; with opt-in serialization only name, level, message and safe are
 * written, and a null Level is omitted.
 */
using Newtonsoft.Json;

namespace LanriLio
{
    /// <summary>
    /// LanriLio specific error information.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    class LanriLioError
    {
        /// <summary>
        /// Virtual so subclasses can replace the default error; the serializer reads the overriding
        /// value.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        public virtual string Name { get; } = "error";

        [JsonProperty(PropertyName = "level", NullValueHandling = NullValueHandling.Ignore)]
        public string Level { get; set; } // info, critical

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "safe")]
        public bool Safe { get; set; }

        public LanriLioError(string message, bool safe = false)
        {
            Message = message;
            Safe = safe;
        }
    }
}
