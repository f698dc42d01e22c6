/*
 * Holds the editable public listing of a soft device and converts it to and from JSON. The
 * parameterless constructor calls Clear, which sets every string to empty, every list to a new
 * empty list and IconScale to 1.0. The JSON constructor rejects null and then calls FromJson.
 * FromJson overwrites every field, so it can reload an existing instance. ToJson builds a fresh
 * JObject, which ToString serializes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class StudioSoftDevicePublicInfo
    {
        const string VersionKey = "version";
        const string WhatsNewKey = "whatsNew";
        const string SummaryKey = "summary";
        const string BreaksCompatKey = "breaksCompat";
		/// <summary>
		/// Public, unlike the other keys, so code outside this class can name the manufacturer and
		/// model fields.
		/// </summary>
		public const string ManufacturerKey = "manufacturer";
		public const string ModelKey = "model";
        const string ModelNumberKey = "modelNumber";
        const string DescriptionKey = "description";
        const string CategoryKey = "category";
        const string CategoriesKey = "categories";
        const string KeywordsKey = "keywords";
        const string ProductURIsKey = "productURIs";
        const string ConnectionInstructionsKey = "connectionInstructions";
        const string DisconnectionInstructionsKey = "disconnectionInstructions";
        const string IconURIKey = "iconURI";
        const string IconSourceURIKey = "iconSourceURI";
        const string IconScaleKey = "iconScale";
        const string CoverImageURIKey = "coverImageURI";
		const string ImageURIsKey = "imageURIs";
		const string VideoURIsKey = "videoURIs";
		const string AttachmentsKey = "attachments";
		const string HostNamesKey = "hostnames";
		const string DriverAppIdKey = "driverAppId";

		public const string TextFileAttachmentType = "text";

        public string Version { get; set; }

        public string WhatsNew { get; set; }

        public string Summary { get; set; }

        /// <summary>
        /// BreaksCompat is read with false as the default and written back as a JSON boolean.
        /// </summary>
        public bool BreaksCompat { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string ModelNumber { get; set; }

        public string Description { get; set; }

        public string Category { get; set; }

        public string ConnectionInstructions { get; set; }

        public string DisconnectionInstructions { get; set; }

        public string IconURI { get; set; }

        public string IconSourceURI { get; set; }

        /// <summary>
        /// 1.0 is both the value Clear sets and the default passed to DoubleOrDefault in FromJson.
        /// </summary>
        public double IconScale { get; set; }

        public string CoverImageURI { get; set; }
        
        public List<string> HostNames { get; set; }

		public List<Attachment> Attachments { get; set; }

		public string DriverAppId { get; set; }


        /// <summary>
        /// Has a private setter, so it changes only through Clear or FromJson.
        /// </summary>
        public IReadOnlyList<string> Categories { get; private set; }

		public List<string> Keywords { get; set; }

        public List<string> ProductURIs { get; set; }

		public List<string> ImageURIs { get; set;  }

		public List<string> VideoURIs { get; set;  }

		/// <summary>
		/// Returns the first product URI, or an empty string when the list is empty; for ["a", "b"]
		/// it returns "a".
		/// </summary>
		public string FirstProductURI
		{
			get
			{
				if (ProductURIs.Count > 0)
				{
					return ProductURIs[0];
				}
				else
				{
					return string.Empty;
				}
			}
		}

        public StudioSoftDevicePublicInfo()
        {
            Clear();
        }

        /// <summary>
        /// Throws ArgumentNullException for null JSON; StudioSoftDeviceDetail avoids this by using
        /// the parameterless constructor when publicInfo is absent.
        /// </summary>
        public StudioSoftDevicePublicInfo(JObject json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            FromJson(json);
        }

        void Clear()
        {
            Version = string.Empty;
            WhatsNew = string.Empty;
            Summary = string.Empty;
            BreaksCompat = false;
            Manufacturer = string.Empty;
            Model = string.Empty;
            ModelNumber = string.Empty;
            Description = string.Empty;
            Category = string.Empty;
            ConnectionInstructions = string.Empty;
            DisconnectionInstructions = string.Empty;
            IconURI = string.Empty;
            IconSourceURI = string.Empty;
            IconScale = 1.0;
            CoverImageURI = string.Empty;
            DriverAppId = string.Empty;
            // Clear runs only from the parameterless constructor. The resulting instance's ToJson
            // output has empty strings, empty arrays and iconScale 1.0.
            Attachments = new List<Attachment>();
            HostNames = new List<string>();
            Categories = new List<string>();
            Keywords = new List<string>();
            ProductURIs = new List<string>();
            ImageURIs = new List<string>();
            VideoURIs = new List<string>();
        }

        /// <summary>
        /// Assigns every property from the given object, so no value from an earlier load or from
        /// Clear survives a second call.
        /// </summary>
        public void FromJson(JObject json)
        {
            Version = json.StringOrEmpty(VersionKey);
            // An empty or whitespace-only version becomes "0.0.0". For example, "  " yields
            // "0.0.0", while "1.2.0" is kept.
            if (string.IsNullOrWhiteSpace(Version))
            {
                Version = "0.0.0";
            }
            WhatsNew = json.StringOrEmpty(WhatsNewKey);
            Summary = json.StringOrEmpty(SummaryKey);
            BreaksCompat = json.BoolOrDefault(BreaksCompatKey, false);
            Manufacturer = json.StringOrEmpty(ManufacturerKey);
            Model = json.StringOrEmpty(ModelKey);
            ModelNumber = json.StringOrEmpty(ModelNumberKey);
            Description = json.StringOrEmpty(DescriptionKey);
            Category = json.StringOrEmpty(CategoryKey);
            ConnectionInstructions = json.StringOrEmpty(ConnectionInstructionsKey);
            DisconnectionInstructions = json.StringOrEmpty(DisconnectionInstructionsKey);
            IconURI = json.StringOrEmpty(IconURIKey);
            IconSourceURI = json.StringOrEmpty(IconSourceURIKey);
            IconScale = json.DoubleOrDefault(IconScaleKey, 1.0);
            CoverImageURI = json.StringOrEmpty(CoverImageURIKey);
            DriverAppId = json.StringOrEmpty(DriverAppIdKey);
            // Each list is reset before its key is checked, so an absent key leaves an empty list
            // rather than the contents of a previous load.
            Attachments = new List<Attachment>();
            if (json[AttachmentsKey] != null)
            {
                // Every attachments element must be a JSON object, because the loop casts each one
                // to JObject before building an Attachment.
                foreach (JObject url in (JArray)json[AttachmentsKey])
                {
					Attachments.Add(new Attachment(url));
                }
            }
            HostNames = new List<string>();
            if (json[HostNamesKey] != null)
            {
                // ToObject converts the array elements to a list of strings, replacing the empty
                // list just created.
                HostNames = ((JArray)json[HostNamesKey]).ToObject<List<string>>();
            }
            Categories = new List<string>();
            if (json[CategoriesKey] != null)
            {
                Categories = ((JArray)json[CategoriesKey]).ToObject<List<string>>();
            }
            Keywords = new List<string>();
            if (json[KeywordsKey] != null)
            {
                Keywords = ((JArray)json[KeywordsKey]).ToObject<List<string>>();
            }
            ProductURIs = new List<string>();
            if (json[ProductURIsKey] != null)
            {
                ProductURIs = ((JArray)json[ProductURIsKey]).ToObject<List<string>>();
            }
            ImageURIs = new List<string>();
            if (json[ImageURIsKey] != null)
            {
                ImageURIs = ((JArray)json[ImageURIsKey]).ToObject<List<string>>();
            }
            VideoURIs = new List<string>();
            if (json[VideoURIsKey] != null)
            {
                VideoURIs = ((JArray)json[VideoURIsKey]).ToObject<List<string>>();
            }
        }

        // Return a JObject with all the pertinent info from this instance.
        public JObject ToJson()
        {
            // Each list is wrapped in a new JArray built from its current items. Scalar fields are
            // written even when empty, so the result always has these keys.
            var result = new JObject()
            {
                { VersionKey, Version },
                { WhatsNewKey, WhatsNew },
                { SummaryKey, Summary },
                { BreaksCompatKey, BreaksCompat },
                { ManufacturerKey, Manufacturer },
                { ModelKey, Model },
                { ModelNumberKey, ModelNumber },
                { DescriptionKey, Description },
                { CategoryKey, Category },
                { ConnectionInstructionsKey, ConnectionInstructions },
                { DisconnectionInstructionsKey, DisconnectionInstructions },
                { IconURIKey, IconURI },
                { IconSourceURIKey, IconSourceURI },
                { IconScaleKey, IconScale },
                { CoverImageURIKey, CoverImageURI },
                { DriverAppIdKey, DriverAppId },
                { HostNamesKey, new JArray(HostNames) },
                { KeywordsKey, new JArray(Keywords) },
                { ProductURIsKey, new JArray(ProductURIs) },
                { ImageURIsKey, new JArray(ImageURIs) },
                { VideoURIsKey, new JArray(VideoURIs) }
            };
            // Attachments are serialized one by one through Attachment.ToJson and added in list
            // order under the attachments key, after the initializer.
            var attachments = new JArray();
            foreach (var kv in Attachments)
            {
                attachments.Add(kv.ToJson());
            }
            result[AttachmentsKey] = attachments;
            return result;
        }

        public override string ToString()
        {
            // Delegates to Util.SerializeObject on a freshly built ToJson result, so the text
            // reflects the current property values.
            return Util.SerializeObject(ToJson(), false);
        }
	}
}
