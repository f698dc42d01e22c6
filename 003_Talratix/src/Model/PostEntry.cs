/*
 * Identifies a post by user name and timestamp and holds its favorite flag and integer vote, read
 * from a JSON config or left at defaults.
 */
using Newtonsoft.Json.Linq;

namespace Talratix.Model
{
    internal class PostEntry
    {
        const string FavoriteKey = "favorite";
        /// <summary>
        /// Vote is read from the "like" key as an integer through IntOrZero.
        /// </summary>
        const string VoteKey = "like";

        public string UserName { get; }

        public long Timestamp { get; }

        public bool Favorite { get; set; }

        public int Vote { get; set; }

        public PostEntry(string username, long timestamp, JObject config)
        {
            UserName = username;
            Timestamp = timestamp;
            Favorite = config.BoolOrDefault(FavoriteKey, false);
            Vote = config.IntOrZero(VoteKey);
        }

        public PostEntry(string username, long timestamp)
        {
            UserName = username;
            Timestamp = timestamp;
        }
    }
}
