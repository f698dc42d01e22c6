/*
 * Serialises as a JSON error object with "message" and "name" keys. Name is get-only and virtual,
 * defaulting to "Error", so only a subclass can change it.
 */
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

namespace LanriLio.Bridge.Protocols.LAN.Http
{
    // https://google.github.io/styleguide/jsoncstyleguide.xml?showone=JSON_Property_Naming#JSON_Property_Naming
    class LanErrorResponse
    {
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "name")]
        public virtual string Name { get; } = "Error";

        public LanErrorResponse(string message)
        {
            this.Message = message;
        }
    }
}
