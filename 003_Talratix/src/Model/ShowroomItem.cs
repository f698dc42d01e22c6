using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	/// <summary>
	/// Base object for showroom item that show up in the home feed. 
	/// </summary>
	internal abstract class ShowroomItem
	{
		// As stored in the store DB.
		public const string BookmarksAppItemType = "apps";
		public const string BookmarksDeviceItemType = "devices";

		// Top-level item type for an object in a ShowroomList.
		// These strings are part of the Showroom REST API.
		public const string ItemTypeApp = "app";
		public const string ItemTypeDevice = "device";
		public const string ItemTypeMakerWanted = "makerWanted";

		/// <summary>
		/// Subclasses report their own type; the string constants above are what the REST API and
		/// store DB use.
		/// </summary>
		public abstract ShowroomItemType ItemType { get; }

		private const string NameKey = "name";

		private const string ShortDescriptionKey = "shortDescription";

		private const string AuthorKey = "author";

		private const string IconURIKey = "iconURI";

		private const string CoverImageURIKey = "coverImageURI";

		private const string AppCountKey = "appCount";

		private const string ShareLinkKey = "shareLink";

		private const string TagKey = "tag";

		public string Name { get; protected set; }

		public UserPublicInfo Author { get; protected set; }

		public string ShortDescription { get; protected set; }

		public string IconURI { get; protected set; }

		public string CoverImageURI { get; protected set; }

		public long AppCount { get; }

		public string ShareLink { get; protected set; }

		public string Tag { get; }

		/// <summary>
		/// Name, description, share link and tag default to empty, while the two image URIs use
		/// StringOrDefault and may stay unset.
		/// </summary>
		protected ShowroomItem(JObject config)
		{
			Name = config.StringOrEmpty(NameKey);
			ShortDescription = config.StringOrEmpty(ShortDescriptionKey);
			CoverImageURI = config.StringOrDefault(CoverImageURIKey);
			IconURI = config.StringOrDefault(IconURIKey);
			AppCount = config.LongOrZero(AppCountKey);
			ShareLink = config.StringOrEmpty(ShareLinkKey);
			Tag = config.StringOrEmpty(TagKey);

			// Author is optional and stays null when absent, so readers must check it before use.
			JObject author = (JObject) config.GetValue(AuthorKey);
			if (author != null)
			{
				Author = new UserPublicInfo(author);
			}
		}

		/// <summary>
		/// Parameterless constructor lets subclasses fill the protected setters themselves without
		/// JSON.
		/// </summary>
		protected ShowroomItem()
		{
				
		}
	}
}
