// Stand-in for the Android host's Android.Graphics: colours, drawables and geometry as plain values; nothing is
// drawn.
using System;
using Android.Runtime;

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
        public void SetBounds(int l, int t, int r, int b) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetTint(int color) { }
    }
    public class ColorDrawable : Drawable { public ColorDrawable() { } public ColorDrawable(Color c) { Color = c; } public Color Color { get; set; } }
}

namespace Android.Graphics
{
    public static class PorterDuff { public enum Mode { SrcAtop, SrcIn, Multiply, Clear, Src, Dst } }
}
