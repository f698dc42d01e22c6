// Stand-in for the support library's fragments (Android.Support.V4.App): FragmentManager runs transactions and
// the back stack, and moves each fragment through Android's lifecycle (OnAttach, OnCreate, OnCreateView,
// OnViewCreated, OnActivityCreated, OnStart, OnResume, and back down through OnPause, OnStop, OnDestroyView,
// OnDestroy, OnDetach) following its host; a fragment's view goes into its container view.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using PopBackStackFlags = Android.App.PopBackStackFlags;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        public Fragment() { }
        protected Fragment(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        internal int State; // 0 none, 1 created, 2 view, 3 started, 4 resumed
        internal FragmentManager Manager;
        internal FragmentManager Children;
        internal int ContainerId;
        internal bool Removed, Detached, Hidden;

        public Bundle Arguments { get; set; }
        public Activity Activity => Manager?.HostActivity;
        public Context Context => Activity;
        public View View { get; private set; }
        public string Tag { get; internal set; }
        public int Id => ContainerId;
        public FragmentManager FragmentManager => Manager;
        public FragmentManager ChildFragmentManager => Children ??= new FragmentManager(null, this);
        public Fragment ParentFragment => Manager?.ParentFragment;
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }
        public void SetTargetFragment(Fragment f, int requestCode) { TargetFragment = f; TargetRequestCode = requestCode; }
        public bool IsAdded => Manager != null && !Removed;
        public bool IsDetached => Detached;
        public bool IsRemoving => Removed;
        public bool IsResumed => State >= 4;
        public bool IsVisible => IsAdded && !Hidden && View != null && View.Visibility == ViewStates.Visible;
        public bool IsHidden => Hidden;
        /// <summary>
        /// Instance state is never saved in this stub, so this is always false; on Android it turns
        /// true after OnSaveInstanceState.
        /// </summary>
        public bool IsStateSaved => false;
        public bool HasOptionsMenu { get; set; }
        public void SetHasOptionsMenu(bool has) { if (HasOptionsMenu == has) return; HasOptionsMenu = has; if (IsAdded && !Hidden) Activity?.InvalidateOptionsMenu(); }
        public bool RetainInstance { get; set; }
        public bool UserVisibleHint { get; set; } = true;
        public bool MenuVisibility { get; private set; } = true;
        public virtual void SetMenuVisibility(bool v) => MenuVisibility = v;
        public Android.Content.Res.Resources Resources => (Context ?? Android.App.Application.Context).Resources;
        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] args) => Resources.GetString(resId, args);
        public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(new ResultForwarder(this), intent, requestCode, null);
        /// <summary>
        /// No prompt appears; the current permission state is reported on the main looper, unlike
        /// Android, which asks the user first.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Activity.CheckSelfPermission(p)).ToArray()));
        /// <summary>
        /// Always false here, unlike the support library, which consults the system.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        public Context RequireContext() => Context ?? throw new Java.Lang.IllegalStateException("Fragment not attached to a context.");
        public FragmentActivity RequireActivity() => Activity as FragmentActivity ?? throw new Java.Lang.IllegalStateException("Fragment not attached to an activity.");

        public virtual void OnAttach(Context context) { }
        public virtual void OnAttach(Activity activity) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnViewStateRestored(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnLowMemory() { }
        public virtual void OnAttachFragment(Fragment childFragment) { }

        internal virtual void MoveTo(int target, ViewGroup container)
        {
            while (State < target)
            {
                switch (State)
                {
                    // Saved state is never kept, so OnCreate, OnCreateView, OnViewCreated and
                    // OnActivityCreated always get null.
                    case 0: OnAttach(Activity); OnAttach((Context)Activity); Manager.ParentFragment?.OnAttachFragment(this); OnCreate(null); break;
                    case 1:
                        View = OnCreateView(LayoutInflater.From(Activity), container, null);
                        if (View != null) { if (container != null && View.Parent == null) container.AddView(View); if (Hidden) View.Visibility = ViewStates.Gone; OnViewCreated(View, null); }
                        OnActivityCreated(null); OnViewStateRestored(null);
                        break;
                    case 2: OnStart(); break;
                    case 3: OnResume(); break;
                }
                State++;
                Children?.Dispatch();
            }
            while (State > target)
            {
                State--;
                Children?.Dispatch();
                switch (State)
                {
                    case 3: OnPause(); break;
                    case 2: OnStop(); break;
                    case 1: OnDestroyView(); (View?.Parent as ViewGroup)?.RemoveView(View); View = null; break;
                    case 0: OnDestroy(); OnDetach(); break;
                }
            }
        }

        /// <summary>Hands activity results back to the fragment that asked.</summary>
        internal sealed class ResultForwarder : ContextWrapper
        {
            public ResultForwarder(Fragment f) : base(f.Activity) { Fragment = f; }
            public Fragment Fragment { get; }
        }
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) { OnActivityResult(requestCode, resultCode, data); OnActivityResult(requestCode, (int)resultCode, data); }

        public class SavedState : Java.Lang.Object { }
    }

    public class ListFragment : Fragment { }

    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        public DialogFragment() { }
        protected DialogFragment(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public int Theme { get; private set; }
        /// <summary>
        /// The style argument is ignored; the support library uses it to shape the dialog.
        /// </summary>
        public void SetStyle(int style, int theme) { Theme = theme; }
        public const int StyleNormal = 0, StyleNoTitle = 1, StyleNoFrame = 2, StyleNoInput = 3;
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void OnDismiss(IDialogInterface dialog) { if (!_dismissing) Dismiss(); }
        public virtual void OnCancel(IDialogInterface dialog) { }
        bool _dismissing;
        public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();
        public virtual int Show(FragmentTransaction transaction, string tag) { transaction.Add(this, tag); return transaction.Commit(); }
        public void ShowNow(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).CommitNow();
        public virtual void Dismiss()
        {
            if (_dismissing) return;
            _dismissing = true;
            Dialog?.Dismiss();
            if (Manager != null && !Removed) Manager.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }
        public void DismissAllowingStateLoss() => Dismiss();
        internal override void MoveTo(int target, ViewGroup container)
        {
            bool show = State < 3 && target >= 3, hide = State >= 3 && target < 3;
            if (State < 2 && target >= 2 && ShowsDialog)
            {
                _dismissing = false;
                Dialog = OnCreateDialog(null);
                Dialog.SetCancelable(Cancelable);
                Dialog.SetOnDismissListener(this); Dialog.SetOnCancelListener(this);
            }
            base.MoveTo(target, null);
            if (Dialog != null && View != null && View.Parent == null) Dialog.SetContentView(View);
            if (show) Dialog?.Show();
            if (hide) { _dismissing = true; Dialog?.Dismiss(); }
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { }
        protected FragmentActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
        public FragmentManager SupportFragmentManager => FragmentManagerInternal;
        public virtual void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
        public virtual void OnAttachFragment(Fragment fragment) { }
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Add(Fragment fragment, string tag);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Remove(Fragment fragment);
        public abstract FragmentTransaction Hide(Fragment fragment);
        public abstract FragmentTransaction Show(Fragment fragment);
        public abstract FragmentTransaction Detach(Fragment fragment);
        public abstract FragmentTransaction Attach(Fragment fragment);
        public abstract FragmentTransaction AddToBackStack(string name);
        /// <summary>
        /// Animations, transitions and reordering are ignored in this stub.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;
        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
        public FragmentTransaction SetTransition(int transit) => this;
        public FragmentTransaction SetReorderingAllowed(bool allowed) => this;
        /// <summary>
        /// Unlike the support library, this sets no flag, so a later AddToBackStack does not throw.
        /// </summary>
        public FragmentTransaction DisallowAddToBackStack() => this;
        public abstract int Commit();
        public abstract int CommitAllowingStateLoss();
        public abstract void CommitNow();
        public abstract void CommitNowAllowingStateLoss();
        public const int TransitFragmentFade = 4099, TransitFragmentOpen = 4097, TransitFragmentClose = 8194;
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity _activity;
        internal readonly Fragment ParentFragment;
        readonly List<Fragment> _added = new();
        readonly List<BackStackRecord> _backStack = new();
        readonly List<Action> _pending = new();
        internal FragmentManager(Activity activity, Fragment parent) { _activity = activity; ParentFragment = parent; }
        internal Activity HostActivity => _activity ?? ParentFragment?.Activity;
        int _activityLevel = 2;

        public IList<Fragment> Fragments => _added.ToList();
        public int BackStackEntryCount => _backStack.Count;
        public IBackStackEntry GetBackStackEntryAt(int index) => _backStack[index];
        public event EventHandler BackStackChanged;
        public bool IsDestroyed => Level == 0;
        public bool IsStateSaved => false;
        public FragmentTransaction BeginTransaction() => new BackStackRecord(this);
        public Fragment FindFragmentByTag(string tag) => _added.LastOrDefault(f => f.Tag == tag) ?? _backStack.SelectMany(b => b.Ops).Select(o => o.Fragment).LastOrDefault(f => f.Tag == tag && tag != null);
        public Fragment FindFragmentById(int id) => _added.LastOrDefault(f => f.ContainerId == id);
        public void AddOnBackStackChangedListener(IOnBackStackChangedListener l) => BackStackChanged += (s, e) => l.OnBackStackChanged();
        public interface IOnBackStackChangedListener : IJavaObject { void OnBackStackChanged(); }
        public interface IBackStackEntry : IJavaObject { string Name { get; } int Id { get; } }

        /// <summary>How far fragments may go: the activity's state (created 2, started 3, resumed 4), or the parent fragment's.</summary>
        int Level => _activity != null ? _activityLevel : Math.Max(0, ParentFragment.State);

        internal void DispatchState(FragState s) { _activityLevel = s switch { FragState.None => 0, FragState.Created => 2, FragState.Started => 3, _ => 4 }; Dispatch(); }
        internal void Dispatch() { foreach (var f in _added.ToList()) Move(f, f.Detached ? 1 : 4); }

        ViewGroup Container(int id)
        {
            if (id == 0) return null;
            var root = _activity != null ? _activity.FindViewById<View>(Android.Resource.Id.Content) : ParentFragment.View;
            return root?.FindViewById<ViewGroup>(id) ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + id.ToString("x") + " for fragment");
        }

        void Move(Fragment f, int target)
        {
            target = Math.Min(target, Level);
            if (f.State == target) return;
            f.MoveTo(target, f.State < 2 && target >= 2 ? Container(f.ContainerId) : null);
        }

        internal void Enqueue(Action a, bool now)
        {
            if (now) { a(); return; }
            lock (_pending) _pending.Add(a);
            new Handler(Looper.MainLooper).Post(ExecutePendingTransactionsInternal);
        }
        void ExecutePendingTransactionsInternal() { List<Action> p; lock (_pending) { p = _pending.ToList(); _pending.Clear(); } foreach (var a in p) a(); }
        public bool ExecutePendingTransactions() { var any = _pending.Count > 0; ExecutePendingTransactionsInternal(); return any; }

        internal void Run(BackStackRecord r)
        {
            foreach (var op in r.Ops) Apply(op, false);
            if (r.AddToBackStackCalled) { _backStack.Add(r); BackStackChanged?.Invoke(this, EventArgs.Empty); }
            InvalidateMenuOf(r);
        }
        /// <summary>As on Android, a transaction that adds, removes, shows or hides a fragment with a menu rebuilds the options menu.</summary>
        void InvalidateMenuOf(BackStackRecord r) { if (r.Ops.Any(o => o.Fragment.HasOptionsMenu || o.Replaced.Any(f => f.HasOptionsMenu))) HostActivity?.InvalidateOptionsMenu(); }

        void Apply(Op op, bool reverse)
        {
            var f = op.Fragment; var kind = op.Kind;
            if (reverse) kind = kind switch { OpKind.Add => OpKind.Remove, OpKind.Remove => OpKind.Add, OpKind.Hide => OpKind.Show, OpKind.Show => OpKind.Hide, OpKind.Detach => OpKind.Attach, OpKind.Attach => OpKind.Detach, _ => kind };
            switch (kind)
            {
                case OpKind.Replace:
                    if (!reverse)
                    {
                        op.Replaced = _added.Where(x => x.ContainerId == op.ContainerId && x != f).ToList();
                        foreach (var old in op.Replaced) Remove(old, op.InBackStack);
                        Add(f, op.ContainerId, op.Tag);
                    }
                    else
                    {
                        Remove(f, false);
                        foreach (var old in op.Replaced) Add(old, old.ContainerId, old.Tag);
                    }
                    break;
                case OpKind.Add: Add(f, op.ContainerId, op.Tag); break;
                case OpKind.Remove: Remove(f, op.InBackStack && !reverse); break;
                case OpKind.Hide: f.Hidden = true; if (f.View != null) f.View.Visibility = ViewStates.Gone; f.OnHiddenChanged(true); break;
                case OpKind.Show: f.Hidden = false; if (f.View != null) f.View.Visibility = ViewStates.Visible; f.OnHiddenChanged(false); break;
                case OpKind.Detach: f.Detached = true; Move(f, 1); break;
                case OpKind.Attach: f.Detached = false; Move(f, 4); break;
            }
        }

        void Add(Fragment f, int containerId, string tag)
        {
            if (f.Manager != null && f.Manager != this) throw new Java.Lang.IllegalStateException("Fragment already added");
            f.Manager = this; f.Removed = false; f.ContainerId = containerId; if (tag != null) f.Tag = tag;
            if (!_added.Contains(f)) _added.Add(f);
            Move(f, 4);
        }

        void Remove(Fragment f, bool keepInstance)
        {
            _added.Remove(f); f.Removed = true;
            Move(f, keepInstance ? 1 : 0);
            if (!keepInstance) f.Manager = null;
        }

        public void PopBackStack() => Enqueue(() => PopBackStackImmediate(), false);
        public const int PopBackStackInclusive = 1;
        public void PopBackStack(string name, PopBackStackFlags flags) => Enqueue(() => PopBackStackImmediate(name, flags), false);
        public void PopBackStack(string name, int flags) => PopBackStack(name, (PopBackStackFlags)flags);
        public void PopBackStack(int id, PopBackStackFlags flags) => Enqueue(() => PopTo(r => r.Id == id, flags), false);
        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactionsInternal();
            if (_backStack.Count == 0) return false;
            Pop(); BackStackChanged?.Invoke(this, EventArgs.Empty); return true;
        }
        public bool PopBackStackImmediate(string name, PopBackStackFlags flags) { ExecutePendingTransactionsInternal(); return PopTo(r => r.Name == name, flags); }
        public bool PopBackStackImmediate(string name, int flags) => PopBackStackImmediate(name, (PopBackStackFlags)flags);
        bool PopTo(Func<BackStackRecord, bool> match, PopBackStackFlags flags)
        {
            var i = _backStack.FindLastIndex(r => match(r));
            if (i < 0) { if (_backStack.Count == 0) return false; i = flags.HasFlag(PopBackStackFlags.Inclusive) ? 0 : -1; if (i < 0) return false; }
            var keep = flags.HasFlag(PopBackStackFlags.Inclusive) ? i : i + 1;
            if (_backStack.Count <= keep) return false;
            while (_backStack.Count > keep) Pop();
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }
        void Pop()
        {
            var r = _backStack[_backStack.Count - 1]; _backStack.RemoveAt(_backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(r.Ops)) Apply(op, true);
            InvalidateMenuOf(r);
        }

        internal void DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            foreach (var f in _added.Where(f => !f.Hidden && f.State >= 2).ToList())
            {
                if (f.HasOptionsMenu && f.MenuVisibility) { f.OnCreateOptionsMenu(menu, inflater); f.OnPrepareOptionsMenu(menu); }
                f.Children?.DispatchCreateOptionsMenu(menu, inflater);
            }
        }
        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            foreach (var f in _added.Where(f => !f.Hidden && f.State >= 2).ToList())
            {
                if (f.HasOptionsMenu && f.MenuVisibility && f.OnOptionsItemSelected(item)) return true;
                if (f.Children?.DispatchOptionsItemSelected(item) == true) return true;
            }
            return false;
        }

        internal enum OpKind { Add, Replace, Remove, Hide, Show, Detach, Attach }
        internal sealed class Op { public OpKind Kind; public Fragment Fragment; public int ContainerId; public string Tag; public bool InBackStack; public List<Fragment> Replaced = new(); }

        internal sealed class BackStackRecord : FragmentTransaction, IBackStackEntry
        {
            static int _ids;
            readonly FragmentManager _m;
            internal readonly List<Op> Ops = new();
            internal bool AddToBackStackCalled;
            bool _committed;
            public BackStackRecord(FragmentManager m) { _m = m; }
            public string Name { get; private set; }
            public int Id { get; } = System.Threading.Interlocked.Increment(ref _ids);
            FragmentTransaction Do(OpKind k, Fragment f, int c = 0, string tag = null) { Ops.Add(new Op { Kind = k, Fragment = f, ContainerId = c, Tag = tag }); return this; }
            public override FragmentTransaction Add(int containerViewId, Fragment fragment) => Do(OpKind.Add, fragment, containerViewId);
            public override FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do(OpKind.Add, fragment, containerViewId, tag);
            public override FragmentTransaction Add(Fragment fragment, string tag) => Do(OpKind.Add, fragment, 0, tag);
            public override FragmentTransaction Replace(int containerViewId, Fragment fragment) => Do(OpKind.Replace, fragment, containerViewId);
            public override FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Do(OpKind.Replace, fragment, containerViewId, tag);
            public override FragmentTransaction Remove(Fragment fragment) => Do(OpKind.Remove, fragment, fragment.ContainerId);
            public override FragmentTransaction Hide(Fragment fragment) => Do(OpKind.Hide, fragment);
            public override FragmentTransaction Show(Fragment fragment) => Do(OpKind.Show, fragment);
            public override FragmentTransaction Detach(Fragment fragment) => Do(OpKind.Detach, fragment);
            public override FragmentTransaction Attach(Fragment fragment) => Do(OpKind.Attach, fragment);
            public override FragmentTransaction AddToBackStack(string name) { AddToBackStackCalled = true; Name = name; return this; }
            int DoCommit(bool now)
            {
                if (_committed) throw new Java.Lang.IllegalStateException("commit already called");
                _committed = true;
                foreach (var o in Ops) o.InBackStack = AddToBackStackCalled;
                _m.Enqueue(() => _m.Run(this), now);
                return AddToBackStackCalled ? Id : -1;
            }
            public override int Commit() => DoCommit(false);
            /// <summary>
            /// Same as Commit here because state is never saved; on Android, Commit throws once it
            /// has been.
            /// </summary>
            public override int CommitAllowingStateLoss() => DoCommit(false);
            public override void CommitNow() => DoCommit(true);
            public override void CommitNowAllowingStateLoss() => DoCommit(true);
        }
    }

    /// <summary>
    /// Fragment state is not saved in DestroyItem or restored later, unlike the support library's
    /// adapter.
    /// </summary>
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager _fm;
        readonly Dictionary<int, Fragment> _made = new();
        protected FragmentStatePagerAdapter(FragmentManager fm) { _fm = fm; }
        public abstract Fragment GetItem(int position);
        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (_made.TryGetValue(position, out var f)) return f;
            f = GetItem(position); _made[position] = f;
            _fm.BeginTransaction().Add(container.Id, f).CommitNowAllowingStateLoss();
            return f;
        }
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
        {
            _made.Remove(position);
            _fm.BeginTransaction().Remove((Fragment)obj).CommitNowAllowingStateLoss();
        }
        public override bool IsViewFromObject(View view, Java.Lang.Object obj) => ((Fragment)obj).View == view;
    }
    /// <summary>
    /// Behaves like the state adapter: it removes fragments where the support library only detaches
    /// them.
    /// </summary>
    public abstract class FragmentPagerAdapter : FragmentStatePagerAdapter { protected FragmentPagerAdapter(FragmentManager fm) : base(fm) { } }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
        /// <summary>
        /// Always false here, unlike the support library, which asks the activity.
        /// </summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
        public static void FinishAffinity(Activity activity) => activity.FinishAffinity();
    }
}
