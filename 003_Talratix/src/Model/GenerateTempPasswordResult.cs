/*
 * Reads the recipient field of a JSON response into Recipient through StringOrEmpty; EMAIL and
 * PHONE are string constants declared alongside it.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    class GenerateTempPasswordResult
    {
        public const string RecipientKey = "recipient";
        public const string EMAIL = "email";
        public const string PHONE = "phone";
        public string Recipient { get; }
        public GenerateTempPasswordResult(JObject json)
        {
            Recipient = json.StringOrEmpty(RecipientKey);
        }
    }
}
