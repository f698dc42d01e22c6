// Stand-in for the Android host's Android.Graphics: colours, drawables and geometry as plain values; nothing is
// drawn.
using System;
using Android.Runtime;
using System.Collections.Generic;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | (r << 16) | (g << 8) | b) { }
        public Color(int r, int g, int b, int a) : this((a << 24) | (r << 16) | (g << 8) | b) { }
        public int ToArgb { get; }
        public byte A => (byte)(ToArgb >> 24);
        public byte R => (byte)(ToArgb >> 16);
        public byte G => (byte)(ToArgb >> 8);
        public byte B => (byte)ToArgb;
        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(-1);
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color LightGray => new Color(unchecked((int)0xFFCCCCCC));
        public static Color DarkGray => new Color(unchecked((int)0xFF444444));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color ParseColor(string s)
        {
            var h = s.TrimStart('#');
            var v = Convert.ToUInt32(h, 16);
            if (h.Length == 6) v |= 0xFF000000;
            return new Color(unchecked((int)v));
        }
        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        public static implicit operator int(Color c) => c.ToArgb;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int ResourceId { get; set; }
        public int Alpha { get; set; } = 255;
        public bool Visible { get; set; } = true;
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public Drawable Mutate() => this;
        public void SetBounds(int l, int t, int r, int b) => Bounds = new Rect(l, t, r, b);
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public virtual void SetColorFilter(ColorFilter filter) => ColorFilter = filter;
        public ColorFilter ColorFilter { get; private set; }
        public Rect Bounds { get; set; } = new Rect();
        public void InvalidateSelf() { }
        public void SetTint(int color) { }
        public virtual void Draw(Canvas canvas) { }
        public virtual void SetAlpha(int alpha) => Alpha = alpha;
        public virtual int Opacity => -3;
    }
    public class ColorDrawable : Drawable { public ColorDrawable() { } public ColorDrawable(Color c) { Color = c; } public Color Color { get; set; } }
}

namespace Android.Graphics
{
    public static class PorterDuff { public enum Mode { SrcAtop, SrcIn, Multiply, Clear, Src, Dst } }
}

