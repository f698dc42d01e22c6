// Stand-in for the Android host's Android.App activities and dialogs: the host starts an activity for an intent
// and runs OnCreate, OnStart, OnResume (then the options menu); starting another pauses and stops it, Finish
// runs OnPause, OnStop, OnDestroy and resumes the one below. An intent for another app (no component: a picker,
// a share or settings screen) is kept as Outside until the host answers it with an activity result. Dialogs keep
// their texts and buttons; a button is pressed by the host or a test (PerformClick on GetButton).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public string ParentActivity { get; set; }
        public bool ExcludeFromRecents { get; set; }
        public string TaskAffinity { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    [Flags] public enum PopBackStackFlags { None = 0, Inclusive = 1 }

    public class Activity : ContextThemeWrapper
    {
        /// <summary>
        /// The content frame itself serves as the DecorView here, with no action bar or decor
        /// around it, unlike Android.
        /// </summary>
        public Activity() { Window = new Window { DecorView = _content = new FrameLayout(this) { Id = Android.Resource.Id.Content } }; FragmentManagerInternal = new Android.Support.V4.App.FragmentManager(this, null); }
        protected Activity(IntPtr handle, JniHandleOwnership transfer) : this() { }
        readonly FrameLayout _content;
        internal readonly Android.Support.V4.App.FragmentManager FragmentManagerInternal;
        public Intent Intent { get; set; }
        public Window Window { get; }
        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);
        public override Context ApplicationContext => Application.Context;
        public Application Application => Application.Context as Application;
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public View CurrentFocus => _content.FindFocus();
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public bool IsResumed { get; internal set; }
        internal bool IsStarted;
        public string Title { get; set; }
        public ComponentName CallingActivity { get; internal set; }
        public Activity Parent => null;
        public ScreenOrientation RequestedOrientation { get; set; }
        public IMenu OptionsMenu { get; private set; }
        internal Activity Caller; internal Android.Support.V4.App.Fragment CallerFragment; internal int RequestCode = -1;
        Result _resultCode = Result.Canceled; Intent _resultData;

        public void SetContentView(int layoutResId) { _content.RemoveAllViews(); LayoutInflater.From(this).Inflate(layoutResId, _content, true); }
        public void SetContentView(View view) { _content.RemoveAllViews(); _content.AddView(view); }
        public T FindViewById<T>(int id) where T : View => _content.FindViewById<T>(id);
        public View FindViewById(int id) => _content.FindViewById(id);
        public void SetTitle(int resId) => Title = GetString(resId);
        public void RunOnUiThread(Action action) { if (Looper.MainLooper.IsCurrentThread) action(); else new Handler(Looper.MainLooper).Post(action); }
        public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);
        public void SetResult(Result resultCode) => _resultCode = resultCode;
        public void SetResult(Result resultCode, Intent data) { _resultCode = resultCode; _resultData = data; }
        public virtual void Finish() => ActivityHost.Finish(this);
        public void FinishAffinity() => ActivityHost.FinishAll();
        /// <summary>
        /// Does nothing in this stub, while Android destroys the activity and creates it again.
        /// </summary>
        public void Recreate() { }
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode, null);
        public void StartActivityForResult(Type type, int requestCode) => StartActivityForResult(new Intent(this, type), requestCode);
        public void OverridePendingTransition(int enter, int exit) { }
        /// <summary>
        /// No permission dialog is shown: the current check results are posted back at once, while
        /// Android asks the user first.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => CheckSelfPermission(p)).ToArray()));
        /// <summary>
        /// Always false in this stub, while Android can return true after the user has denied a
        /// permission.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        public virtual void InvalidateOptionsMenu() { if (IsResumed) CreateOptionsMenu(); }
        public virtual void OnBackPressed() { if (!FragmentManagerInternal.PopBackStackImmediate()) Finish(); }
        /// <summary>
        /// Does nothing in this stub. Android moves the task to the back.
        /// </summary>
        public void MoveTaskToBack(bool nonRoot) { }
        public virtual Android.Support.V4.App.FragmentManager FragmentManager => FragmentManagerInternal;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory(TrimMemory level) { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnAttachedToWindow() { }
        public virtual bool DispatchTouchEvent(MotionEvent ev) => _content.DispatchTouchEvent(ev);
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        /// <summary>The host (or a test) selects an options menu item: the activity, then its fragments.</summary>
        public bool SelectOptionsItem(IMenuItem item)
        {
            if (item is MenuItem mi && mi.ClickListener?.OnMenuItemClick(item) == true) return true;
            if (OnOptionsItemSelected(item)) return true;
            return FragmentManagerInternal.DispatchOptionsItemSelected(item);
        }

        internal void CreateOptionsMenu()
        {
            var menu = new Menu();
            OnCreateOptionsMenu(menu);
            FragmentManagerInternal.DispatchCreateOptionsMenu(menu, MenuInflater);
            OnPrepareOptionsMenu(menu);
            OptionsMenu = menu;
        }

        internal void PerformCreate(Bundle state) { OnCreate(state); }
        internal void PerformStart() { IsStarted = true; OnStart(); FragmentManagerInternal.DispatchState(FragState.Started); }
        internal void PerformResume() { OnResume(); IsResumed = true; FragmentManagerInternal.DispatchState(FragState.Resumed); OnPostResume(); CreateOptionsMenu(); }
        internal void PerformPause() { FragmentManagerInternal.DispatchState(FragState.Started); IsResumed = false; OnPause(); }
        internal void PerformStop() { FragmentManagerInternal.DispatchState(FragState.Created); IsStarted = false; OnStop(); }
        internal void PerformRestart() => OnRestart();
        internal void PerformDestroy() { FragmentManagerInternal.DispatchState(FragState.None); OnDestroy(); IsDestroyed = true; }
        internal void PerformNewIntent(Intent i) { Intent = i; OnNewIntent(i); }
        internal void MarkFinishing() => IsFinishing = true;
        internal void DeliverResultTo() { if (RequestCode >= 0) DeliverResult(Caller, CallerFragment, RequestCode, _resultCode, _resultData); }
        internal static void DeliverResult(Activity caller, Android.Support.V4.App.Fragment fragment, int requestCode, Result resultCode, Intent data)
        {
            if (fragment != null) fragment.DeliverResult(requestCode, resultCode, data);
            else caller?.OnActivityResult(requestCode, resultCode, data);
        }
    }

    public enum FragState { None = 0, Created = 1, Started = 2, Resumed = 3 }

    /// <summary>The activity stack of the host.</summary>
    public static class ActivityHost
    {
        static readonly List<Activity> Stack = new();
        public static Activity Current { get { lock (Stack) return Stack.LastOrDefault(); } }
        public static IReadOnlyList<Activity> Activities { get { lock (Stack) return Stack.ToList(); } }
        /// <summary>Finish's callbacks come through the main looper after what is queued already, as Android's do: an activity
        /// started just before (a cleared task's new root) takes effect first, so the finish then resumes nothing below.</summary>
        static void OnMain(Action a) => new Handler(Looper.MainLooper).Post(a);

        internal static void Start(Context from, Intent intent, int requestCode, Bundle options)
        {
            var type = intent.Component?.Type ?? Host.FindType(intent.Component?.ClassName);
            var forwarder = from as Android.Support.V4.App.Fragment.ResultForwarder;
            var caller = from as Activity ?? forwarder?.Fragment.Activity;
            if (type == null && intent.Component == null)
            {
                lock (Stack) { Outside = intent; _outsideCaller = (caller, forwarder?.Fragment, requestCode); }
                return;
            }
            if (type == null) throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
            new Handler(Looper.MainLooper).Post(() =>
            {
                Activity prev; lock (Stack) prev = Stack.LastOrDefault();
                if (intent.Flags.HasFlag(ActivityFlags.ClearTop) || intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    Activity existing; lock (Stack) existing = Stack.LastOrDefault(a => a.GetType() == type);
                    // With ClearTop alone, the existing activity gets OnNewIntent here. Android,
                    // in standard launch mode without SingleTop, destroys and recreates it
                    // instead.
                    if (existing != null && (existing == prev || intent.Flags.HasFlag(ActivityFlags.ClearTop)))
                    {
                        List<Activity> above; lock (Stack) above = Stack.Skip(Stack.IndexOf(existing) + 1).ToList();
                        foreach (var a in Enumerable.Reverse(above)) Destroy(a);
                        existing.PerformNewIntent(intent);
                        if (!existing.IsResumed) { if (!existing.IsStarted) { existing.PerformRestart(); existing.PerformStart(); } existing.PerformResume(); }
                        return;
                    }
                }
                if (intent.Flags.HasFlag(ActivityFlags.ClearTask)) { List<Activity> all; lock (Stack) all = Stack.ToList(); foreach (var a in Enumerable.Reverse(all)) Destroy(a); prev = null; }
                prev?.PerformPause();
                var act = (Activity)Activator.CreateInstance(type, true);
                act.Intent = intent;
                act.Caller = caller; act.CallerFragment = forwarder?.Fragment; act.RequestCode = requestCode;
                lock (Stack) Stack.Add(act);
                act.PerformCreate(null);
                if (act.IsFinishing) { Remove(act); act.PerformDestroy(); prev?.PerformResume(); return; }
                act.PerformStart();
                act.PerformResume();
                if (prev != null && !prev.IsFinishing) prev.PerformStop();
                if (prev != null && prev.GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().Any(a => a.NoHistory)) Destroy(prev);
            });
        }

        /// <summary>The intent the app last sent to another app (a picker, a share or settings screen), until answered.</summary>
        public static Intent Outside { get; private set; }
        static (Activity act, Android.Support.V4.App.Fragment frag, int code) _outsideCaller;
        /// <summary>The other app answers (the user picks something or goes back): the caller gets its activity result.</summary>
        public static void AnswerOutside(Result result, Intent data)
        {
            (Activity act, Android.Support.V4.App.Fragment frag, int code) c;
            lock (Stack) { if (Outside == null) return; Outside = null; c = _outsideCaller; }
            if (c.code >= 0) Activity.DeliverResult(c.act, c.frag, c.code, result, data);
        }

        static void Remove(Activity a) { lock (Stack) Stack.Remove(a); }
        static void Destroy(Activity a)
        {
            if (a.IsDestroyed) return;
            a.MarkFinishing();
            if (a.IsResumed) a.PerformPause();
            if (a.IsStarted) a.PerformStop();
            Remove(a);
            a.PerformDestroy();
        }

        internal static void Finish(Activity a)
        {
            a.MarkFinishing();
            OnMain(() =>
            {
                bool top; lock (Stack) top = Stack.LastOrDefault() == a;
                if (!Stack.Contains(a) || a.IsDestroyed) return;
                if (a.IsResumed) a.PerformPause();
                Activity below = null;
                if (top) { lock (Stack) below = Stack.Count > 1 ? Stack[Stack.Count - 2] : null; }
                a.DeliverResultTo();
                if (below != null) { if (!below.IsStarted) { below.PerformRestart(); below.PerformStart(); } below.PerformResume(); }
                if (a.IsStarted) a.PerformStop();
                Remove(a);
                a.PerformDestroy();
            });
        }

        internal static void EndAll() { List<Activity> all; lock (Stack) { all = Stack.ToList(); Outside = null; } foreach (var a in Enumerable.Reverse(all)) Destroy(a); }
        internal static void FinishAll() { List<Activity> all; lock (Stack) all = Stack.ToList(); foreach (var a in Enumerable.Reverse(all)) Finish(a); }
    }


    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(Application.Context) { }
        public ContextThemeWrapper(Context baseContext, int themeResId) : base(baseContext) { }
        /// <summary>
        /// The theme is ignored here, as is the theme passed to the constructor, unlike Android,
        /// which applies it.
        /// </summary>
        public void SetTheme(int resId) { }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        protected readonly FrameLayout Content;
        public Dialog(Context context) { Context = context; Content = new FrameLayout(context); Window = new Window { DecorView = Content }; }
        public Dialog(Context context, int theme) : this(context) { }
        protected Dialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) : this(context) { Cancelable = cancelable; _cancelListener = cancelListener; }
        protected Dialog(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { Context = Application.Context; Content = new FrameLayout(Context); Window = new Window { DecorView = Content }; }
        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public bool CanceledOnTouchOutside { get; private set; } = true;
        public Activity OwnerActivity { get; set; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
        public void SetContentView(int layoutResId) { Content.RemoveAllViews(); LayoutInflater.From(Context).Inflate(layoutResId, Content, true); }
        public void SetContentView(View view) { Content.RemoveAllViews(); Content.AddView(view); }
        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);
        public View FindViewById(int id) => Content.FindViewById(id);
        public void SetCancelable(bool c) => Cancelable = c;
        public void SetCanceledOnTouchOutside(bool c) => CanceledOnTouchOutside = c;
        public void SetTitle(string t) => Title = t;
        public void SetTitle(int resId) => Title = Context.GetString(resId);
        public string Title { get; private set; }
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener l) => _dismissListener = l;
        public void SetOnCancelListener(IDialogInterfaceOnCancelListener l) => _cancelListener = l;
        public void SetOnShowListener(IDialogInterfaceOnShowListener l) => _showListener = l;
        IDialogInterfaceOnDismissListener _dismissListener; IDialogInterfaceOnCancelListener _cancelListener; IDialogInterfaceOnShowListener _showListener;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;
        public static readonly List<Dialog> Showing = new();
        public virtual void Show()
        {
            if (IsShowing) return;
            if (!_created) { _created = true; OnCreate(null); }
            IsShowing = true; lock (Showing) Showing.Add(this);
            OnStart();
            _showListener?.OnShow(this); ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        bool _created;
        public void Create() { if (!_created) { _created = true; OnCreate(null); } }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false; lock (Showing) Showing.Remove(this);
            OnStop();
            _dismissListener?.OnDismiss(this); DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Does nothing in this stub, so the dialog stays showing. Android hides its window.
        /// </summary>
        public void Hide() { }
        public virtual void Cancel() { _cancelListener?.OnCancel(this); CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        public virtual void OnBackPressed() { if (Cancelable) Cancel(); }
    }
    public interface IDialogInterfaceOnShowListener : IJavaObject { void OnShow(IDialogInterface dialog); }

    /// <summary>The texts and buttons of an alert; pressing a button runs its handler and dismisses the alert.</summary>
    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        protected AlertDialog(Context context, int theme) : base(context) { }
        public string Message { get; private set; }
        public new string Title { get; private set; }
        public View View { get; private set; }
        readonly Dictionary<DialogButtonType, Button> _buttons = new();
        public void SetMessage(string message) => Message = message;
        public new void SetTitle(string title) => Title = title;
        public void SetView(View view) { View = view; Content.RemoveAllViews(); if (view != null) Content.AddView(view); }
        public void SetIcon(int resId) { }
        public void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => AddButton(which, text, handler, null);
        public void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler) => AddButton((DialogButtonType)which, text, handler, null);
        public void SetButton(DialogButtonType which, string text, IDialogInterfaceOnClickListener listener) => AddButton(which, text, null, listener);
        internal void AddButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler, IDialogInterfaceOnClickListener listener)
        {
            var b = new Button(Context) { Text = text };
            b.Click += (s, e) => { handler?.Invoke(this, new DialogClickEventArgs((int)which)); listener?.OnClick(this, (int)which); Dismiss(); };
            _buttons[which] = b;
        }
        public Button GetButton(int whichButton) => _buttons.TryGetValue((DialogButtonType)whichButton, out var b) ? b : null;
        public Button GetButton(DialogButtonType whichButton) => GetButton((int)whichButton);
        public ListView ListView { get; internal set; }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _d;
            public Builder(Context context) { _d = new AlertDialog(context); Context = context; }
            public Builder(Context context, int theme) : this(context) { }
            public Context Context { get; }
            public Builder SetTitle(string title) { _d.SetTitle(title); return this; }
            public Builder SetTitle(int resId) { _d.SetTitle(Context.GetString(resId)); return this; }
            public Builder SetMessage(string message) { _d.SetMessage(message); return this; }
            public Builder SetMessage(int resId) { _d.SetMessage(Context.GetString(resId)); return this; }
            public Builder SetMessage(Java.Lang.ICharSequence message) { _d.SetMessage(message?.ToString()); return this; }
            public Builder SetView(View view) { _d.SetView(view); return this; }
            public Builder SetView(int layoutResId) { _d.SetView(LayoutInflater.From(Context).Inflate(layoutResId, null)); return this; }
            public Builder SetIcon(int resId) => this;
            public Builder SetCancelable(bool c) { _d.SetCancelable(c); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> h) { _d.AddButton(DialogButtonType.Positive, text, h, null); return this; }
            public Builder SetPositiveButton(int resId, EventHandler<DialogClickEventArgs> h) => SetPositiveButton(Context.GetString(resId), h);
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener l) { _d.AddButton(DialogButtonType.Positive, text, null, l); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> h) { _d.AddButton(DialogButtonType.Negative, text, h, null); return this; }
            public Builder SetNegativeButton(int resId, EventHandler<DialogClickEventArgs> h) => SetNegativeButton(Context.GetString(resId), h);
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener l) { _d.AddButton(DialogButtonType.Negative, text, null, l); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> h) { _d.AddButton(DialogButtonType.Neutral, text, h, null); return this; }
            public Builder SetNeutralButton(int resId, EventHandler<DialogClickEventArgs> h) => SetNeutralButton(Context.GetString(resId), h);
            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener l) { _d.SetOnDismissListener(l); return this; }
            public Builder SetOnCancelListener(IDialogInterfaceOnCancelListener l) { _d.SetOnCancelListener(l); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> h) { _d.Items = items; _d.ItemHandler = h; return this; }
            /// <summary>
            /// checkedItem is ignored, and picking an item dismisses the dialog. Android keeps a
            /// single-choice dialog open on a pick.
            /// </summary>
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> h) => SetItems(items, h);
            public AlertDialog Create() => _d;
            public AlertDialog Show() { _d.Show(); return _d; }
        }
        public string[] Items { get; private set; }
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        /// <summary>The user picks a list item (raised by the host or a test).</summary>
        public void SelectItem(int which) { ItemHandler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public static ProgressDialog Show(Context c, string title, string message) { var d = new ProgressDialog(c); d.SetTitle(title); d.SetMessage(message); d.Show(); return d; }
        public static ProgressDialog Show(Context c, string title, string message, bool indeterminate) => Show(c, title, message);
    }
    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callback, int hourOfDay, int minute, bool is24HourView) : base(context) { _cb = callback; Hour = hourOfDay; Minute = minute; }
        /// <summary>
        /// SetTime later passes null as the TimePicker to this listener. Android passes the picker
        /// view.
        /// </summary>
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context) { _listener = listener; Hour = hourOfDay; Minute = minute; }
        readonly EventHandler<TimeSetEventArgs> _cb; readonly IOnTimeSetListener _listener;
        public interface IOnTimeSetListener : IJavaObject { void OnTimeSet(TimePicker view, int hourOfDay, int minute); }
        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public void UpdateTime(int hour, int minute) { Hour = hour; Minute = minute; }
        /// <summary>The user sets a time (raised by the host or a test).</summary>
        public void SetTime(int hour, int minute) { Hour = hour; Minute = minute; _cb?.Invoke(this, new TimeSetEventArgs(hour, minute)); _listener?.OnTimeSet(null, hour, minute); Dismiss(); }
        public class TimeSetEventArgs : EventArgs { public TimeSetEventArgs(int h, int m) { HourOfDay = h; Minute = m; } public int HourOfDay { get; } public int Minute { get; } }
    }
    /// <summary>
    /// The callback and the date are dropped, so no date is ever reported, unlike Android's
    /// DatePickerDialog.
    /// </summary>
    public class DatePickerDialog : AlertDialog { public DatePickerDialog(Context c, EventHandler<DateSetEventArgs> cb, int y, int m, int d) : base(c) { } public class DateSetEventArgs : EventArgs { public DateTime Date { get; set; } } }
}

