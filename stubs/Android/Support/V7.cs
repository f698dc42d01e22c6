// Stand-in for the support library v7 (Android.Support.V7.App / Widget): AppCompatActivity with its action bar,
// RecyclerView (an adapter's items are created and bound into child views when set or notified, no scrolling or
// layout), CardView, Toolbar and the AppCompat widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public bool IsShowing { get; private set; } = true;
        public bool HomeAsUpEnabled { get; private set; }
        public View CustomView { get; private set; }
        public float Elevation { get; set; }
        /// <summary>
        /// The height is always 0 in this stub, unlike the platform action bar, which reports its
        /// measured height in pixels.
        /// </summary>
        public int Height => 0;
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
        public void SetDisplayHomeAsUpEnabled(bool b) => HomeAsUpEnabled = b;
        public void SetHomeButtonEnabled(bool b) { }
        public void SetDisplayShowHomeEnabled(bool b) { }
        public void SetDisplayShowTitleEnabled(bool b) { }
        public void SetDisplayShowCustomEnabled(bool b) { }
        public void SetHomeAsUpIndicator(int resId) { }
        public void SetHomeAsUpIndicator(Drawable d) { }
        public void SetCustomView(View v) => CustomView = v;
        public void SetCustomView(int resId) { }
        public void SetBackgroundDrawable(Drawable d) { }
        public void SetTitle(int resId) => Title = Android.App.Application.Context.GetString(resId);
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity() { }
        protected AppCompatActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { SupportActionBar = new ActionBar(); toolbar.Bar = SupportActionBar; }
        public virtual bool OnSupportNavigateUp() { OnBackPressed(); return true; }
        public AppCompatDelegate Delegate { get; } = new AppCompatDelegate();
    }
    public class AppCompatDelegate : Java.Lang.Object { public static int DefaultNightMode { get; set; } public static void SetCompatVectorFromResourcesEnabled(bool b) { } }

    public class AlertDialog : Android.App.AlertDialog
    {
        public AlertDialog(Context context) : base(context) { }
        /// <summary>The v7 builder: the same settings, making a v7 AlertDialog.</summary>
        public new class Builder : Java.Lang.Object
        {
            readonly AlertDialog _d;
            public Builder(Context context) { _d = new AlertDialog(context); Context = context; }
            /// <summary>
            /// The theme argument is ignored in this stub, while the platform builder styles the
            /// dialog with it.
            /// </summary>
            public Builder(Context context, int theme) : this(context) { }
            public Context Context { get; }
            public Builder SetTitle(string title) { _d.SetTitle(title); return this; }
            public Builder SetTitle(int resId) { _d.SetTitle(Context.GetString(resId)); return this; }
            public Builder SetMessage(string message) { _d.SetMessage(message); return this; }
            public Builder SetMessage(int resId) { _d.SetMessage(Context.GetString(resId)); return this; }
            public Builder SetMessage(Java.Lang.ICharSequence message) { _d.SetMessage(message?.ToString()); return this; }
            public Builder SetView(View view) { _d.SetView(view); return this; }
            public Builder SetView(int layoutResId) { _d.SetView(LayoutInflater.From(Context).Inflate(layoutResId, null)); return this; }
            /// <summary>
            /// The icon is ignored in this stub, while the platform builder shows it in the title.
            /// </summary>
            public Builder SetIcon(int resId) => this;
            public Builder SetCancelable(bool c) { _d.SetCancelable(c); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> h) { _d.AddButton(DialogButtonType.Positive, text, h, null); return this; }
            public Builder SetPositiveButton(int resId, EventHandler<DialogClickEventArgs> h) => SetPositiveButton(Context.GetString(resId), h);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> h) { _d.AddButton(DialogButtonType.Negative, text, h, null); return this; }
            public Builder SetNegativeButton(int resId, EventHandler<DialogClickEventArgs> h) => SetNegativeButton(Context.GetString(resId), h);
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> h) { _d.AddButton(DialogButtonType.Neutral, text, h, null); return this; }
            public Builder SetNeutralButton(int resId, EventHandler<DialogClickEventArgs> h) => SetNeutralButton(Context.GetString(resId), h);
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener l) { _d.SetOnDismissListener(l); return this; }
            /// <summary>
            /// Every call returns the one dialog made in the constructor, unlike the platform
            /// builder, which builds a new dialog on each call.
            /// </summary>
            public AlertDialog Create() => _d;
            public AlertDialog Show() { _d.Show(); return _d; }
        }
    }
    public class AppCompatDialog : Android.App.Dialog
    {
        public AppCompatDialog(Context c) : base(c) { }
        public AppCompatDialog(Context c, int theme) : base(c) { }
        protected AppCompatDialog(Context c, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : base(c, cancelable, cancelListener) { }
        protected AppCompatDialog(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
    public class AppCompatDialogFragment : Android.Support.V4.App.DialogFragment { }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context c) : base(c) { }
        public Toolbar(Context c, IAttributeSet a) : base(c, a) { }
        public Toolbar(Context c, IAttributeSet a, int s) : base(c, a) { }
        internal Android.Support.V7.App.ActionBar Bar;
        public string Title { get => Bar?.Title ?? _title; set { _title = value; if (Bar != null) Bar.Title = value; } }
        string _title;
        public string Subtitle { get; set; }
        public IMenu Menu { get; } = new Android.Views.Menu();
        public void InflateMenu(int resId) => new MenuInflater(Context).Inflate(resId, Menu);
        public void SetNavigationIcon(int resId) { }
        public void SetNavigationIcon(Drawable d) { }
        public void SetTitleTextColor(Android.Graphics.Color c) { }
        public void SetContentInsetsAbsolute(int l, int r) { }
        /// <summary>
        /// Neither event is ever raised in this stub, while the platform toolbar raises them when
        /// the navigation button or a menu item is tapped.
        /// </summary>
        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public class NavigationClickEventArgs : EventArgs { }
        public class MenuItemClickEventArgs : EventArgs { public IMenuItem Item { get; set; } public bool Handled { get; set; } }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context c) : base(c) { }
        public CardView(Context c, IAttributeSet a) : base(c, a) { }
        public CardView(Context c, IAttributeSet a, int s) : base(c, a) { }
        protected CardView(IntPtr h, JniHandleOwnership t) : base(h, t) { }
        public float Radius { get; set; }
        public float CardElevation { get; set; }
        public bool UseCompatPadding { get; set; }
        public bool PreventCornerOverlap { get; set; }
        public Android.Content.Res.ColorStateList CardBackgroundColor { get; private set; }
        public void SetCardBackgroundColor(Android.Graphics.Color c) => CardBackgroundColor = Android.Content.Res.ColorStateList.ValueOf(c);
        public void SetCardBackgroundColor(Android.Content.Res.ColorStateList c) => CardBackgroundColor = c;
        public void SetContentPadding(int l, int t, int r, int b) => SetPadding(l, t, r, b);
    }

    public class SearchView : Android.Widget.SearchView
    {
        public SearchView(Context c) : base(c) { }
        public SearchView(Context c, IAttributeSet a) : base(c, a) { }
        public virtual void OnActionViewExpanded() => Iconified = false;
        public virtual void OnActionViewCollapsed() { SetQuery("", false); Iconified = true; }
    }
    public class AppCompatTextView : TextView { public AppCompatTextView(Context c) : base(c) { } public AppCompatTextView(Context c, IAttributeSet a) : base(c, a) { } public AppCompatTextView(Context c, IAttributeSet a, int s) : base(c, a) { } protected AppCompatTextView(IntPtr h, JniHandleOwnership t) : base(h, t) { } }
    public class AppCompatEditText : EditText { public AppCompatEditText(Context c) : base(c) { } public AppCompatEditText(Context c, IAttributeSet a) : base(c, a) { } public AppCompatEditText(Context c, IAttributeSet a, int s) : base(c, a) { } protected AppCompatEditText(IntPtr h, JniHandleOwnership t) : base(h, t) { } }
    public class AppCompatButton : Button { public AppCompatButton(Context c) : base(c) { } public AppCompatButton(Context c, IAttributeSet a) : base(c, a) { } public AppCompatButton(Context c, IAttributeSet a, int s) : base(c, a) { } protected AppCompatButton(IntPtr h, JniHandleOwnership t) : base(h, t) { } }
    public class AppCompatImageView : ImageView { public AppCompatImageView(Context c) : base(c) { } public AppCompatImageView(Context c, IAttributeSet a) : base(c, a) { } public AppCompatImageView(Context c, IAttributeSet a, int s) : base(c, a) { } protected AppCompatImageView(IntPtr h, JniHandleOwnership t) : base(h, t) { } }
    public class AppCompatImageButton : ImageButton { public AppCompatImageButton(Context c) : base(c) { } public AppCompatImageButton(Context c, IAttributeSet a) : base(c, a) { } public AppCompatImageButton(Context c, IAttributeSet a, int s) : base(c, a) { } }
    public class AppCompatCheckBox : CheckBox { public AppCompatCheckBox(Context c) : base(c) { } public AppCompatCheckBox(Context c, IAttributeSet a) : base(c, a) { } }
    public class AppCompatSpinner : Spinner { public AppCompatSpinner(Context c) : base(c) { } public AppCompatSpinner(Context c, IAttributeSet a) : base(c, a) { } }
    public class AppCompatSeekBar : SeekBar { public AppCompatSeekBar(Context c) : base(c) { } public AppCompatSeekBar(Context c, IAttributeSet a) : base(c, a) { } }
    public class AppCompatRadioButton : RadioButton { public AppCompatRadioButton(Context c) : base(c) { } public AppCompatRadioButton(Context c, IAttributeSet a) : base(c, a) { } }
    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context c) : base(c) { }
        public SwitchCompat(Context c, IAttributeSet a) : base(c, a) { }
        public SwitchCompat(Context c, IAttributeSet a, int s) : base(c, a) { }
        public Android.Content.Res.ColorStateList TrackTintList { get; set; }
        public Android.Content.Res.ColorStateList ThumbTintList { get; set; }
        public Android.Graphics.PorterDuff.Mode TrackTintMode { get; set; }
        public bool ShowText { get; set; }
    }
    public class LinearLayoutCompat : LinearLayout { public LinearLayoutCompat(Context c) : base(c) { } public LinearLayoutCompat(Context c, IAttributeSet a) : base(c, a) { } }
    public class PopupMenu : Android.Widget.PopupMenu { public PopupMenu(Context c, View anchor) : base(c, anchor) { } }

    /// <summary>A list: its adapter's items are created and bound into child views (all of them; nothing scrolls).</summary>
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context c) : base(c) { }
        public RecyclerView(Context c, IAttributeSet a) : base(c, a) { }
        public RecyclerView(Context c, IAttributeSet a, int s) : base(c, a) { }
        protected RecyclerView(IntPtr h, JniHandleOwnership t) : base(h, t) { }
        public const int NoPosition = -1;
        public const int ScrollStateIdle = 0, ScrollStateDragging = 1, ScrollStateSettling = 2;
        Adapter _adapter; LayoutManager _layout;
        readonly List<ViewHolder> _holders = new();
        readonly List<OnScrollListener> _scrollListeners = new();
        public bool HasFixedSize { get; private set; }
        public bool NestedScrollingEnabled { get; set; } = true;
        public ItemAnimator ItemAnimatorValue { get; private set; }
        public Adapter GetAdapter() => _adapter;
        public void SetAdapter(Adapter adapter)
        {
            if (_adapter != null) _adapter.Observers.Remove(this);
            _adapter = adapter;
            adapter?.Observers.Add(this);
            Rebuild();
        }
        public void SwapAdapter(Adapter adapter, bool remove) => SetAdapter(adapter);
        public LayoutManager GetLayoutManager() => _layout;
        public void SetLayoutManager(LayoutManager layout) { _layout = layout; if (layout != null) layout.Recycler = this; }
        public void SetHasFixedSize(bool b) => HasFixedSize = b;
        public void SetItemAnimator(ItemAnimator a) => ItemAnimatorValue = a;
        public void AddItemDecoration(ItemDecoration d) { }
        public void RemoveItemDecoration(ItemDecoration d) { }
        public void AddOnScrollListener(OnScrollListener l) => _scrollListeners.Add(l);
        public void RemoveOnScrollListener(OnScrollListener l) => _scrollListeners.Remove(l);
        public void ClearOnScrollListeners() => _scrollListeners.Clear();
        /// <summary>The user scrolls by dy (raised by the host or a test): the scroll listeners are told.</summary>
        public void ScrollBy(int dx, int dy) { foreach (var l in _scrollListeners.ToList()) { l.OnScrollStateChanged(this, ScrollStateDragging); l.OnScrolled(this, dx, dy); l.OnScrollStateChanged(this, ScrollStateIdle); } }
        /// <summary>
        /// Both scroll calls do nothing in this stub, unlike the platform list, which scrolls to
        /// the position.
        /// </summary>
        public void ScrollToPosition(int p) { }
        public void SmoothScrollToPosition(int p) { }
        public ViewHolder FindViewHolderForAdapterPosition(int p) => p >= 0 && p < _holders.Count ? _holders[p] : null;
        public ViewHolder FindViewHolderForLayoutPosition(int p) => FindViewHolderForAdapterPosition(p);
        public int GetChildAdapterPosition(View child) => _holders.FindIndex(h => h.ItemView == child);
        public ViewHolder GetChildViewHolder(View child) => _holders.FirstOrDefault(h => h.ItemView == child);
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
        public class ScrollChangeEventArgs : EventArgs { }

        /// <summary>
        /// A holder is created and bound for every item, while the platform list creates holders
        /// only for the items on screen.
        /// </summary>
        internal void Rebuild()
        {
            foreach (var h in _holders) { RemoveView(h.ItemView); }
            _holders.Clear();
            if (_adapter == null) return;
            for (int i = 0; i < _adapter.ItemCount; i++) _holders.Add(Make(i));
            foreach (var h in _holders) AddView(h.ItemView);
        }
        ViewHolder Make(int i)
        {
            var h = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(i));
            h.Position = i; h.Owner = this;
            _adapter.OnBindViewHolder(h, i);
            return h;
        }
        internal void Changed(int start, int count) { for (int i = start; i < start + count && i < _holders.Count; i++) { _holders[i].Position = i; _adapter.OnBindViewHolder(_holders[i], i); } }
        internal void Inserted(int start, int count)
        {
            for (int i = start; i < start + count; i++) { var h = Make(i); _holders.Insert(i, h); AddView(h.ItemView, i); }
            for (int i = 0; i < _holders.Count; i++) _holders[i].Position = i;
        }
        internal void Removed(int start, int count)
        {
            for (int i = 0; i < count && start < _holders.Count; i++) { var h = _holders[start]; _holders.RemoveAt(start); _adapter.OnViewRecycled(h); RemoveView(h.ItemView); }
            for (int i = 0; i < _holders.Count; i++) _holders[i].Position = i;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            protected Adapter() { }
            protected Adapter(IntPtr h, JniHandleOwnership t) : base(h, t) { }
            internal readonly List<RecyclerView> Observers = new();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public virtual void OnViewRecycled(Java.Lang.Object holder) { }
            public virtual void OnAttachedToRecyclerView(RecyclerView rv) { }
            public bool HasStableIds { get; set; }
            public void NotifyDataSetChanged() { foreach (var o in Observers.ToList()) o.Rebuild(); }
            public void NotifyItemChanged(int position) => NotifyItemRangeChanged(position, 1);
            /// <summary>
            /// The payload is dropped, so the two-argument bind runs, unlike the platform list,
            /// which hands payloads to the three-argument bind.
            /// </summary>
            public void NotifyItemChanged(int position, Java.Lang.Object payload) => NotifyItemRangeChanged(position, 1);
            public void NotifyItemRangeChanged(int start, int count) { foreach (var o in Observers.ToList()) o.Changed(start, count); }
            public void NotifyItemInserted(int position) => NotifyItemRangeInserted(position, 1);
            public void NotifyItemRangeInserted(int start, int count) { foreach (var o in Observers.ToList()) o.Inserted(start, count); }
            public void NotifyItemRemoved(int position) => NotifyItemRangeRemoved(position, 1);
            public void NotifyItemRangeRemoved(int start, int count) { foreach (var o in Observers.ToList()) o.Removed(start, count); }
            /// <summary>
            /// All holders are rebuilt and bound again here, while the platform list moves the one
            /// item.
            /// </summary>
            public void NotifyItemMoved(int from, int to) => NotifyDataSetChanged();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) { ItemView = itemView ?? throw new Java.Lang.IllegalArgumentException("itemView may not be null"); }
            protected ViewHolder(IntPtr h, JniHandleOwnership t) : base(h, t) { }
            public View ItemView { get; set; }
            internal int Position = -1; internal RecyclerView Owner;
            public int AdapterPosition => Position;
            public int LayoutPosition => Position;
            public int OldPosition => Position;
            public int ItemViewType { get; internal set; }
            /// <summary>
            /// This is always -1 in this stub, while the platform holder returns the adapter's id
            /// when stable ids are on.
            /// </summary>
            public long ItemId => -1;
            public bool IsRecyclable { get; set; } = true;
            public void SetIsRecyclable(bool b) => IsRecyclable = b;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView Recycler;
            public int ChildCount => Recycler?.ChildCount ?? 0;
            public View GetChildAt(int i) => Recycler?.GetChildAt(i);
            public int ItemCount => Recycler?.GetAdapter()?.ItemCount ?? 0;
            public virtual bool CanScrollVertically() => true;
            public virtual bool CanScrollHorizontally() => false;
            public void ScrollToPosition(int p) { }
            public View FindViewByPosition(int p) => Recycler?.FindViewHolderForAdapterPosition(p)?.ItemView;
            public bool AutoMeasureEnabled { get; set; }
        }
        public abstract class ItemDecoration : Java.Lang.Object { }
        public abstract class ItemAnimator : Java.Lang.Object { }
        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }
        public class RecycledViewPool : Java.Lang.Object { }
        public class State : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public LinearLayoutManager(Context c) { }
        public LinearLayoutManager(Context c, int orientation, bool reverseLayout) { Orientation = orientation; ReverseLayout = reverseLayout; }
        public int Orientation { get; set; } = Vertical;
        public bool ReverseLayout { get; set; }
        public bool StackFromEnd { get; set; }
        public int InitialPrefetchItemCount { get; set; }
        public override bool CanScrollVertically() => Orientation == Vertical;
        public override bool CanScrollHorizontally() => Orientation == Horizontal;
        /// <summary>
        /// Every item counts as visible, so 5 items give 0 and 4, and an empty list gives -1 from
        /// both ends.
        /// </summary>
        public int FindFirstVisibleItemPosition() => ItemCount > 0 ? 0 : RecyclerView.NoPosition;
        public int FindLastVisibleItemPosition() => ItemCount - 1;
        public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();
        public int FindLastCompletelyVisibleItemPosition() => FindLastVisibleItemPosition();
        public void ScrollToPositionWithOffset(int p, int offset) { }
    }
    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context c, int spanCount) : base(c) { SpanCount = spanCount; }
        public GridLayoutManager(Context c, int spanCount, int orientation, bool reverse) : base(c, orientation, reverse) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
        public SpanSizeLookup SpanSizeLookupValue { get; private set; }
        public void SetSpanSizeLookup(SpanSizeLookup l) => SpanSizeLookupValue = l;
        public abstract class SpanSizeLookup : Java.Lang.Object { public abstract int GetSpanSize(int position); }
    }
    public class StaggeredGridLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        /// <summary>
        /// The orientation is ignored here, while the platform manager lays items out along it.
        /// </summary>
        public StaggeredGridLayoutManager(int spanCount, int orientation) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
        public int[] FindLastVisibleItemPositions(int[] into) { var r = into ?? new int[SpanCount]; for (int i = 0; i < r.Length; i++) r[i] = ItemCount - 1; return r; }
    }
    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0, Vertical = 1;
        public DividerItemDecoration(Context c, int orientation) { }
        public void SetDrawable(Drawable d) { }
    }
    public class DefaultItemAnimator : RecyclerView.ItemAnimator { public bool SupportsChangeAnimations { get; set; } }
    public class SimpleItemAnimator : RecyclerView.ItemAnimator { public bool SupportsChangeAnimations { get; set; } }
}
