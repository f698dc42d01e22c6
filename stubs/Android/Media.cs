// Stand-in for the Android host's Android.Media types: plain objects, no codecs.
namespace Android.Media
{
    public class MediaFormat : Java.Lang.Object { }
    public class MediaExtractor : Java.Lang.Object { }
    public enum MetadataKey { Duration = 9, VideoWidth = 18, VideoHeight = 19, VideoRotation = 24, MimeType = 12 }
    /// <summary>No decoder exists here: the metadata of a media file is unknown (null).</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        public void SetDataSource(Android.Content.Context context, Android.Net.Uri uri) { }
        public void SetDataSource(string path) { }
        public string ExtractMetadata(MetadataKey key) => null;
        public void Release() { }
    }
    public class MediaMuxer : Java.Lang.Object { }
    public class MediaCodec : Java.Lang.Object
    {
        public sealed class BufferInfo : Java.Lang.Object { }
    }
}
