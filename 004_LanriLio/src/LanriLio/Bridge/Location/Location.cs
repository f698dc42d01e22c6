/*
 * Holds a geographic position and optional address fields that serialize to JSON under camel-case
 * keys. ToJson omits unset values, and Clone gives a shallow copy.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanriLio.Bridge.Location
{
    internal class Location : ICloneable
    {
        [JsonProperty("latitude")] public double? Latitude;

        [JsonProperty("longitude")] public double? Longitude;

        [JsonProperty("altitude")] public double? Altitude;

        [JsonProperty("geoAccuracy")] public double? GeoAccuracy;

        [JsonProperty("altitudeAccuracy")] public double? AltitudeAccuracy;

        [JsonProperty("country")] public string Country;
        [JsonProperty("state")] public string State;
        [JsonProperty("city")] public string City;
        [JsonProperty("postalCode")] public string PostalCode;

        public JObject ToJson()
        {
            // Ignoring nulls means a Location with only latitude and longitude set yields a
            // two-property object, not one with seven null entries.
            var serializer = new JsonSerializer {NullValueHandling = NullValueHandling.Ignore};
            return JObject.FromObject(this, serializer);
        }

        public object Clone()
        {
            // A shallow member copy is enough here because every field is a nullable double or an
            // immutable string.
            return MemberwiseClone();
        }
    }
}
