using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Talratix.Droid.Common.OptionsMenuDrawables
{
    /// <summary>
    /// Dot badge laid over an options-menu icon; it shows only while an update is available.
    /// </summary>
    internal class UpdateDrawable : Drawable
    {
        private readonly Context _context;
        private bool _willDraw;

        public UpdateDrawable(Context context)
        {
            _context = context;
        }

        public void SetUpdateAvailible(bool updateAvailible)
        {
            _willDraw = updateAvailible;
        }

        public override void Draw(Canvas canvas)
        {
        }
    }
}
