/*
 * Immutable description of one post attachment, with a name, a type and a download URI. It can be
 * built from plain values, from another attachment or from JSON, and ToJson turns it back into
 * JSON under the same three keys.
 */
namespace Talratix.Model
{
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Represents a <see cref="Post"/> attachment.
    /// </summary>
    internal class Attachment
    {
        private const string NameKey = "name";
        private const string TypeKey = "type";
        private const string DownloadKey = "downloadURI";

        public string Name { get; }
        public string Type { get; }
        public string DownloadURI { get; }

        public Attachment(string name, string type, string downloadUri)
        {
            Name = name;
            Type = type;
            DownloadURI = downloadUri;
        }

        /// <summary>
        /// Copies field by field so that Post's copy constructor gets a separate Attachment object
        /// per entry; the string values themselves are shared.
        /// </summary>
        public Attachment(Attachment other)
        {
            Name = other.Name;
            Type = other.Type;
            DownloadURI = other.DownloadURI;
        }

        public Attachment(JObject json)
        {
            // Each field is read with StringOrEmpty under the same key that ToJson writes, so
            // ToJson output reads back through this constructor.
            Name = json.StringOrEmpty(NameKey);
            Type = json.StringOrEmpty(TypeKey);
            DownloadURI = json.StringOrEmpty(DownloadKey);
        }

        public JObject ToJson()
        {
            return new JObject
            {
                [NameKey] = Name,
                [TypeKey] = Type,
                [DownloadKey] = DownloadURI
            };
        }
    }
}
