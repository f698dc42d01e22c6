/*
 * Parses a studio response object from JSON into a source hash code, a public info hash code and a
 * partial flag.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioResponse
    {
        private const string SourceHashCodeKey = "sourceHashCode";
        private const string PublicInfoHashCodeKey = "publicInfoHashCode";
        private const string PartialKey = "partial";

        public string SourceHashCode { get; }

        public string PublicInfoHashCode { get; }

        public bool Partial { get; }

        /// <summary>
        /// Hash codes are read through StringOrEmpty, and partial falls back to false, the default
        /// handed to BoolOrDefault.
        /// </summary>
        public StudioResponse(JObject json)
        {
            SourceHashCode = json.StringOrEmpty(SourceHashCodeKey);
            PublicInfoHashCode = json.StringOrEmpty(PublicInfoHashCodeKey);
            Partial = json.BoolOrDefault(PartialKey, false);
        }
    }
}
