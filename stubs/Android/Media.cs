// Stand-in for the Android host's Android.Media types: plain objects, no codecs.
namespace Android.Media
{
    public class MediaFormat : Java.Lang.Object { }
    public class MediaExtractor : Java.Lang.Object { }
    public enum MetadataKey { Duration = 9, VideoWidth = 18, VideoHeight = 19, VideoRotation = 24, MimeType = 12 }
    /// <summary>No decoder exists here: a video's width and height are read from its MP4 track header (the first
    /// 'tkhd' box with a picture size, whose last two fields they are); other metadata is unknown (null).</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        byte[] _file = new byte[0];
        public void SetDataSource(Android.Content.Context context, Android.Net.Uri uri) => SetDataSource(uri.Path);
        public void SetDataSource(string path) => _file = System.IO.File.ReadAllBytes(path);
        public string ExtractMetadata(MetadataKey key)
        {
            int At(int i) => _file[i] << 24 | _file[i + 1] << 16 | _file[i + 2] << 8 | _file[i + 3];
            for (int i = 4; i + 4 <= _file.Length; i++)
            {
                if (System.Text.Encoding.ASCII.GetString(_file, i, 4) != "tkhd" || At(i - 4) < 16 || i - 4 + At(i - 4) > _file.Length) continue;
                int end = i - 4 + At(i - 4), width = At(end - 8) >> 16, height = At(end - 4) >> 16;
                if (width == 0) continue;
                return key == MetadataKey.VideoWidth ? width.ToString() : key == MetadataKey.VideoHeight ? height.ToString() : null;
            }
            return null;
        }
        public void Release() { }
    }
    public class MediaMuxer : Java.Lang.Object { }
    public class MediaCodec : Java.Lang.Object
    {
        public sealed class BufferInfo : Java.Lang.Object { }
    }
}
