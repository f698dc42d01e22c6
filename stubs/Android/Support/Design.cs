// Stand-in for the support design library (Android.Support.Design.Widget): CoordinatorLayout, AppBarLayout,
// TabLayout (tabs kept; selecting one raises the listeners), Snackbar (made from the app's snackbar layout,
// shown snackbars kept), BottomNavigationView (its menu from a menu resource; an item is selected by the host or
// a test), TextInputLayout, FloatingActionButton, BottomSheetDialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public CoordinatorLayout(Context c) : base(c) { }
        public CoordinatorLayout(Context c, IAttributeSet a) : base(c, a) { }
        public CoordinatorLayout(Context c, IAttributeSet a, int s) : base(c, a) { }
        protected CoordinatorLayout(IntPtr h, JniHandleOwnership t) : base(h, t) { }
        /// <summary>
        /// The attributes are ignored and the size is always wrap content, unlike the support
        /// library, which reads width, height and behavior from them.
        /// </summary>
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public Behavior Behavior { get; set; }
            public int Gravity { get; set; }
            public int AnchorGravity { get; set; }
            public int AnchorId { get; set; }
        }
        public abstract class Behavior : Java.Lang.Object
        {
            protected Behavior() { }
            protected Behavior(Context c, IAttributeSet a) { }
            public virtual bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, Android.Views.View dependency) => false;
            public virtual bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, Android.Views.View dependency) => false;
            public virtual bool OnStartNestedScroll(CoordinatorLayout layout, Java.Lang.Object child, Android.Views.View directTarget, Android.Views.View target, int axes, int type) => false;
            public virtual bool OnStartNestedScroll(CoordinatorLayout layout, Java.Lang.Object child, Android.Views.View directTarget, Android.Views.View target, int axes) => false;
            public virtual void OnNestedPreScroll(CoordinatorLayout layout, Java.Lang.Object child, Android.Views.View target, int dx, int dy, int[] consumed, int type) { }
            public virtual void OnNestedPreScroll(CoordinatorLayout layout, Java.Lang.Object child, Android.Views.View target, int dx, int dy, int[] consumed) { }
            public virtual bool OnMeasureChild(CoordinatorLayout parent, Android.Views.View child, int wSpec, int wUsed, int hSpec, int hUsed) => false;
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context c) : base(c) { }
        public AppBarLayout(Context c, IAttributeSet a) : base(c, a) { }
        public bool Expanded { get; private set; } = true;
        public int TotalScrollRange { get; set; }
        /// <summary>
        /// Only the flag changes, unlike the support library, whose AppBarLayout scrolls to the new
        /// state and reports offsets.
        /// </summary>
        public void SetExpanded(bool expanded) => Expanded = expanded;
        public void SetExpanded(bool expanded, bool animate) => Expanded = expanded;
        /// <summary>
        /// Nothing in this stub raises OffsetChanged; the support library raises it whenever the
        /// vertical offset moves.
        /// </summary>
        public event EventHandler<OffsetChangedEventArgs> OffsetChanged;
        public class OffsetChangedEventArgs : EventArgs { public int VerticalOffset { get; set; } }
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public int ScrollFlags { get; set; }
            public const int ScrollFlagNoScroll = 0, ScrollFlagScroll = 1, ScrollFlagExitUntilCollapsed = 2, ScrollFlagEnterAlways = 4, ScrollFlagEnterAlwaysCollapsed = 8, ScrollFlagSnap = 16;
        }
        public class Behavior : CoordinatorLayout.Behavior { public Behavior() { } public Behavior(Context c, IAttributeSet a) : base(c, a) { } }
        public class ScrollingViewBehavior : CoordinatorLayout.Behavior { public ScrollingViewBehavior() { } public ScrollingViewBehavior(Context c, IAttributeSet a) : base(c, a) { } }
    }
    public class CollapsingToolbarLayout : FrameLayout { public CollapsingToolbarLayout(Context c) : base(c) { } public CollapsingToolbarLayout(Context c, IAttributeSet a) : base(c, a) { } public string Title { get; set; } }

    public class TabLayout : HorizontalScrollView
    {
        public TabLayout(Context c) : base(c) { }
        public TabLayout(Context c, IAttributeSet a) : base(c, a) { }
        public TabLayout(Context c, IAttributeSet a, int s) : base(c, a) { }
        readonly List<Tab> _tabs = new();
        readonly List<IOnTabSelectedListener> _listeners = new();
        public const int ModeScrollable = 0, ModeFixed = 1, GravityFill = 0, GravityCenter = 1;
        public int TabCount => _tabs.Count;
        public int SelectedTabPosition => _tabs.FindIndex(t => t.IsSelected);
        public int TabMode { get; set; }
        public int TabGravity { get; set; }
        public Tab NewTab() => new Tab(this);
        public Tab GetTabAt(int i) => i >= 0 && i < _tabs.Count ? _tabs[i] : null;
        public void AddTab(Tab tab) => AddTab(tab, _tabs.Count == 0);
        public void AddTab(Tab tab, bool setSelected) { tab.Position = _tabs.Count; _tabs.Add(tab); if (setSelected) SelectTab(tab); }
        public void AddTab(Tab tab, int position) => AddTab(tab, position, _tabs.Count == 0);
        public void AddTab(Tab tab, int position, bool setSelected) { _tabs.Insert(position, tab); for (int i = 0; i < _tabs.Count; i++) _tabs[i].Position = i; if (setSelected) SelectTab(tab); }
        public void RemoveAllTabs() { _tabs.Clear(); }
        public void RemoveTabAt(int i) { _tabs.RemoveAt(i); for (int j = 0; j < _tabs.Count; j++) _tabs[j].Position = j; }
        public void AddOnTabSelectedListener(IOnTabSelectedListener l) => _listeners.Add(l);
        public void RemoveOnTabSelectedListener(IOnTabSelectedListener l) => _listeners.Remove(l);
        public void ClearOnTabSelectedListeners() => _listeners.Clear();
        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;
        public event EventHandler<TabReselectedEventArgs> TabReselected;
        public void SetupWithViewPager(Android.Support.V4.View.ViewPager pager)
        {
            RemoveAllTabs();
            var a = pager.Adapter;
            if (a != null) for (int i = 0; i < a.Count; i++) AddTab(NewTab().SetText(a.GetPageTitleFormatted(i)?.ToString()), i == pager.CurrentItem);
            AddOnTabSelectedListener(new ViewPagerOnTabSelectedListener(pager));
            pager.AddOnPageChangeListener(new TabLayoutOnPageChangeListener(this));
        }
        /// <summary>
        /// Both colour setters do nothing here; the support library's TabLayout applies them.
        /// </summary>
        public void SetSelectedTabIndicatorColor(int c) { }
        public void SetTabTextColors(int normal, int selected) { }
        internal void SelectTab(Tab tab)
        {
            var old = _tabs.FirstOrDefault(t => t.IsSelected);
            if (old == tab) { foreach (var l in _listeners.ToList()) l.OnTabReselected(tab); TabReselected?.Invoke(this, new TabReselectedEventArgs(tab)); return; }
            if (old != null) { old.IsSelected = false; foreach (var l in _listeners.ToList()) l.OnTabUnselected(old); TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old)); }
            tab.IsSelected = true;
            foreach (var l in _listeners.ToList()) l.OnTabSelected(tab);
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public sealed class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent) { Parent = parent; }
            public TabLayout Parent { get; }
            public int Position { get; internal set; }
            public bool IsSelected { get; internal set; }
            public string Text { get; private set; }
            public Java.Lang.Object Tag { get; set; }
            public Android.Views.View CustomView { get; private set; }
            public string ContentDescription { get; private set; }
            public Tab SetText(string text) { Text = text; return this; }
            public Tab SetText(int resId) { Text = Parent.Context.GetString(resId); return this; }
            /// <summary>
            /// Icons are dropped in this stub, unlike the support library, which shows them on the
            /// tab.
            /// </summary>
            public Tab SetIcon(int resId) => this;
            public Tab SetIcon(Android.Graphics.Drawables.Drawable d) => this;
            public Tab SetTag(Java.Lang.Object tag) { Tag = tag; return this; }
            public Tab SetCustomView(Android.Views.View v) { CustomView = v; return this; }
            public Tab SetCustomView(int resId) { CustomView = LayoutInflater.From(Parent.Context).Inflate(resId, null); return this; }
            public Tab SetContentDescription(string d) { ContentDescription = d; return this; }
            public void Select() => Parent.SelectTab(this);
        }
        public interface IOnTabSelectedListener : IJavaObject { void OnTabReselected(Tab tab); void OnTabSelected(Tab tab); void OnTabUnselected(Tab tab); }
        public class ViewPagerOnTabSelectedListener : Java.Lang.Object, IOnTabSelectedListener
        {
            readonly Android.Support.V4.View.ViewPager _pager;
            public ViewPagerOnTabSelectedListener(Android.Support.V4.View.ViewPager pager) { _pager = pager; }
            public virtual void OnTabReselected(Tab tab) { }
            public virtual void OnTabSelected(Tab tab) => _pager.CurrentItem = tab.Position;
            public virtual void OnTabUnselected(Tab tab) { }
        }
        public class TabLayoutOnPageChangeListener : Java.Lang.Object, Android.Support.V4.View.ViewPager.IOnPageChangeListener
        {
            readonly TabLayout _tabs;
            public TabLayoutOnPageChangeListener(TabLayout tabs) { _tabs = tabs; }
            public virtual void OnPageScrollStateChanged(int state) { }
            public virtual void OnPageScrolled(int position, float offset, int px) { }
            public virtual void OnPageSelected(int position) { var t = _tabs.GetTabAt(position); if (t != null && !t.IsSelected) t.Select(); }
        }
        public class TabSelectedEventArgs : EventArgs { public TabSelectedEventArgs(Tab t) { Tab = t; } public Tab Tab { get; } }
        public class TabUnselectedEventArgs : EventArgs { public TabUnselectedEventArgs(Tab t) { Tab = t; } public Tab Tab { get; } }
        public class TabReselectedEventArgs : EventArgs { public TabReselectedEventArgs(Tab t) { Tab = t; } public Tab Tab { get; } }
    }

    /// <summary>A snackbar: its view is the app's design_layout_snackbar_include layout (snackbar_text, snackbar_action).</summary>
    public abstract class BaseTransientBottomBar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2, LengthShort = -1, LengthLong = 0;
    }

    public class Snackbar : BaseTransientBottomBar
    {
        /// <summary>Every snackbar shown, in order (IsShown tells whether it still is).</summary>
        public static readonly List<Snackbar> Shown = new();
        Snackbar(Android.Views.View host, string text, int duration)
        {
            Host = host; Duration = duration;
            var layout = Android.Content.Res.ResourceMap.Id("Layout", "design_layout_snackbar_include");
            var content = layout != 0 ? LayoutInflater.From(host.Context).Inflate(layout, null) : new LinearLayout(host.Context);
            View = new SnackbarLayout(host.Context);
            View.AddView(content);
            SetText(text);
        }
        public Android.Views.View Host { get; }
        public SnackbarLayout View { get; }
        public int Duration { get; set; }
        public bool IsShown { get; private set; }
        public string Text => View.FindViewById<TextView>(Android.Content.Res.ResourceMap.Id("Id", "snackbar_text"))?.Text;
        public static Snackbar Make(Android.Views.View view, string text, int duration) => new Snackbar(view, text, duration);
        public static Snackbar Make(Android.Views.View view, int resId, int duration) => new Snackbar(view, view.Context.GetString(resId), duration);
        public static Snackbar Make(Android.Views.View view, Java.Lang.ICharSequence text, int duration) => new Snackbar(view, text?.ToString(), duration);
        public Snackbar SetText(string text) { var t = View.FindViewById<TextView>(Android.Content.Res.ResourceMap.Id("Id", "snackbar_text")); if (t != null) t.Text = text; return this; }
        public Snackbar SetAction(string text, Action<Android.Views.View> listener)
        {
            var b = View.FindViewById<Button>(Android.Content.Res.ResourceMap.Id("Id", "snackbar_action"));
            if (b != null) { b.Text = text; b.Visibility = ViewStates.Visible; b.Click += (s, e) => { listener?.Invoke(b); Dismiss(); }; }
            return this;
        }
        public Snackbar SetAction(string text, Android.Views.View.IOnClickListener listener) => SetAction(text, v => listener?.OnClick(v));
        public Snackbar SetAction(int resId, Action<Android.Views.View> listener) => SetAction(Host.Context.GetString(resId), listener);
        public Snackbar SetActionTextColor(Android.Graphics.Color c) => this;
        public Snackbar SetDuration(int d) { Duration = d; return this; }
        public Snackbar AddCallback(BaseCallback cb) { _callbacks.Add(cb); return this; }
        readonly List<BaseCallback> _callbacks = new();
        /// <summary>
        /// Duration is never used, so a snackbar stays shown until dismissed; the support library
        /// dismisses short and long ones after a timeout.
        /// </summary>
        public void Show() { IsShown = true; lock (Shown) Shown.Add(this); foreach (var c in _callbacks) c.OnShown(this); }
        /// <summary>
        /// Every dismissal reports the same event code, whereas the support library reports why the
        /// snackbar went (action, timeout, swipe, manual).
        /// </summary>
        public void Dismiss() { if (!IsShown) return; IsShown = false; foreach (var c in _callbacks) c.OnDismissed(this, 1); }
        public class SnackbarLayout : LinearLayout { public SnackbarLayout(Context c) : base(c) { } public SnackbarLayout(Context c, IAttributeSet a) : base(c, a) { } }
        public abstract class BaseCallback : Java.Lang.Object { public virtual void OnShown(Snackbar s) { } public virtual void OnDismissed(Snackbar s, int e) { } }
        public class Callback : BaseCallback { }
    }

    public class BottomNavigationView : FrameLayout
    {
        public BottomNavigationView(Context c) : base(c) { }
        public BottomNavigationView(Context c, IAttributeSet a) : base(c, a) { }
        public IMenu Menu { get; } = new Android.Views.Menu();
        /// <summary>As on Android, the item checked last (by the user's tap or by the app) is the selected one.</summary>
        public int SelectedItemId { get => ((Android.Views.Menu)Menu).Items.OfType<Android.Views.MenuItem>().Where(m => m.IsChecked).OrderBy(m => m.CheckedAt).LastOrDefault()?.ItemId ?? _selected; set => Select(value); }
        int _selected;
        public void InflateMenu(int resId) { new MenuInflater(Context).Inflate(resId, Menu); if (Menu.Size() > 0) _selected = Menu.GetItem(0).ItemId; }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        public event EventHandler<NavigationItemReselectedEventArgs> NavigationItemReselected;
        /// <summary>The user taps a navigation item (raised by the host or a test).</summary>
        public void Select(int itemId)
        {
            var item = Menu.FindItem(itemId); if (item == null) return;
            if (itemId == SelectedItemId) { NavigationItemReselected?.Invoke(this, new NavigationItemReselectedEventArgs(item)); return; }
            var e = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, e);
            if (e.Handled) { _selected = itemId; item.SetChecked(true); }
        }
        public class NavigationItemSelectedEventArgs : EventArgs { public NavigationItemSelectedEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; } public bool Handled { get; set; } public IMenuItem Item { get; } }
        public class NavigationItemReselectedEventArgs : EventArgs { public NavigationItemReselectedEventArgs(IMenuItem item) { Item = item; } public IMenuItem Item { get; } }
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context c) : base(c) { }
        public TextInputLayout(Context c, IAttributeSet a) : base(c, a) { }
        public string Error { get; set; }
        public bool ErrorEnabled { get; set; }
        public string Hint { get; set; }
        public bool HintEnabled { get; set; } = true;
        public bool PasswordVisibilityToggleEnabled { get; set; }
        public EditText EditText => Children.OfType<EditText>().FirstOrDefault() ?? Children.OfType<ViewGroup>().Select(g => g.FindViewTraversalOf<EditText>()).FirstOrDefault(e => e != null);
        public void SetErrorTextAppearance(int resId) { }
        public void SetHintTextAppearance(int resId) { }
    }
    public class TextInputEditText : EditText { public TextInputEditText(Context c) : base(c) { } public TextInputEditText(Context c, IAttributeSet a) : base(c, a) { } public TextInputEditText(Context c, IAttributeSet a, int s) : base(c, a) { } }
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context c) : base(c) { }
        public FloatingActionButton(Context c, IAttributeSet a) : base(c, a) { }
        public void Show() => Visibility = ViewStates.Visible;
        public void Hide() => Visibility = ViewStates.Gone;
        public Android.Content.Res.ColorStateList BackgroundTintListValue { get; set; }
    }
    public class BottomSheetDialog : Android.Support.V7.App.AppCompatDialog
    {
        public BottomSheetDialog(Context c) : base(c) { }
        /// <summary>
        /// The theme is ignored here; the support library applies it to the dialog.
        /// </summary>
        public BottomSheetDialog(Context c, int theme) : base(c) { }
        protected BottomSheetDialog(Context c, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(c, cancelable, cancelListener) { }
        protected BottomSheetDialog(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
    public class BottomSheetDialogFragment : Android.Support.V7.App.AppCompatDialogFragment { }
    public class BottomSheetBehavior : CoordinatorLayout.Behavior
    {
        public const int StateExpanded = 3, StateCollapsed = 4, StateHidden = 5;
        public int State { get; set; }
        public int PeekHeight { get; set; }
        /// <summary>
        /// A new behavior is made each call, unlike the support library, which returns the one in
        /// the view's layout params and throws if there is none.
        /// </summary>
        public static BottomSheetBehavior From(Android.Views.View v) => new BottomSheetBehavior();
    }
}

namespace Android.Views
{
    public static class ViewTreeExtensions
    {
        /// <summary>The first view of a type in a tree.</summary>
        public static T FindViewTraversalOf<T>(this View v) where T : View
        {
            if (v is T t) return t;
            if (v is ViewGroup g) foreach (var c in g.Children) { var f = c.FindViewTraversalOf<T>(); if (f != null) return f; }
            return null;
        }
    }
}
