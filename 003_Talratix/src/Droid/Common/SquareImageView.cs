/*
 * Image view that lays out as a square. OnMeasure lets the base class measure, then sets the
 * height to the measured width, and CenterCrop scales the image to fill that square, cropping the
 * excess.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Talratix.Droid.Common
{
    internal class SquareImageView : ImageView
    {
        public SquareImageView(Context context) : base(context)
        {
            Initialize();
        }

        public SquareImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public SquareImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            SetScaleType(ScaleType.CenterCrop);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            // For example, a measured size of 200 by 150 becomes 200 by 200.
            SetMeasuredDimension(MeasuredWidth, MeasuredWidth);
        }
    }
}
