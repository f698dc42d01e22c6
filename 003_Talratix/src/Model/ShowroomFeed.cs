using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
	/// <summary>
	/// Create a showroom feed object that is used to display the Showroom's home feed.
	/// </summary>
	internal class ShowroomFeed
	{
		private const string ListsKey = "lists";

		public List<ShowroomList> Lists { get; private set; } = new List<ShowroomList>();

		/// <summary>
		/// A missing "lists" key yields an empty feed; each entry must be an object that
		/// ShowroomList can parse.
		/// </summary>
		public ShowroomFeed(JObject config)
		{
			if (config[ListsKey] != null)
			{
				foreach (JToken list in (JArray) config[ListsKey])
				{
					Lists.Add(new ShowroomList((JObject) list));
				}
			}
		}
	}
}
