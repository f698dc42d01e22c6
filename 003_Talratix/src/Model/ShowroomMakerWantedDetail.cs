/*
 * A detailed view of a wanted device maker listing, parsed on top of ShowroomItemDetail from one
 * config object. It reads the description, product and cover image URIs, request count,
 * manufacturer, model, model number and reservation. After construction, RequestCount has a public
 * setter, and the description and cover image change only through UpdateWithEdits.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class ShowroomMakerWantedDetail : ShowroomItemDetail
    {
        private const string DescKey = "desc";
        private const string ProductUriKey = "productURI";
        private const string CoverImageUriKey = "coverImageURI";
        private const string RequestCountKey = "requestCount";
        private const string ManufacturerKey = "manufacturer";
        private const string ModelKey = "model";
        private const string ModelNumberKey = "modelNumber";
        private const string ReservedByKey = "reservedBy";
        private const string ReservedAtKey = "reservedAt";

        /// <summary>
        /// Desc and CoverImageUri have private setters, so UpdateWithEdits is the one path for
        /// outside code to change them.
        /// </summary>
        public string Desc { get; private set; }

        public string ProductUri { get; }

        public string CoverImageUri { get; private set; }

        public long RequestCount { get; set; }

        public string Manufacturer { get; }

        public string Model { get; }

        public string ModelNumber { get; }

        public UserPublicInfo ReservedBy { get; }
        public long ReservedAt { get; }

        public ShowroomMakerWantedDetail(JObject config) : base(config)
        {
            this.Desc = config.StringOrEmpty(DescKey);
            this.ProductUri = config.StringOrEmpty(ProductUriKey);
            this.CoverImageUri = config.StringOrEmpty(CoverImageUriKey);
            this.RequestCount = config.LongOrZero(RequestCountKey);
            this.Manufacturer = config.StringOrEmpty(ManufacturerKey);
            this.Model = config.StringOrEmpty(ModelKey);
            this.ModelNumber = config.StringOrEmpty(ModelNumberKey);
            this.ReservedAt = config.LongOrZero(ReservedAtKey);
            // The same reservation rule as the list item applies: ReservedBy stays null unless
            // Util.IsNullOrEmpty reports a value.
            if (Util.IsNullOrEmpty(config[ReservedByKey]) == false)
            {
                this.ReservedBy = new UserPublicInfo((JObject)config[ReservedByKey]);
            }
        }

        /// <summary>
        /// Overwrites the description and cover image exactly as passed, with no checks, including
        /// null. All other fields keep their parsed values.
        /// </summary>
        public void UpdateWithEdits(string description, string coverImageUri)
        {
            this.Desc = description;
            this.CoverImageUri = coverImageUri;
        }
    }
}
