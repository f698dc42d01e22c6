// Stand-in for the Android host's Android.Widget (and Android.Webkit's WebView): widgets keep what is set and
// raise their events (TextChanged, CheckedChange, ProgressChanged, ItemSelected...) when their value changes or
// the host or a test acts on them; lists make a row for every item of their adapter. No drawing or measuring.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum TextAlignment { Gravity = 1 }
    public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7, AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, StartOf = 16, EndOf = 17, AlignStart = 18, AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21 }
    public enum ScrollbarPosition { Default = 0, Left = 1, Right = 2 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    /// <summary>Toasts shown are kept (Shown) so the host or a test can read them.</summary>
    public class Toast : Java.Lang.Object
    {
        public static readonly List<string> Shown = new();
        string _text;
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _text = text };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast { _text = context.GetString(resId) };
        public void Show() { lock (Shown) Shown.Add(_text); }
        public void Cancel() { }
        public void SetGravity(GravityFlags g, int x, int y) { }
        public View View { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
        protected FrameLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public Drawable Foreground { get; set; }
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(int w, int h, GravityFlags gravity) : base(w, h) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
        protected LinearLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public Orientation Orientation { get; set; }
        public float WeightSum { get; set; }
        public void SetGravity(GravityFlags g) { }
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(int w, int h, float weight) : base(w, h) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        protected RelativeLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public void SetGravity(GravityFlags g) { }
        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        public new class LayoutParams : MarginLayoutParams
        {
            readonly Dictionary<LayoutRules, int> _rules = new();
            public LayoutParams(int w, int h) : base(w, h) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public void AddRule(LayoutRules verb) => _rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => _rules[verb] = subject;
            public void RemoveRule(LayoutRules verb) => _rules.Remove(verb);
            /// <summary>
            /// Only the rules that were set are returned, in the order they were added. Android
            /// returns an array indexed by verb, with 0 for each rule not set.
            /// </summary>
            public int[] GetRules() => _rules.Select(r => r.Value).ToArray();
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        /// <summary>
        /// Scrolls nothing and always returns true, unlike Android, which moves to the top or
        /// bottom edge.
        /// </summary>
        public bool FullScroll(FocusSearchDirection d) => true;
        public event EventHandler<ScrollChangeEventArgs> ScrollChange;
    }
    public class ScrollChangeEventArgs : EventArgs { }
    public class HorizontalScrollView : FrameLayout { public HorizontalScrollView(Context context) : base(context) { } public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class GridLayout : ViewGroup { public GridLayout(Context context) : base(context) { } public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { } public int ColumnCount { get; set; } public int RowCount { get; set; } }
    public class TableLayout : LinearLayout { public TableLayout(Context context) : base(context) { } public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class TableRow : LinearLayout { public TableRow(Context context) : base(context) { } public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { } }
    public class Space : View { public Space(Context context) : base(context) { } public Space(Context context, IAttributeSet attrs) : base(context, attrs) { } }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
        protected TextView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        string _text = "";
        public virtual string Text
        {
            get => _text;
            set
            {
                var old = _text; var v = value ?? "";
                // As Android's setText: each filter may replace the whole new text (null keeps it).
                foreach (var f in _filters) v = f.FilterFormatted(new Java.Lang.String(v), 0, v.Length, new SpannableString(""), 0, 0)?.ToString() ?? v;
                // When the new text equals the old one, no event is raised here. Android's setText
                // still notifies its listeners in that case.
                if (old == v) { _text = v; return; }
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(old), 0, old.Length, v.Length));
                _text = v;
                TextChanged?.Invoke(this, new TextChangedEventArgs(new Java.Lang.String(v), 0, old.Length, v.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(v)));
            }
        }
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(Text); set => Text = value?.ToString(); }
        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(int resId) => Text = Context.GetString(resId);
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
        public void SetText(char[] text, int start, int len) => Text = new string(text, start, len);
        public IEditable EditableText => new Editable(Text);
        public int SelectionStart { get; protected set; }
        public int SelectionEnd { get; protected set; }
        public string Hint { get; set; }
        public void SetHint(string hint) => Hint = hint;
        public Android.Text.Util.MatchOptions AutoLinkMask { get; set; }
        public int TotalPaddingLeft => PaddingLeft;
        public int TotalPaddingTop => PaddingTop;
        public Android.Text.Layout Layout => new Android.Text.Layout(Text);
        public Java.Lang.ICharSequence HintFormatted { get => new Java.Lang.String(Hint ?? ""); set => Hint = value?.ToString(); }
        public void SetHint(int resId) => Hint = Context.GetString(resId);
        public int CurrentTextColor { get; private set; }
        public Android.Content.Res.ColorStateList TextColors { get; private set; }
        public void SetTextColor(Color color) { CurrentTextColor = color; }
        public void SetTextColor(Android.Content.Res.ColorStateList colors) { TextColors = colors; CurrentTextColor = colors?.DefaultColor ?? 0; }
        public void SetHintTextColor(Color color) { }
        public void SetLinkTextColor(Color color) { }
        public float TextSize { get; set; } = 14;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public int TextAppearance { get; private set; }
        public void SetTextAppearance(int resId) => TextAppearance = resId;
        public void SetTextAppearance(Context context, int resId) => TextAppearance = resId;
        public Typeface Typeface { get; set; }
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public void SetMaxLines(int n) => MaxLines = n;
        public void SetMinLines(int n) { }
        public void SetLines(int n) { }
        public void SetSingleLine() => MaxLines = 1;
        public void SetSingleLine(bool single) => MaxLines = single ? 1 : int.MaxValue;
        public void SetHorizontallyScrolling(bool b) { }
        /// <summary>
        /// Counts '\n'-separated lines with no wrapping, so empty text gives 1. Android reports the
        /// laid-out line count, which is 0 before layout.
        /// </summary>
        public int LineCount => Text.Split('\n').Length;
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public bool LinksClickable { get; set; }
        public bool AllCaps { get; set; }
        public void SetAllCaps(bool b) => AllCaps = b;
        public float LineSpacingExtra { get; set; }
        public void SetLineSpacing(float add, float mult) => LineSpacingExtra = add;
        public void SetCompoundDrawablesWithIntrinsicBounds(int l, int t, int r, int b) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable l, Drawable t, Drawable r, Drawable b) { }
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int s, int t, int e, int b) { }
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable s, Drawable t, Drawable e, Drawable b) { }
        public void SetCompoundDrawables(Drawable l, Drawable t, Drawable r, Drawable b) { }
        public int CompoundDrawablePadding { get; set; }
        /// <summary>
        /// Always four nulls, whatever was set, unlike Android, which returns the drawables set on
        /// the view.
        /// </summary>
        public Drawable[] GetCompoundDrawables() => new Drawable[4];
        public IInputFilter[] GetFilters() => _filters;
        IInputFilter[] _filters = new IInputFilter[0];
        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];
        public string Error { get; set; }
        public void SetError(string error, Drawable icon) => Error = error;
        /// <summary>
        /// Watchers added here are kept but never called when Text changes. Only the three events
        /// are raised, unlike Android, which calls each ITextWatcher.
        /// </summary>
        public void AddTextChangedListener(ITextWatcher watcher) { _watchers.Add(watcher); }
        public void RemoveTextChangedListener(ITextWatcher watcher) { _watchers.Remove(watcher); }
        readonly List<ITextWatcher> _watchers = new();
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;
        public void SetOnEditorActionListener(IOnEditorActionListener l) => _editorListener = l;
        IOnEditorActionListener _editorListener;
        /// <summary>The host (or a test) presses the keyboard's action key.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction action)
        {
            if (_editorListener?.OnEditorAction(this, action, null) == true) return true;
            var e = new EditorActionEventArgs(false, action, null); EditorAction?.Invoke(this, e); return e.Handled;
        }
        public interface IOnEditorActionListener : IJavaObject { bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, KeyEvent e); }
        public enum BufferType { Normal, Spannable, Editable }
        public class EditorActionEventArgs : EventArgs { public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; } public bool Handled { get; set; } public Android.Views.InputMethods.ImeAction ActionId { get; } public KeyEvent Event { get; } }
    }
    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context c) : base(c) { }
        public AbsoluteLayout(Context c, IAttributeSet a) : base(c, a) { }
        public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int w, int h, int x, int y) : base(w, h) { X = x; Y = y; } public int X { get; set; } public int Y { get; set; } }
    }
    [Flags] public enum PaintFlags { UnderlineText = 8, StrikeThruText = 16, AntiAlias = 1 }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { Focusable = true; }
        protected EditText(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public void SetSelection(int index) { SelectionStart = SelectionEnd = index; }
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
        public void SelectAll() { SelectionStart = 0; SelectionEnd = Text.Length; }
    }
    public class AutoCompleteTextView : EditText { public AutoCompleteTextView(Context c) : base(c) { } public AutoCompleteTextView(Context c, IAttributeSet a) : base(c, a) { } }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { Clickable = true; }
        protected Button(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public abstract class CompoundButton : Button
    {
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        protected CompoundButton(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        bool _checked;
        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                _listener?.OnCheckedChanged(this, value);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public void Toggle() => Checked = !Checked;
        internal override void OnClickRaised() => Toggle();
        public Android.Content.Res.ColorStateList ButtonTintList { get; set; }
        public void SetButtonDrawable(int resId) { }
        IOnCheckedChangeListener _listener;
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener l) => _listener = l;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; } public bool IsChecked { get; } }
        public interface IOnCheckedChangeListener : IJavaObject { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }
    }
    public class CheckBox : CompoundButton { public CheckBox(Context c) : base(c) { } public CheckBox(Context c, IAttributeSet a) : base(c, a) { } }
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context c) : base(c) { }
        public RadioButton(Context c, IAttributeSet a) : base(c, a) { }
        internal override void OnClickRaised() { if (!Checked) Checked = true; }
    }
    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context c) : base(c) { }
        public ToggleButton(Context c, IAttributeSet a) : base(c, a) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }
    public class Switch : CompoundButton
    {
        public Switch(Context c) : base(c) { }
        public Switch(Context c, IAttributeSet a) : base(c, a) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
        public Android.Content.Res.ColorStateList TrackTintList { get; set; }
        public Android.Content.Res.ColorStateList ThumbTintList { get; set; }
        public PorterDuff.Mode TrackTintMode { get; set; }
        public bool ShowText { get; set; }
        public Drawable ThumbDrawable { get; set; }
        public Drawable TrackDrawable { get; set; }
    }

    /// <summary>Keeps one checked RadioButton among its children.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context c) : base(c) { }
        public RadioGroup(Context c, IAttributeSet a) : base(c, a) { }
        public int CheckedRadioButtonId { get; private set; } = -1;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public override void OnViewAdded(View child)
        {
            if (child.Id == -1) child.Id = GenerateViewId();
            if (child is RadioButton rb) rb.CheckedChange += (s, e) => { if (e.IsChecked) Check(rb.Id); };
        }
        public void Check(int id)
        {
            if (id == CheckedRadioButtonId) return;
            CheckedRadioButtonId = id;
            for (int i = 0; i < ChildCount; i++) if (GetChildAt(i) is RadioButton b) b.Checked = b.Id == id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }
        public void ClearCheck() => Check(-1);
        public class CheckedChangeEventArgs : EventArgs { public CheckedChangeEventArgs(int id) { CheckedId = id; } public int CheckedId { get; } }
    }


    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs) { }
        protected ImageView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public int ImageResource { get; private set; }
        public Drawable Drawable { get; private set; }
        public Bitmap ImageBitmap { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = resId == 0 ? null : new Drawable { ResourceId = resId }; }
        public virtual void SetImageDrawable(Drawable d) { Drawable = d; }
        public void SetImageBitmap(Bitmap b) { ImageBitmap = b; Drawable = b == null ? null : new BitmapDrawable(b); }
        public void SetImageURI(Android.Net.Uri uri) { ImageUri = uri; }
        public Android.Net.Uri ImageUri { get; private set; }
        ScaleType _scaleType = ScaleType.FitCenter;
        public void SetScaleType(ScaleType t) => _scaleType = t;
        public ScaleType GetScaleType() => _scaleType;
        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string _n; ScaleType(string n) { _n = n; }
            public static readonly ScaleType Center = new("CENTER"), CenterCrop = new("CENTER_CROP"), CenterInside = new("CENTER_INSIDE"), FitCenter = new("FIT_CENTER"), FitEnd = new("FIT_END"), FitStart = new("FIT_START"), FitXy = new("FIT_XY"), Matrix = new("MATRIX");
            public override string ToString() => _n;
        }
        public void SetColorFilter(Color c) { }
        public void SetColorFilter(Color c, PorterDuff.Mode m) { }
        public void ClearColorFilter() { }
        public Android.Content.Res.ColorStateList ImageTintList { get; set; }
        public bool AdjustViewBounds { get; set; }
        public int ImageAlpha { get; set; } = 255;
    }
    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { Clickable = true; }
        protected ImageButton(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        protected ProgressBar(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        int _progress;
        public virtual int Progress { get => _progress; set { var v = Math.Max(Min, Math.Min(Max, value)); if (v == _progress) return; _progress = v; OnProgressSet(v); } }
        internal virtual void OnProgressSet(int v) { }
        /// <summary>
        /// Lowering Max does not pull Progress down here, unlike Android, which clamps the current
        /// progress to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;
        public int Min { get; set; }
        public int SecondaryProgress { get; set; }
        public bool Indeterminate { get; set; }
        public void SetProgress(int progress, bool animate) => Progress = progress;
        public Drawable ProgressDrawable { get; set; }
        public Drawable IndeterminateDrawable { get; set; }
        public Android.Content.Res.ColorStateList ProgressTintList { get; set; }
        public Android.Content.Res.ColorStateList ProgressBackgroundTintList { get; set; }
        public Android.Content.Res.ColorStateList IndeterminateTintList { get; set; }
        public void IncrementProgressBy(int d) => Progress += d;
    }
    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context c) : base(c) { }
        protected AbsSeekBar(Context c, IAttributeSet a) : base(c, a) { }
        public Drawable Thumb { get; set; }
        public int ThumbOffset { get; set; }
        public Android.Content.Res.ColorStateList ThumbTintList { get; set; }
    }
    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context c) : base(c) { }
        public SeekBar(Context c, IAttributeSet a) : base(c, a) { }
        public SeekBar(Context c, IAttributeSet a, int s) : base(c, a) { }
        internal override void OnProgressSet(int v) { _listener?.OnProgressChanged(this, v, _fromUser); ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, v, _fromUser)); }
        bool _fromUser;
        IOnSeekBarChangeListener _listener;
        public void SetOnSeekBarChangeListener(IOnSeekBarChangeListener l) => _listener = l;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;
        /// <summary>The user drags the thumb to a value (raised by the host or a test).</summary>
        public void UserSeek(int progress)
        {
            _listener?.OnStartTrackingTouch(this); StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            _fromUser = true; try { Progress = progress; } finally { _fromUser = false; }
            _listener?.OnStopTrackingTouch(this); StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }
        public interface IOnSeekBarChangeListener : IJavaObject { void OnProgressChanged(SeekBar seekBar, int progress, bool fromUser); void OnStartTrackingTouch(SeekBar seekBar); void OnStopTrackingTouch(SeekBar seekBar); }
        public class ProgressChangedEventArgs : EventArgs { public ProgressChangedEventArgs(SeekBar s, int p, bool f) { SeekBar = s; Progress = p; FromUser = f; } public SeekBar SeekBar { get; } public int Progress { get; } public bool FromUser { get; } }
        public class StartTrackingTouchEventArgs : EventArgs { public StartTrackingTouchEventArgs(SeekBar s) { SeekBar = s; } public SeekBar SeekBar { get; } }
        public class StopTrackingTouchEventArgs : EventArgs { public StopTrackingTouchEventArgs(SeekBar s) { SeekBar = s; } public SeekBar SeekBar { get; } }
    }
    public class RatingBar : AbsSeekBar { public RatingBar(Context c) : base(c) { } public RatingBar(Context c, IAttributeSet a) : base(c, a) { } public float Rating { get; set; } public int NumStars { get; set; } public float StepSize { get; set; } public bool IsIndicator { get; set; } public event EventHandler<RatingBarChangeEventArgs> RatingBarChange; public class RatingBarChangeEventArgs : EventArgs { public float Rating { get; set; } public bool FromUser { get; set; } } }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }
    public interface IListAdapter : IAdapter { }
    public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }
    public interface IFilterable : IJavaObject { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr h, JniHandleOwnership t) : base(h, t) { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual bool IsEnabled(int position) => true;
        public event EventHandler DataSetChanged;
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
        public void NotifyDataSetInvalidated() => NotifyDataSetChanged();
    }
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    public class ArrayAdapter : BaseAdapter, IFilterable
    {
        protected readonly List<object> Items;
        readonly Context _context; readonly int _resource;
        public ArrayAdapter(Context context, int resource) : this(context, resource, new List<object>()) { }
        public ArrayAdapter(Context context, int resource, System.Collections.IList objects) { _context = context; _resource = resource; Items = objects.Cast<object>().ToList(); }
        public Context Context => _context;
        public override int Count => Items.Count;
        public override Java.Lang.Object GetItem(int position) => Items[position] as Java.Lang.Object ?? new Java.Lang.String(Items[position]?.ToString());
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = convertView ?? (_resource != 0 ? LayoutInflater.From(_context).Inflate(_resource, parent, false) : new TextView(_context));
            // A row that is not a TextView is returned untouched here, unlike Android's
            // ArrayAdapter, which throws when it cannot find a TextView.
            if (v is TextView tv) tv.Text = Items[position]?.ToString();
            return v;
        }
        public void SetDropDownViewResource(int resource) { }
        public void Clear() { Items.Clear(); NotifyDataSetChanged(); }
        public void Add(Java.Lang.Object o) { Items.Add(o); NotifyDataSetChanged(); }
        public int GetPosition(Java.Lang.Object o) => Items.IndexOf(o);
    }
    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, objects.ToList()) { }
        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, objects.ToList()) { }
        /// <summary>
        /// textViewResourceId is ignored here. Android fills the TextView with that id inside the
        /// row.
        /// </summary>
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, objects.ToList()) { }
        public void Add(T item) { Items.Add(item); NotifyDataSetChanged(); }
        public void AddAll(System.Collections.ICollection items) { Items.AddRange(items.Cast<object>()); NotifyDataSetChanged(); }
        public new T GetItem(int position) => (T)Items[position];
        public int GetPosition(T item) => Items.IndexOf(item);
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context c) : base(c) { }
        protected AdapterView(Context c, IAttributeSet a) : base(c, a) { }
        public const int InvalidPosition = -1;
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        internal void RaiseItemSelected(int position, View view) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, position));
        /// <summary>The user taps an item (raised by the host or a test).</summary>
        public bool PerformItemClick(View view, int position, long id) { ItemClick?.Invoke(this, new ItemClickEventArgs(this, view, position, id)); return ItemClick != null; }
        public interface IOnItemSelectedListener : IJavaObject { void OnItemSelected(AdapterView parent, View view, int position, long id); void OnNothingSelected(AdapterView parent); }
        public interface IOnItemClickListener : IJavaObject { void OnItemClick(AdapterView parent, View view, int position, long id); }
        public class ItemClickEventArgs : EventArgs { public ItemClickEventArgs(AdapterView p, View v, int pos, long id) { Parent = p; View = v; Position = pos; Id = id; } public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; } }
        public class ItemSelectedEventArgs : EventArgs { public ItemSelectedEventArgs(AdapterView p, View v, int pos, long id) { Parent = p; View = v; Position = pos; Id = id; } public AdapterView Parent { get; } public View View { get; } public int Position { get; } public long Id { get; } }
        public class NothingSelectedEventArgs : EventArgs { }
        public class ItemLongClickEventArgs : EventArgs { public bool Handled { get; set; } public int Position { get; set; } }
    }
    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context c) : base(c) { }
        protected AdapterView(Context c, IAttributeSet a) : base(c, a) { }
        T _adapter;
        public virtual T Adapter { get => _adapter; set { _adapter = value; OnAdapterSet(); } }
        internal virtual void OnAdapterSet() { }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(Context c) : base(c) { }
        protected AbsListView(Context c, IAttributeSet a) : base(c, a) { }
        public ChoiceMode ChoiceMode { get; set; }
        BaseAdapter _observed;
        /// <summary>Rows: every item of the adapter is made into a child view when it is set or notified (nothing is measured).</summary>
        internal override void OnAdapterSet()
        {
            if (_observed != null) _observed.DataSetChanged -= OnDataSetChanged;
            _observed = Adapter as BaseAdapter;
            if (_observed != null) _observed.DataSetChanged += OnDataSetChanged;
            OnDataSetChanged(this, EventArgs.Empty);
        }
        void OnDataSetChanged(object sender, EventArgs e)
        {
            RemoveAllViews();
            for (int i = 0; i < (Adapter?.Count ?? 0); i++)
            {
                var v = Adapter.GetView(i, null, this);
                if (v == null) continue;
                (v.Parent as ViewGroup)?.RemoveView(v);
                AddView(v);
            }
        }
        public void SmoothScrollToPosition(int p) { }
        public event EventHandler<ScrollEventArgs> Scroll;
        public class ScrollEventArgs : EventArgs { }
    }
    public class ListView : AbsListView
    {
        public ListView(Context c) : base(c) { }
        public ListView(Context c, IAttributeSet a) : base(c, a) { }
        public Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
        public void AddHeaderView(View v) { }
        public void AddFooterView(View v) { }
        public void SetSelection(int p) { }
    }
    public class GridView : AbsListView
    {
        public GridView(Context c) : base(c) { }
        public GridView(Context c, IAttributeSet a) : base(c, a) { }
        public GridView(Context c, IAttributeSet a, int s) : base(c, a) { }
        public int NumColumns { get; set; }
        public void SetNumColumns(int n) => NumColumns = n;
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context c) : base(c) { }
        public Spinner(Context c, IAttributeSet a) : base(c, a) { }
        public Spinner(Context c, IAttributeSet a, int s) : base(c, a) { }
        public int SelectedItemPosition { get; private set; } = InvalidPosition;
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && Adapter != null && SelectedItemPosition < Adapter.Count ? Adapter.GetItem(SelectedItemPosition) : null;
        /// <summary>
        /// Gives the position, not the adapter's GetItemId, unlike Android.
        /// </summary>
        public long SelectedItemId => SelectedItemPosition;
        public void SetSelection(int position) { if (position == SelectedItemPosition) return; SelectedItemPosition = position; RaiseItemSelected(position, null); }
        public void SetSelection(int position, bool animate) => SetSelection(position);
        /// <summary>
        /// Selects the first item and raises ItemSelected as soon as the adapter is set. Android
        /// reports this selection later, after layout.
        /// </summary>
        internal override void OnAdapterSet() { if (Adapter != null && Adapter.Count > 0 && SelectedItemPosition < 0) SetSelection(0); }
        public IOnItemSelectedListener OnItemSelectedListener { get; set; }
        public int DropDownWidth { get; set; }
        public void SetPopupBackgroundResource(int id) { }
    }

    public class SearchView : LinearLayout
    {
        public SearchView(Context c) : base(c) { }
        public SearchView(Context c, IAttributeSet a) : base(c, a) { }
        public string Query { get; private set; } = "";
        public string QueryHint { get; set; }
        public bool Iconified { get; set; } = true;
        public bool IconifiedByDefault { get; set; }
        public bool SubmitButtonEnabled { get; set; }
        public int MaxWidth { get; set; }
        public void SetIconifiedByDefault(bool b) => IconifiedByDefault = b;
        public void SetQuery(string q, bool submit)
        {
            Query = q ?? "";
            var e = new QueryTextChangeEventArgs(false, Query); QueryTextChange?.Invoke(this, e);
            if (submit) QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, Query));
        }
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler<CloseEventArgs> Close;
        public class QueryTextChangeEventArgs : EventArgs { public QueryTextChangeEventArgs(bool h, string t) { Handled = h; NewText = t; } public bool Handled { get; set; } public string NewText { get; } }
        public class QueryTextSubmitEventArgs : EventArgs { public QueryTextSubmitEventArgs(bool h, string q) { Handled = h; Query = q; } public bool Handled { get; set; } public string Query { get; } public string NewText => Query; }
        public class CloseEventArgs : EventArgs { public bool Handled { get; set; } }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context c) : base(c) { }
        public TimePicker(Context c, IAttributeSet a) : base(c, a) { }
        public int Hour { get; set; }
        public int Minute { get; set; }
        public Java.Lang.Integer CurrentHour { get => new Java.Lang.Integer(Hour); set => Hour = value.IntValue(); }
        public Java.Lang.Integer CurrentMinute { get => new Java.Lang.Integer(Minute); set => Minute = value.IntValue(); }
        public void SetIs24HourView(Java.Lang.Boolean b) { }
        public event EventHandler<TimeChangedEventArgs> TimeChanged;
        public class TimeChangedEventArgs : EventArgs { public int HourOfDay { get; set; } public int Minute { get; set; } }
    }
    public class DatePicker : FrameLayout { public DatePicker(Context c) : base(c) { } public DatePicker(Context c, IAttributeSet a) : base(c, a) { } }
    public class NumberPicker : LinearLayout
    {
        public NumberPicker(Context c) : base(c) { }
        public NumberPicker(Context c, IAttributeSet a) : base(c, a) { }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        int _value;
        /// <summary>
        /// Any value is kept and ValueChanged is raised, unlike Android, where setting Value clamps
        /// it to MinValue..MaxValue (or wraps it) and does not call the change listener.
        /// </summary>
        public int Value { get => _value; set { var old = _value; _value = value; if (old != value) ValueChanged?.Invoke(this, new ValueChangeEventArgs(old, value)); } }
        public bool WrapSelectorWheel { get; set; }
        public string[] GetDisplayedValues() => _displayed;
        public void SetDisplayedValues(string[] v) => _displayed = v;
        string[] _displayed;
        public event EventHandler<ValueChangeEventArgs> ValueChanged;
        public class ValueChangeEventArgs : EventArgs { public ValueChangeEventArgs(int o, int n) { OldVal = o; NewVal = n; } public int OldVal { get; } public int NewVal { get; } }
    }

    public class VideoView : FrameLayout { public VideoView(Context c) : base(c) { } public VideoView(Context c, IAttributeSet a) : base(c, a) { } public void SetVideoURI(Android.Net.Uri u) { } public void Start() { } public void StopPlayback() { } }
    public class ViewFlipper : FrameLayout { public ViewFlipper(Context c) : base(c) { } public ViewFlipper(Context c, IAttributeSet a) : base(c, a) { } public int DisplayedChild { get; set; } }
    public class PopupMenu : Java.Lang.Object
    {
        public PopupMenu(Context c, View anchor) { MenuInflater = new MenuInflater(c); }
        public IMenu Menu { get; } = new Android.Views.Menu();
        public MenuInflater MenuInflater { get; }
        public void Show() { }
        public void Dismiss() { }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public class MenuItemClickEventArgs : EventArgs { public IMenuItem Item { get; set; } public bool Handled { get; set; } }
    }
    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(View content, int w, int h) { ContentView = content; }
        public PopupWindow(View content, int w, int h, bool focusable) { ContentView = content; }
        public View ContentView { get; set; }
        public bool IsShowing { get; private set; }
        public bool OutsideTouchable { get; set; }
        public bool Focusable { get; set; }
        public void ShowAsDropDown(View anchor) => IsShowing = true;
        public void ShowAsDropDown(View anchor, int x, int y) => IsShowing = true;
        public void ShowAtLocation(View parent, GravityFlags g, int x, int y) => IsShowing = true;
        /// <summary>
        /// Closes without raising DismissEvent, unlike Android, which calls the dismiss listener.
        /// </summary>
        public void Dismiss() => IsShowing = false;
        public void SetBackgroundDrawable(Drawable d) { }
        public event EventHandler DismissEvent;
    }
}

