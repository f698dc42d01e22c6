/*
 * Builds one row of the showroom feed from its JSON. It reads the display fields and turns each
 * element of the items array into an app, device or maker-wanted item, chosen by the list's
 * itemType string. Absent fields default to empty strings or zero, while Categories stays null
 * without a categories array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	/// <summary>
	/// Create a showroom list object that is used to represent several rows in a showroom home feed.
	/// </summary>
	internal class ShowroomList
	{
		private const string NameKey = "name";

		private const string DescriptionKey = "description";

		private const string IconURIKey = "iconURI";

		private const string BgColorKey = "bgColor";

		protected const string ItemsKey = "items";

		protected const string ItemTypeKey = "itemType";

		private const string SortKey = "sort";

		private const string TotalKey = "total";

		private const string CategoriesKey = "categories";

		/// <summary>
		/// These list-level values differ from ShowroomItem's item type strings; e.g. a device list
		/// uses showroomDevice, not device.
		/// </summary>
		private const string ItemTypeApp = "showroomApp";

		private const string ItemTypeDevice = "showroomDevice";

		private const string ItemTypeMakerWanted = "showroomMakerWanted";

		public string Name { get; }

		public string Description { get; }

		public string IconURI { get; }

		public long BgColor { get; }

		private string ItemType { get; }

		public string Sort { get; }

		public long Total { get; }

		public bool IsAppList
		{
			get { return ItemType == ItemTypeApp; }
		}

		public bool IsDeviceList
		{
			get { return ItemType == ItemTypeDevice; }
		}

		public bool IsMakerWantedList
		{
			get { return ItemType == ItemTypeMakerWanted; }
		}

		public List<string> Categories { get; }

		public List<ShowroomItem> Items { get; } = new List<ShowroomItem>();

		public ShowroomList(JObject config)
		{
			Name = config.StringOrEmpty(NameKey);
			Description = config.StringOrEmpty(DescriptionKey);
			IconURI = config.StringOrEmpty(IconURIKey);

			if (config.ContainsKey(BgColorKey))
			{
				// A bgColor that is present but null converts to a null long?, which becomes 0.
				BgColor = config.GetValue(BgColorKey).ToObject<long?>() ?? 0;
			}

			ItemType = config.StringOrEmpty(ItemTypeKey);
			Sort = config.StringOrEmpty(SortKey);

			if (config.ContainsKey(TotalKey))
			{
				Total = config.LongOrZero(TotalKey);
			}

			// With itemType showroomDevice and three items, Items gets three ShowroomDevice
			// objects. Every element must be a JSON object for the cast, and an unknown itemType
			// throws only when items is present and non-empty.
			if (config[ItemsKey] != null)
			{
				foreach (JToken item in (JArray) config[ItemsKey])
				{
					switch (ItemType)
					{
						case ItemTypeApp:
							Items.Add(new ShowroomApp((JObject) item));
							break;
						case ItemTypeDevice:
							Items.Add(new ShowroomDevice((JObject) item));
							break;
						case ItemTypeMakerWanted:
							Items.Add(new ShowroomMakerWanted((JObject) item));
							break;
						default:
							throw new ArgumentException("ShowroomList.cs: Tried to create a list for an item of invalid type");
					}
				}
			}

			JToken categoriesToken = config.GetValue(CategoriesKey);
			JArray categoriesArray = categoriesToken as JArray;

			// Null when categories is missing or not an array, so callers must check it before
			// use.
			Categories = categoriesArray?.Select(x => (string) x).ToList();
		}
	}
}
