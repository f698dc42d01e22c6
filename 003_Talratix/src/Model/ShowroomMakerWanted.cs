/*
 * A showroom item for a wanted device maker listing. It adds request count, manufacturer, model,
 * model number and reservation details to the fields the ShowroomItem base reads from the same
 * config object. ItemType reports it as MakerWanted.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class ShowroomMakerWanted : ShowroomItem
    {
        private const string RequestCountKey = "requestCount";
        private const string ManufacturerKey = "manufacturer";
        private const string ModelKey = "model";
        private const string ModelNumberKey = "modelNumber";
        private const string ReservedByKey = "reservedBy";
        private const string ReservedAtKey = "reservedAt";

        public long RequestCount { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string ModelNumber { get; set; }

        public override ShowroomItemType ItemType => ShowroomItemType.MakerWanted;

        public UserPublicInfo ReservedBy { get; }
        public long ReservedAt { get; }

        /// <summary>
        /// The base constructor reads its part of config first, and these assignments then fill the
        /// listing-specific fields.
        /// </summary>
        public ShowroomMakerWanted(JObject config) : base(config)
        {
            this.RequestCount = config.LongOrZero(RequestCountKey);
            this.Manufacturer = config.StringOrEmpty(ManufacturerKey);
            this.Model = config.StringOrEmpty(ModelKey);
            this.ModelNumber = config.StringOrEmpty(ModelNumberKey);
            this.ReservedAt = config.LongOrZero(ReservedAtKey);
            // ReservedBy is set only when Util.IsNullOrEmpty reports a value under reservedBy, so
            // an unreserved item leaves it null. ReservedAt is read from its own key regardless.
            if (Util.IsNullOrEmpty(config[ReservedByKey]) == false)
            {
                this.ReservedBy = new UserPublicInfo((JObject)config[ReservedByKey]);
            }
        }
    }
}
