// Stand-in for the support library v4 views (Android.Support.V4.View / Widget): ViewPager with its adapter
// (pages are made when the adapter is set and the current page changes when set or swiped by the host or a
// test), SwipeRefreshLayout (a refresh is raised by the host or a test), NestedScrollView, DrawerLayout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1, PositionNone = -2;
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object obj);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new Java.Lang.IllegalStateException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj) => throw new Java.Lang.IllegalStateException("Required method destroyItem was not overridden");
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public virtual int GetItemPosition(Java.Lang.Object obj) => PositionUnchanged;
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object obj) { }
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual Android.OS.IParcelable SaveState() => null;
        public virtual void RestoreState(Android.OS.IParcelable state, Java.Lang.ClassLoader loader) { }
        internal event EventHandler Changed;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Pages of an adapter; CurrentItem changes raise PageSelected and the page change listeners.</summary>
    public class ViewPager : ViewGroup
    {
        public ViewPager(Context c) : base(c) { }
        public ViewPager(Context c, IAttributeSet a) : base(c, a) { }
        protected ViewPager(IntPtr h, JniHandleOwnership t) : base(h, t) { }
        PagerAdapter _adapter; int _current;
        readonly Dictionary<int, Java.Lang.Object> _items = new();
        readonly List<IOnPageChangeListener> _listeners = new();
        public int OffscreenPageLimit { get; set; } = 1;
        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null) { _adapter.Changed -= OnChanged; foreach (var kv in _items) _adapter.DestroyItem(this, kv.Key, kv.Value); _items.Clear(); }
                _adapter = value; _current = 0;
                if (_adapter != null) { _adapter.Changed += OnChanged; Populate(); }
            }
        }
        void OnChanged(object s, EventArgs e) { foreach (var kv in _items.ToList()) if (_adapter.GetItemPosition(kv.Value) == PagerAdapter.PositionNone) { _adapter.DestroyItem(this, kv.Key, kv.Value); _items.Remove(kv.Key); } Populate(); }
        void Populate()
        {
            if (_adapter == null || _adapter.Count == 0) return;
            _current = Math.Min(_current, _adapter.Count - 1);
            _adapter.StartUpdate(this);
            for (int i = Math.Max(0, _current - OffscreenPageLimit); i <= Math.Min(_adapter.Count - 1, _current + OffscreenPageLimit); i++)
                if (!_items.ContainsKey(i)) _items[i] = _adapter.InstantiateItem(this, i);
            _adapter.SetPrimaryItem(this, _current, _items[_current]);
            _adapter.FinishUpdate(this);
        }
        public int CurrentItem { get => _current; set => SetCurrentItem(value, true); }
        /// <summary>Whether a child view is the page shown (the others are kept off screen).</summary>
        public bool IsCurrentPage(Android.Views.View child) => _adapter != null && _items.TryGetValue(_current, out var o) && _adapter.IsViewFromObject(child, o);
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // An index outside 0 to Count - 1 is ignored here, while the support library's
            // ViewPager clamps it to the nearest page; smoothScroll is also ignored.
            if (_adapter == null || item < 0 || item >= _adapter.Count || item == _current) return;
            _current = item; Populate();
            foreach (var l in _listeners.ToList()) l.OnPageSelected(item);
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }
        public void AddOnPageChangeListener(IOnPageChangeListener l) => _listeners.Add(l);
        public void RemoveOnPageChangeListener(IOnPageChangeListener l) => _listeners.Remove(l);
        public void ClearOnPageChangeListeners() => _listeners.Clear();
        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;
        public int PageMargin { get; set; }
        public interface IOnPageChangeListener : IJavaObject { void OnPageScrollStateChanged(int state); void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels); void OnPageSelected(int position); }
        public class SimpleOnPageChangeListener : Java.Lang.Object, IOnPageChangeListener { public virtual void OnPageScrollStateChanged(int state) { } public virtual void OnPageScrolled(int position, float offset, int px) { } public virtual void OnPageSelected(int position) { } }
        public class PageSelectedEventArgs : EventArgs { public PageSelectedEventArgs(int p) { Position = p; } public int Position { get; } }
        public class PageScrolledEventArgs : EventArgs { }
        public class PageScrollStateChangedEventArgs : EventArgs { }
    }

    public static class ViewCompat
    {
        public const int ScrollAxisNone = 0, ScrollAxisHorizontal = 1, ScrollAxisVertical = 2;
        public static void SetElevation(Android.Views.View v, float e) => v.Elevation = e;
        public static bool IsAttachedToWindow(Android.Views.View v) => v.IsAttachedToWindow;
        public static void SetNestedScrollingEnabled(Android.Views.View v, bool b) { }
        public static int GenerateViewId() => Android.Views.View.GenerateViewId();
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context c) : base(c) { }
        public SwipeRefreshLayout(Context c, IAttributeSet a) : base(c, a) { }
        public bool Refreshing { get; set; }
        IOnRefreshListener _listener;
        public void SetOnRefreshListener(IOnRefreshListener l) => _listener = l;
        public event EventHandler Refresh;
        public void SetColorSchemeResources(params int[] ids) { }
        public void SetColorSchemeColors(params int[] colors) { }
        public void SetProgressBackgroundColorSchemeResource(int id) { }
        /// <summary>The user pulls to refresh (raised by the host or a test).</summary>
        public void PullToRefresh() { Refreshing = true; _listener?.OnRefresh(); Refresh?.Invoke(this, EventArgs.Empty); }
        public interface IOnRefreshListener : IJavaObject { void OnRefresh(); }
    }
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context c) : base(c) { }
        public NestedScrollView(Context c, IAttributeSet a) : base(c, a) { }
        public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        /// <summary>
        /// Never scrolls and always returns true, unlike the support library, which scrolls to the
        /// top or bottom for the direction.
        /// </summary>
        public bool FullScroll(FocusSearchDirection d) => true;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
        public class ScrollChangeEventArgs : EventArgs { public int ScrollY { get; set; } public int OldScrollY { get; set; } }
    }
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context c) : base(c) { }
        public DrawerLayout(Context c, IAttributeSet a) : base(c, a) { }
        public bool IsOpen { get; private set; }
        public void OpenDrawer(int gravity) => IsOpen = true;
        public void CloseDrawers() => IsOpen = false;
    }
    public static class TextViewCompat { public static void SetTextAppearance(TextView t, int resId) => t.SetTextAppearance(resId); }
    public static class ImageViewCompat { public static void SetImageTintList(ImageView v, Android.Content.Res.ColorStateList l) => v.ImageTintList = l; }
}

namespace Android.Support.V4.Graphics.Drawable
{
    public static class DrawableCompat
    {
        public static Android.Graphics.Drawables.Drawable Wrap(Android.Graphics.Drawables.Drawable d) => d;
        /// <summary>
        /// Does nothing in this stub, unlike the support library, which applies the tint to the
        /// drawable.
        /// </summary>
        public static void SetTint(Android.Graphics.Drawables.Drawable d, int color) { }
        public static void SetTintList(Android.Graphics.Drawables.Drawable d, Android.Content.Res.ColorStateList l) { }
    }
}

namespace Android.Support.V4.Content.Res
{
    public static class ResourcesCompat
    {
        /// <summary>
        /// Always gives Typeface.Default and ignores id, unlike the support library, which loads
        /// the font resource.
        /// </summary>
        public static Android.Graphics.Typeface GetFont(Context c, int id) => Android.Graphics.Typeface.Default;
        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Res.Resources r, int id, Android.Content.Res.Resources.Theme t) => r.GetDrawable(id);
        public static int GetColor(Android.Content.Res.Resources r, int id, Android.Content.Res.Resources.Theme t) => r.GetColor(id);
    }
}
