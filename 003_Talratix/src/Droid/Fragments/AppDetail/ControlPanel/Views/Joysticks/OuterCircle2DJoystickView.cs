/*
 * Draws the fixed outer ring of a 2D joystick as a bitmap centred in the view, with a radius of
 * two thirds of half the smaller side. The size comes from the measure specs until
 * SetWidthAndHeight fixes it. The ring image is rendered from a drawable at twice the radius. It
 * is rebuilt when it is null, recycled or its Java peer has been disposed.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Math = System.Math;

namespace Talratix.Droid.Fragments.AppDetail.ControlPanel.Views.Joysticks
{
    internal class OuterCircle2DJoystickView : View
    {
        private float _centerPoint;
        private float _circleRadius;
        /// <summary>
        /// Once set, OnMeasure keeps the stored size and ignores the measure specs.
        /// </summary>
        private bool _changeLayoutManual;
        private int _width;
        private int _height;
        private int _min;
        private Bitmap _bitmap;

        private Bitmap Bitmap
        {
            get
            {
                try
                {
                    if (_bitmap == null || _bitmap.IsRecycled)
                    {
                        GetBitmap();
                    }
                }
                catch (System.ObjectDisposedException)
                {
                    // Reading IsRecycled on a disposed wrapper throws, and that case is handled by
                    // rebuilding the bitmap.
                    GetBitmap();
                }

                return _bitmap;
            }
        }

        public OuterCircle2DJoystickView(Context context)
            : base(context)
        {
        }

        public OuterCircle2DJoystickView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public OuterCircle2DJoystickView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Both branches call SetMeasuredDimension, which Android requires because
            // base.OnMeasure is not called here.
            if (_changeLayoutManual)
            {
                SetMeasuredDimension(_width, _height);
            }
            else
            {
                _width = GetDefaultSize(SuggestedMinimumWidth, widthMeasureSpec);
                _height = GetDefaultSize(SuggestedMinimumHeight, heightMeasureSpec);
                SetMeasuredDimension(_width, _height);
            }

            // Worked example for a 300×400 view: min 300, center 150, radius 150·⅔ = 100, so the
            // 200×200 ring is drawn at (50,50). Halving is integer division.
            _min = Math.Min(_width, _height);
            _centerPoint = _min / 2;
            _circleRadius = _min / 2 * 0.6666667f;
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The top-left corner is offset by the radius so that the 2·radius bitmap is centred
            // on the view's center.
            canvas.DrawBitmap(Bitmap, _centerPoint - _circleRadius,
                _centerPoint - _circleRadius, null);
        }

        public void SetWidthAndHeight(int width, int height)
        {
            _changeLayoutManual = true;
            // The requested size is doubled, so passing 150×150 makes the view measure 300×300.
            _width = width * 2;
            _height = height * 2;
            RequestLayout();
        }

        private void GetBitmap()
        {
            var drawable = Context.GetDrawable(Resource.Drawable.round_joystick);
            if (drawable == null) return;

            if (drawable is BitmapDrawable bitmapDrawable)
            {
                _bitmap = bitmapDrawable.Bitmap;
            }

            if (drawable.IntrinsicWidth <= 0 || drawable.IntrinsicHeight <= 0) return;

            // The cast applies before doubling, so a radius of 100.4 gives a 200×200 bitmap,
            // matching the offsets used in OnDraw.
            var bitmap = Bitmap.CreateBitmap((int)_circleRadius * 2, (int)_circleRadius * 2,
                Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);
            _bitmap = bitmap;
        }
    }
}
