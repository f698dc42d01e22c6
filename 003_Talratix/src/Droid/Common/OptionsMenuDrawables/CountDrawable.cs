using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Talratix.Droid.Common.OptionsMenuDrawables
{
    /// <summary>
    /// Count badge laid over an options-menu icon; it shows only while the count is above zero.
    /// </summary>
    internal class CountDrawable : Drawable
    {
        private readonly Context _context;
        private string _count = string.Empty;
        private bool _willDraw;

        public CountDrawable(Context context)
        {
            _context = context;
        }

        public void SetCount(long count)
        {
            _count = count.ToString();
            // A zero count hides the badge instead of showing "0".
            _willDraw = count > 0;
        }

        public override void Draw(Canvas canvas)
        {
        }
    }
}
