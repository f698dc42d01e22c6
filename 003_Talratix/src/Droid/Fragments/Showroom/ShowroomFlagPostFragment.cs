/*
 * Hosts the flag screen for a single post. A post is identified by its author's username and its
 * timestamp. NewInstance stores those two values, and OnCreate rebuilds a PostViewModel from them,
 * which becomes both ContentReporter and DataSourceViewModel.
 */
using Android.OS;
using Talratix.Droid.Fragments.Common.Abstract;
using Talratix.ViewModel;

namespace Talratix.Droid.Fragments.Showroom
{
    /// <inheritdoc />
    /// <summary>
    /// A fragment used to display any <see cref="PostViewModel"/>
    /// </summary>
    internal class ShowroomFlagPostFragment : BaseShowroomFlagFragment
    {
        public const string TAG = "ShowroomFlagPostFragment";
        private const string UsernameKey = "username";
        private const string TimestampKey = "timestamp";

        public static ShowroomFlagPostFragment NewInstance(PostViewModel post)
        {
            var arguments = new Bundle();
            arguments.PutString(UsernameKey, post.Author.Username);
            // The timestamp goes in as a long, and OnCreate must read it back with GetLong for the
            // two to match.
            arguments.PutLong(TimestampKey, post.Timestamp);
            var fragment = new ShowroomFlagPostFragment {Arguments = arguments};
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var username = Arguments.GetString(UsernameKey);
            var timestamp = Arguments.GetLong(TimestampKey);
            var postViewModel = new PostViewModel(username, timestamp);
            ContentReporter = postViewModel;
            DataSourceViewModel = postViewModel;
        }
    }
}
