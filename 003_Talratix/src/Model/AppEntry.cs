/*
 * Holds a named app's bookmark and like flags, read from a JSON config object or, with the
 * name-only constructor, left at their default of false.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class AppEntry
    {
        const string BookmarkKey = "bookmark";
        const string LikeKey = "like";

        public string Name { get; }

        public bool Bookmarked { get; set; }

        public bool Liked { get; set; }

        public AppEntry(string name, JObject config)
        {
            Name = name;
            Bookmarked = config.BoolOrDefault(BookmarkKey, false);
            Liked = config.BoolOrDefault(LikeKey, false);
        }

        /// <summary>
        /// Leaves both flags at the bool default of false.
        /// </summary>
        public AppEntry(string name)
        {
            Name = name;
        }
    }
}
