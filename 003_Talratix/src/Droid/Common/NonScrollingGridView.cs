/*
 * A GridView that measures its height against a huge AT_MOST limit instead of the parent's height
 * spec, so it grows to fit every row rather than scrolling.
 */
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Talratix.Droid.Common
{
    internal class NonScrollingGridView : GridView
    {
        public NonScrollingGridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public NonScrollingGridView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Shifted right by two because a MeasureSpec keeps the mode in its top two bits,
            // leaving 30 bits for the size.
            int customHeightMeasureSpec = MeasureSpec.MakeMeasureSpec(int.MaxValue >> 2, MeasureSpecMode.AtMost);
            base.OnMeasure(widthMeasureSpec, customHeightMeasureSpec);
        }
    }
}
