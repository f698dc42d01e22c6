/*
 * Wraps a page of posts together with a total count, either parsed from JSON or built from an
 * existing list.
 */
namespace Talratix.Model
{
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// This represents a wrapper around a list of <see cref="Post"/>s.
    /// </summary>
    internal class PostList
    {
        private const string PostsKey = "posts";
        private const string TotalKey = "total";

        public long Total { get; }
        public List<Post> Posts { get; } = new List<Post>();

        public PostList(JObject json)
        {
            if (!Util.IsNullOrEmpty(json[PostsKey]))
            {
                foreach (JObject post in json[PostsKey])
                {
                    Posts.Add(new Post(post));
                }
            }
            // The total defaults to the number of parsed posts, so three posts with no "total" key
            // give a Total of 3.
            Total = json.LongOrDefault(TotalKey, Posts.Count);
        }

        public PostList(List<Post> posts, long? total = null)
        {
            // The given list is kept by reference, not copied; when total is null, Total is the
            // list's count at this moment.
            Posts = posts;
            Total = total ?? Posts.Count;
        }
    }
}
