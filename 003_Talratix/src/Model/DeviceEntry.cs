/*
 * Holds a named device's bookmark and like flags and its vetting vote, read from a JSON config
 * object or left at defaults by the name-only constructor.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class DeviceEntry
    {
        const string BookmarkKey = "bookmark";
        const string LikeKey = "like";
        const string VettingVoteKey = "vettingVote";

        public string Name { get; }

        public bool Bookmarked { get; set; }

        public bool Liked { get; set; }

        public string VettingVote { get; set; }

        public DeviceEntry(string name, JObject config)
        {
            Name = name;
            Bookmarked = config.BoolOrDefault(BookmarkKey, false);
            Liked = config.BoolOrDefault(LikeKey, false);
            VettingVote = config.StringOrEmpty(VettingVoteKey);
        }

        /// <summary>
        /// VettingVote stays null here, whereas the config constructor reads it through
        /// StringOrEmpty.
        /// </summary>
        public DeviceEntry(string name)
        {
            Name = name;
        }
    }
}
