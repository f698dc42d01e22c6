/*
 * Orders posts newest first by Timestamp: with timestamps 10 and 20, the post at 20 comes first,
 * and equal timestamps compare as 0.
 */
using System.Collections.Generic;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class PostSortByMostRecent : Comparer<Post>
    {
        public override int Compare(Post x, Post y)
        {
            return x.Timestamp == y.Timestamp ? 0 : x.Timestamp > y.Timestamp ? -1 : 1;
        }
    }
}