namespace Android
{
    /// <summary>Android's own resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Id { public const int Content = 0x01020002, Home = 0x0102002c, Text1 = 0x01020014, Text2 = 0x01020015, Icon = 0x01020006, Title = 0x01020016, Message = 0x0102000b, Button1 = 0x01020019, Button2 = 0x0102001a, Button3 = 0x0102001b, List = 0x0102000a, Empty = 0x01020004, Summary = 0x01020010, Checkbox = 0x01020001, Edit = 0x01020003, Progress = 0x0102000d, Input = 0x01020009; }
        public static class Layout { public const int SimpleListItem1 = 0x01090003, SimpleSpinnerItem = 0x01090008, SimpleSpinnerDropDownItem = 0x01090009, SimpleListItem2 = 0x01090004, SimpleDropDownItem1Line = 0x0109000a, SelectDialogItem = 0x01090011; }
        public static class Attribute { public const int StateChecked = 0x010100a0, StatePressed = 0x010100a7, StateEnabled = 0x0101009e, StateSelected = 0x010100a1, StateFocused = 0x0101009c, SelectableItemBackground = 0x0101030e, ActionBarSize = 0x010102eb, ColorPrimary = 0x01010433, Text = 0x0101014f, ColorAccent = 0x01010435, TextColorPrimary = 0x01010036, TextColorSecondary = 0x01010038, State_checked = StateChecked; }
        public static class Color { public const int White = 0x0106000b, Black = 0x0106000c, Transparent = 0x0106000d, DarkerGray = 0x01060000; }
        public static class Drawable { public const int IcMenuDelete = 0x0108003c, IcDialogAlert = 0x01080027, IcMenuSearch = 0x01080042, IcDialogInfo = 0x01080028; }
        public static class Style { public const int ThemeDeviceDefaultLightDialog = 0x0103012f, ThemeHoloLightDialog = 0x0103006f, ThemeTranslucentNoTitleBar = 0x0103000f, TextAppearanceMedium = 0x01030042, TextAppearanceSmall = 0x01030044, TextAppearanceLarge = 0x01030040; }
        public static class String { public const int Ok = 0x0104000a, Cancel = 0x01040000, Yes = 0x01040013, No = 0x01040009; }
        public static class Integer { public const int ConfigShortAnimTime = 0x010e0000, ConfigMediumAnimTime = 0x010e0001, ConfigLongAnimTime = 0x010e0002; }
        public static class Anim { public const int FadeIn = 0x010a0000, FadeOut = 0x010a0001, SlideInLeft = 0x010a0002, SlideOutRight = 0x010a0003; }
    }
}
