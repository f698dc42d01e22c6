/*
 * Attached to a bottom navigation view inside a CoordinatorLayout, this behavior does two jobs.
 * Whenever the coordinator checks a Snackbar as a possible dependency, it re-anchors that Snackbar
 * to the top edge of the child while the child is visible. When the ShyBottomNav ramp flag is on,
 * it also claims vertical nested scrolls and slides the child down or up by the scrolled distance,
 * keeping it between fully shown and fully hidden.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using SnackbarLayout = Android.Support.Design.Widget.Snackbar.SnackbarLayout;

namespace Talratix.Droid.Common
{
    /// <summary>
    /// The Register name gives the class a fixed Java name that a layout can reference, and the
    /// (Context, IAttributeSet) constructor is the one Android uses when creating it from XML.
    /// </summary>
    [Register("Talratix.Droid.Common.BottomBarBehavior")]
    class BottomBarBehavior : CoordinatorLayout.Behavior
    {
        public BottomBarBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
        {
            // The anchoring is a side effect of this check; the method still returns the base
            // answer, so this behavior does not itself declare the Snackbar a dependency.
            if (dependency is SnackbarLayout)
            {
                UpdateSnackbar(child as View, dependency as SnackbarLayout);
            }

            return base.LayoutDependsOn(parent, child, dependency);
        }

        private static void UpdateSnackbar(View child, SnackbarLayout snackbarLayout)
        {
            if (snackbarLayout.LayoutParameters is CoordinatorLayout.LayoutParams)
            {
                var snackbarParams = snackbarLayout.LayoutParameters as CoordinatorLayout.LayoutParams;
                // When the child is not visible, the parameters are written back unchanged, so a
                // Snackbar that was anchored earlier stays anchored.
                if (child.Visibility == ViewStates.Visible)
                {
                    snackbarParams.AnchorId = child.Id;
                    snackbarParams.AnchorGravity = (int) GravityFlags.Top;
                    snackbarParams.Gravity = (int) GravityFlags.Top;
                }
                snackbarLayout.LayoutParameters = snackbarParams;
            }
        }

        public override bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target,
            int axes, int type)
        {
            if (RampManager.ShyBottomNav.Enabled)
            {
                return axes == ViewCompat.ScrollAxisVertical;
            }
            return base.OnStartNestedScroll(coordinatorLayout, child, directTargetChild, target, axes, type);
        }

        public override void OnNestedPreScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View target, int dx,
            int dy, int[] consumed, int type)
        {
            base.OnNestedPreScroll(coordinatorLayout, child, target, dx, dy, consumed, type);
            if (RampManager.ShyBottomNav.Enabled)
            {
                var bottomNavView = child as View;
                if (bottomNavView != null)
                {
                    // Clamped to [0, Height]: with Height 56, TranslationY 40 and dy 30, the
                    // result is min(56, 70) = 56, which is fully off screen; a later dy of -50
                    // brings it back to 6.
                    bottomNavView.TranslationY = System.Math.Max(0, 
                        System.Math.Min(bottomNavView.Height, bottomNavView.TranslationY + dy));
                }
            }
        }
    }
}
