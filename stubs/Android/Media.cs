// Stand-in for the Android host's Android.Media types: plain objects, no codecs.
namespace Android.Media
{
    public class MediaFormat : Java.Lang.Object { }
    public class MediaExtractor : Java.Lang.Object { }
    public class MediaMuxer : Java.Lang.Object { }
    public class MediaCodec : Java.Lang.Object
    {
        public sealed class BufferInfo : Java.Lang.Object { }
    }
}
