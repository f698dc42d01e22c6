/*
 * Models a maker-wanted request: text fields, an optional author, a request count and a tag, built
 * either empty or from JSON. ToJson writes back only the seven text fields and leaves out Author,
 * RequestCount, Tag and IsRequested, so those values come only from parsed JSON or from setters.
 */
namespace Talratix.Model
{
    using Newtonsoft.Json.Linq;

    internal class MakerWantedRequest
    {
        private const string NameKey = "name";
        private const string DescKey = "desc";
        private const string AuthorKey = "author";
        private const string ProductURIKey = "productURI";
        private const string CoverImageURIKey = "coverImageURI";
        private const string RequestCountKey = "requestCount";
        private const string TagKey = "tag";
        private const string ManufacturerKey = "manufacturer";
        private const string ModelKey = "model";
        private const string ModelNumberKey = "modelNumber";

        public string Name { get; set; }
        public string Desc { get; set; }
        public UserPublicInfo Author { get; set; }
        public string ProductURI { get; set; }
        public string CoverImageURI { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ModelNumber { get; set; }
        public long RequestCount { get; set; }
        public string Tag { get; }
        /// <summary>
        /// Compares usernames with ==; with no Author the left side is null, so the result is false
        /// unless AppContext.CurrentUserUsername is null as well.
        /// </summary>
        public bool AuthorIsViewer => Author?.Username == AppContext.CurrentUserUsername;
        /// <summary>
        /// Neither read from JSON nor written by ToJson; it stays false until a caller sets it.
        /// </summary>
        public bool IsRequested { get; set; }

        /// <summary>
        /// Gives every string an empty value and the count zero, while Author stays null.
        /// </summary>
        public MakerWantedRequest()
        {
            Name = string.Empty;
            Desc = string.Empty;
            ProductURI = string.Empty;
            CoverImageURI = string.Empty;
            Manufacturer = string.Empty;
            Model = string.Empty;
            ModelNumber = string.Empty;
            RequestCount = 0;
            Tag = string.Empty;
        }

        public MakerWantedRequest(JObject json)
        {
            Name = json.StringOrEmpty(NameKey);
            Desc = json.StringOrEmpty(DescKey);
            ProductURI = json.StringOrEmpty(ProductURIKey);
            // GetValue yields null when the key is absent, which leaves Author null; a present
            // value that is not an object makes the cast throw.
            var authorJson = (JObject)json.GetValue(AuthorKey);
            if (authorJson != null)
            {
                Author = new UserPublicInfo(authorJson);
            }
            CoverImageURI = json.StringOrEmpty(CoverImageURIKey);
            Manufacturer = json.StringOrEmpty(ManufacturerKey);
            Model = json.StringOrEmpty(ModelKey);
            ModelNumber = json.StringOrEmpty(ModelNumberKey);
            RequestCount = json.LongOrZero(RequestCountKey);
            Tag = json.StringOrEmpty(TagKey);
        }

        /// <summary>
        /// Example: a new request whose Name is "Lamp" serializes to seven keys, with name "Lamp"
        /// and the other six as empty strings.
        /// </summary>
        public JObject ToJson()
        {
            var json = new JObject
            {
                [NameKey] = Name,
                [DescKey] = Desc,
                [ProductURIKey] = ProductURI,
                [CoverImageURIKey] = CoverImageURI,
                [ManufacturerKey] = Manufacturer,
                [ModelKey] = Model,
                [ModelNumberKey] = ModelNumber
            };

            return json;
        }
    }
}
