using Newtonsoft.Json.Linq;

namespace Talratix
{
    /// <summary>
    /// JSON value tests used by the Extensions getters.
    /// </summary>
    internal static class JsonExtensions
    {
        /// <summary>
        /// True for a missing token, a JSON null, an empty string and an empty array or object.
        /// </summary>
        public static bool IsNullOrEmpty(this JToken token)
        {
            return token == null
                || token.Type == JTokenType.Null
                || token.Type == JTokenType.Undefined
                || (token.Type == JTokenType.String && string.IsNullOrEmpty((string)token))
                || ((token.Type == JTokenType.Array || token.Type == JTokenType.Object) && !token.HasValues);
        }
    }
}