namespace Android.Webkit
{
    public class WebView : Android.Widget.FrameLayout
    {
        public WebView(Context c) : base(c) { }
        public WebView(Context c, IAttributeSet a) : base(c, a) { }
        public string Url { get; private set; }
        public WebSettings Settings { get; } = new WebSettings();
        public void LoadUrl(string url) => Url = url;
        public void LoadData(string data, string mime, string enc) { }
        public void LoadDataWithBaseURL(string baseUrl, string data, string mime, string enc, string history) { }
        public void SetWebViewClient(WebViewClient c) { }
        public void SetWebChromeClient(WebChromeClient c) { }
        /// <summary>
        /// Always false, since nothing is loaded or kept in history. Android reports the page
        /// history.
        /// </summary>
        public bool CanGoBack() => false;
        public void GoBack() { }
        public void Reload() { }
        public void StopLoading() { }
    }
    public class WebSettings : Java.Lang.Object { public bool JavaScriptEnabled { get; set; } public bool DomStorageEnabled { get; set; } public bool LoadWithOverviewMode { get; set; } public bool UseWideViewPort { get; set; } public bool BuiltInZoomControls { get; set; } public bool DisplayZoomControls { get; set; } }
    public class WebViewClient : Java.Lang.Object { public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false; public virtual void OnPageFinished(WebView view, string url) { } }
    public class WebChromeClient : Java.Lang.Object { }
}