namespace Android.Graphics
{
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }
    public class Typeface : Java.Lang.Object
    {
        public TypefaceStyle Style { get; private set; }
        public static Typeface Default { get; } = new Typeface();
        public static Typeface DefaultBold { get; } = new Typeface { Style = TypefaceStyle.Bold };
        public static Typeface Monospace { get; } = new Typeface();
        public static Typeface SansSerif { get; } = new Typeface();
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface { Style = style };
        public static Typeface Create(string family, TypefaceStyle style) => new Typeface { Style = style };
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface();
        public bool IsBold => Style.HasFlag(TypefaceStyle.Bold);
    }
    public class Bitmap : Java.Lang.Object
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public byte[] Data { get; private set; }
        public enum Config { Argb8888, Rgb565, Alpha8 }
        public enum CompressFormat { Png, Jpeg, Webp }
        public static Bitmap CreateBitmap(int w, int h, Config c) => new Bitmap { Width = w, Height = h };
        public static Bitmap CreateScaledBitmap(Bitmap src, int w, int h, bool filter) => new Bitmap { Width = w, Height = h, Data = src.Data };
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h) => new Bitmap { Width = w, Height = h, Data = src.Data };
        public static Bitmap CreateBitmap(Bitmap src, int x, int y, int w, int h, Matrix m, bool filter) => CreateBitmap(src, x, y, w, h);
        internal static Bitmap FromData(byte[] data) => new Bitmap { Data = data };
        /// <summary>
        /// Writes the stored bytes unchanged and ignores format and quality in this stub, and
        /// writes nothing for a bitmap made by CreateBitmap; Android encodes the pixels in the
        /// given format.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream) { if (Data != null) stream.Write(Data, 0, Data.Length); return true; }
        public System.Threading.Tasks.Task<bool> CompressAsync(CompressFormat format, int quality, System.IO.Stream stream) => System.Threading.Tasks.Task.FromResult(Compress(format, quality, stream));
        public void Recycle() { }
        /// <summary>
        /// Always false in this stub, even after Recycle, where Android gives true.
        /// </summary>
        public bool IsRecycled => false;
    }
    public static class BitmapFactory
    {
        /// <summary>
        /// Wraps any bytes in this stub and leaves Width and Height at zero; Android returns null
        /// for data it cannot decode.
        /// </summary>
        public static Bitmap DecodeStream(System.IO.Stream s) { using var ms = new System.IO.MemoryStream(); s.CopyTo(ms); return Bitmap.FromData(ms.ToArray()); }
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Bitmap.FromData(data[offset..(offset + length)]);
        public static Bitmap DecodeFile(string path) => System.IO.File.Exists(path) ? Bitmap.FromData(System.IO.File.ReadAllBytes(path)) : null;
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap();
        public class Options : Java.Lang.Object { public bool InJustDecodeBounds { get; set; } public int OutWidth { get; set; } public int OutHeight { get; set; } public int InSampleSize { get; set; } }
    }
    public class Canvas : Java.Lang.Object
    {
        public Canvas() { }
        public Canvas(Bitmap b) { }
        public int Width { get; set; }
        public int Height { get; set; }
        public void DrawColor(Color c) { }
        public void DrawCircle(float cx, float cy, float r, Paint p) { }
        public void DrawRect(RectF r, Paint p) { }
        public void DrawRect(float l, float t, float r, float b, Paint p) { }
        public void DrawRoundRect(RectF r, float rx, float ry, Paint p) { }
        public void DrawLine(float x1, float y1, float x2, float y2, Paint p) { }
        public void DrawText(string t, float x, float y, Paint p) { }
        public void DrawBitmap(Bitmap b, float l, float t, Paint p) { }
        public void DrawArc(RectF r, float start, float sweep, bool center, Paint p) { }
        public void DrawPath(Path path, Paint p) { }
        public int Save() => 0;
        public void Restore() { }
        public void Translate(float x, float y) { }
        public void Rotate(float d) { }
        public void Rotate(float d, float px, float py) { }
        public void Scale(float x, float y) { }
    }
    public class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Paint(PaintFlags flags) { }
        public enum Style { Fill, Stroke, FillAndStroke }
        public enum Cap { Butt, Round, Square }
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; }
        public bool AntiAlias { get; set; }
        public int Alpha { get; set; } = 255;
        public Typeface Typeface { get; set; }
        public Align TextAlign { get; set; }
        public void SetStyle(Style s) { }
        public void SetStrokeCap(Cap c) { }
        /// <summary>
        /// Counts each character as half the text size wide in this stub; Android measures the
        /// actual glyphs.
        /// </summary>
        public float MeasureText(string t) => (t?.Length ?? 0) * TextSize / 2;
        public void GetTextBounds(string t, int s, int e, Rect bounds) { }
        public enum Align { Left, Center, Right }
    }
    [Flags] public enum PaintFlags { AntiAlias = 1, Filter = 2, Dither = 4 }
    public class Path : Java.Lang.Object { public void MoveTo(float x, float y) { } public void LineTo(float x, float y) { } public void Close() { } public void Reset() { } public void AddRoundRect(RectF r, float rx, float ry, Direction d) { } public enum Direction { Cw, Ccw } }
    public class Rect : Java.Lang.Object { public Rect() { } public Rect(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; } public int Left { get; set; } public int Top { get; set; } public int Right { get; set; } public int Bottom { get; set; } public int Width() => Right - Left; public int Height() => Bottom - Top; public int CenterX() => (Left + Right) / 2; public int CenterY() => (Top + Bottom) / 2; public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom; }
    public class RectF : Java.Lang.Object { public RectF() { } public RectF(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; } public float Left { get; set; } public float Top { get; set; } public float Right { get; set; } public float Bottom { get; set; } public float Width() => Right - Left; public float Height() => Bottom - Top; public float CenterX() => (Left + Right) / 2; public float CenterY() => (Top + Bottom) / 2; public void Set(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; } }
    public class PointF : Java.Lang.Object { public PointF() { } public PointF(float x, float y) { X = x; Y = y; } public float X { get; set; } public float Y { get; set; } }
    public class Matrix : Java.Lang.Object { public void PostRotate(float d) { } public void SetRotate(float d) { } }
    public class ColorFilter : Java.Lang.Object { }
    public class PorterDuffColorFilter : ColorFilter { public PorterDuffColorFilter(Color c, PorterDuff.Mode m) { } }
}

namespace Android.Graphics.Drawables
{
    public class BitmapDrawable : Drawable { public BitmapDrawable(Bitmap b) { Bitmap = b; } public BitmapDrawable(Android.Content.Res.Resources r, Bitmap b) { Bitmap = b; } public Bitmap Bitmap { get; } }
    public class LayerDrawable : Drawable
    {
        readonly Dictionary<int, Drawable> _layers = new();
        public LayerDrawable(Drawable[] layers) { for (int i = 0; i < layers.Length; i++) _layers[i] = layers[i]; }
        /// <summary>
        /// Adds a missing id and always returns true in this stub; Android returns false when no
        /// layer has that id.
        /// </summary>
        public bool SetDrawableByLayerId(int id, Drawable d) { _layers[id] = d; return true; }
        public Drawable FindDrawableByLayerId(int id) => _layers.TryGetValue(id, out var d) ? d : null;
        public int NumberOfLayers => _layers.Count;
    }
    public class GradientDrawable : Drawable
    {
        public enum Orientation { TopBottom, BottomTop, LeftRight, RightLeft }
        public GradientDrawable() { }
        public GradientDrawable(Orientation o, int[] colors) { }
        public void SetColor(int c) { }
        public void SetColor(Android.Content.Res.ColorStateList c) { }
        public void SetStroke(int w, Color c) { }
        public void SetCornerRadius(float r) { }
        public void SetShape(ShapeType s) { }
    }
    public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }
    public class StateListDrawable : Drawable { public void AddState(int[] state, Drawable d) { } }
    public class AnimationDrawable : Drawable { public void Start() { } public void Stop() { } public bool IsRunning => false; }
    public class RippleDrawable : LayerDrawable { public RippleDrawable(Android.Content.Res.ColorStateList c, Drawable content, Drawable mask) : base(new[] { content }) { } }
    public class ShapeDrawable : Drawable { }
}
