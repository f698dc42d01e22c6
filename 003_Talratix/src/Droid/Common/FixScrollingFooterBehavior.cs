/*
 * A CoordinatorLayout behavior for a scrolling child that, besides the base positioning under an
 * AppBarLayout, keeps the child's bottom padding at the app bar's TotalScrollRange plus its Top,
 * plus the navigation bar height when shy bottom navigation is off and the BottomNavigationView is
 * visible. The app bar and the bottom navigation view are captured as they are reported as
 * dependencies. Padding is recomputed on dependency changes and on measure. Dependency changes and
 * nested-scroll starts also post a per-frame runnable that keeps requesting layout while the
 * child's or the dependency's top moves, and a shared flag keeps that loop to one at a time.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;

namespace Talratix.Droid.Common
{
    /// <summary>
    /// Registers the type under this Java name, which lets a layout name it as a behavior; the
    /// (Context, IAttributeSet) constructor is the one used for that inflation.
    /// </summary>
    [Register("Talratix.Droid.Common.FixScrollingFooterBehavior")]
    class FixScrollingFooterBehavior : AppBarLayout.ScrollingViewBehavior
    {
        /// <summary>
        /// Set the first time an AppBarLayout dependency arrives; all padding work is skipped while
        /// it is null.
        /// </summary>
        private AppBarLayout _appBarLayout;
        /// <summary>
        /// Navigation bar height in pixels, added to the padding when the bottom navigation counts.
        /// </summary>
        private readonly int _bottomNavOffset;
        /// <summary>
        /// Captured in LayoutDependsOn; CalculateBottomPadding reads its Visibility whenever the
        /// shy bottom navigation ramp is disabled.
        /// </summary>
        private View _bottomNav;
        /// <summary>
        /// True while a PostOnAnimationRunnable loop is pending; the runnable clears it through
        /// SetOnAnimationRunnablePosted when its loop ends.
        /// </summary>
        private bool _onAnimationRunnablePosted;

        public FixScrollingFooterBehavior(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            _bottomNavOffset = context.Resources.GetDimensionPixelSize(Resource.Dimension.navigation_bar_height);
        }

        /// <summary>
        /// Adds BottomNavigationView to the base dependencies, records it, and runs the padding
        /// update right away with it as the dependency, so its frame loop tracks the bottom
        /// navigation's top.
        /// </summary>
        public override bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
        {
            var attr = base.LayoutDependsOn(parent, child, dependency);
            if (dependency is BottomNavigationView)
            {
                _bottomNav = dependency;
                OnDependentViewChanged(parent, child, dependency);
            }
            return dependency is BottomNavigationView || attr;
        }

        /// <summary>
        /// Returns true when either the base repositioning or the padding update changed the child,
        /// which tells CoordinatorLayout the child moved.
        /// </summary>
        public override bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, View dependency)
        {
            if (_appBarLayout == null && dependency is AppBarLayout)
            {
                _appBarLayout = (AppBarLayout)dependency;
            }

            var attr = base.OnDependentViewChanged(parent, child, dependency);
            if (_appBarLayout != null && child is View)
            {
                View view = (View)child;
                var bottomPadding = CalculateBottomPadding(_appBarLayout);
                bool result = bottomPadding != view.PaddingBottom;
                if (result)
                {
                    view.SetPadding(view.PaddingLeft, view.PaddingTop, view.PaddingRight, bottomPadding);
                    view.RequestLayout();
                }
                // Runs whether or not the padding changed, so later frames of an ongoing app bar
                // movement still trigger layout.
                StartAnimationRunnable(view, dependency);
                return result || attr;
            }
            else
            {
                return attr;
            }
        }

        /// <summary>
        /// At the start of a nested scroll, begins a frame loop that tracks the app bar, so the
        /// padding follows the bar while it collapses or expands.
        /// </summary>
        public override bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, View directTargetChild, View target, int axes, int type)
        {
            if (_appBarLayout != null)
            {
                StartAnimationRunnable((View)child, _appBarLayout);
            }
            return base.OnStartNestedScroll(coordinatorLayout, child, directTargetChild, target, axes, type);
        }

        /// <summary>
        /// Sets the padding before the base measure so the measured size uses it; no RequestLayout
        /// here, since the child is already being measured.
        /// </summary>
        public override bool OnMeasureChild(CoordinatorLayout parent, View child, int parentWidthMeasureSpec, int widthUsed, int parentHeightMeasureSpec, int heightUsed)
        {
            if (_appBarLayout != null)
            {
                var bottomPadding = CalculateBottomPadding(_appBarLayout);
                if (bottomPadding != child.PaddingBottom)
                {
                    child.SetPadding(child.PaddingLeft, child.PaddingTop, child.PaddingRight, bottomPadding);
                }
            }

            return base.OnMeasureChild(parent, child, parentWidthMeasureSpec, widthUsed, parentHeightMeasureSpec, heightUsed);
        }

        /// <summary>
        /// Example: a scrolling toolbar, TotalScrollRange 168 and Top -56 give 112; with shy
        /// navigation off, a visible bottom nav and a 56px offset, the result is 168.
        /// </summary>
        int CalculateBottomPadding(AppBarLayout dependency)
        {
            var toolbar = dependency.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            var toolbarLayoutParams = (AppBarLayout.LayoutParams)toolbar.LayoutParameters;
            var currentGlobalPadding = 0;
            var flagsMask = (int)AppBarLayout.LayoutParams.ScrollFlagScroll;
            // Only a toolbar with the scroll flag lets the app bar's position count; otherwise the
            // base value stays 0.
            if ((toolbarLayoutParams.ScrollFlags & flagsMask) != 0)
            {
                currentGlobalPadding = dependency.TotalScrollRange + dependency.Top;
            }

            if (!RampManager.ShyBottomNav.Enabled)
            {
                currentGlobalPadding += (_bottomNav.Visibility == ViewStates.Visible) ? _bottomNavOffset : 0;
            }

            return currentGlobalPadding;
        }

        void StartAnimationRunnable(View child, View dependency)
        {
            if (_onAnimationRunnablePosted)
                return;
            // Snapshots the tops at posting time so the first frame can already detect movement.
            var previousChildTop = child.Top;
            var previousDependencyTop = dependency.Top;
            _onAnimationRunnablePosted = true;
            child.PostOnAnimation(new PostOnAnimationRunnable(child, dependency, previousChildTop, previousDependencyTop, SetOnAnimationRunnablePosted));
        }

        void SetOnAnimationRunnablePosted(bool value)
        {
            _onAnimationRunnablePosted = value;
        }

        private class PostOnAnimationRunnable : Java.Lang.Object, Java.Lang.IRunnable
        {
            /// <summary>
            /// Consecutive frames without movement that still keep the loop going.
            /// </summary>
            const int MaxCountOfFramesWithNoChanges = 5;
            readonly View _child;
            readonly View _dependency;
            int _previousChildTop;
            int _previousDependencyTop;
            int _countOfFramesWithNoChanges;
            readonly Action<bool> _onAnimationRunnablePostedSetter;

            public PostOnAnimationRunnable(View child, View dependency, int previousChildTop, int previousDependencyTop, Action<bool> onAnimationRunnablePostedSetter)
            {
                _child = child;
                _dependency = dependency;
                _previousChildTop = previousChildTop;
                _previousDependencyTop = previousDependencyTop;
                _onAnimationRunnablePostedSetter = onAnimationRunnablePostedSetter;
            }

            /// <summary>
            /// Any change in either top resets the still-frame count. The loop continues while the
            /// count is at most 5, so it stops on the sixth consecutive still frame, requests one
            /// last layout and clears the posted flag so a later event can start a new loop.
            /// </summary>
            public void Run()
            {
                var currentChildTop = _child.Top;
                var currentDependencyTop = _dependency.Top;
                bool hasChanges = false;
                if (currentChildTop != _previousChildTop)
                {
                    _previousChildTop = currentChildTop;
                    hasChanges = true;
                    _countOfFramesWithNoChanges = 0;
                }
                if (currentDependencyTop != _previousDependencyTop)
                {
                    _previousDependencyTop = currentDependencyTop;
                    hasChanges = true;
                    _countOfFramesWithNoChanges = 0;
                }
                if (!hasChanges)
                {
                    _countOfFramesWithNoChanges++;
                }
                if (_countOfFramesWithNoChanges <= MaxCountOfFramesWithNoChanges)
                {
                    _child.RequestLayout();
                    _child.PostOnAnimation(this);
                }
                else
                { // stop the animation loop
                    _child.RequestLayout();
                    _onAnimationRunnablePostedSetter(false);
                }
            }
        }
    }
}
