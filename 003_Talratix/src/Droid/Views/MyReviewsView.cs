/*
 * A ReviewsView that adds nothing; its constructor passes context and XML attributes to the base
 * class.
 */
using System.Timers;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Helpers;

namespace Talratix.Droid.Views
{
    sealed class MyReviewsView : ReviewsView
    {
        public MyReviewsView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}
