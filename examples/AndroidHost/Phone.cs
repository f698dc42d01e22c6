// The start (examples/AndroidHost): does Android's part for the app on the Android stand-in. Start launches the
// app as Android does (its Application, then the launcher activity; a second start in the same program is a
// relaunch: the app before it is ended as a killed process is); Run plays one user command on the main looper,
// waits until the app is idle (bounded) and returns the screen as text.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    public sealed class Phone
    {
        /// <summary>
        /// The app's assembly is loaded once per program, so every Phone and every relaunch shares
        /// it and the static state below.
        /// </summary>
        static readonly Assembly AppAssembly = Assembly.Load("Talratix");
        /// <summary>
        /// Idle means 400 ms with no looper work and no request in flight. MaxWait caps both
        /// WaitIdle and each OnMain call at 5 s.
        /// </summary>
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(400), MaxWait = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Subscribes once, when the type is first used, and keeps counting across relaunches.
        /// </summary>
        static readonly HttpInFlight Http = new HttpInFlight();
        /// <summary>
        /// Static, so a second Phone in the same program also ends the app an earlier one started.
        /// </summary>
        static bool _started;
        /// <summary>
        /// Toasts and snackbars already reported. Screen prints only the ones shown after these
        /// counts.
        /// </summary>
        int _toasts, _snackbars;

        /// <summary>Sets the cloud address and the data folder, creates and starts the app, then its launcher activity.
        /// An app started before in this program is ended first (Host.EndApp), as a relaunch finds it.</summary>
        public void Start(string cloudUri, string dataDir)
        {
            // The earlier app is ended before the data folder and cloud address change under it.
            if (_started) Host.EndApp();
            _started = true;
            Host.DataDir = System.IO.Path.GetFullPath(dataDir);
            // Set before the Application type is created, so the app reads the address given here.
            AppAssembly.GetType("Talratix.ClientDefaults").GetProperty("InitialCentralUri").SetValue(null, cloudUri);
            // This property is optional: where it is absent, the call is skipped.
            AppAssembly.GetType("Talratix.ClientDefaults").GetProperty("VideoUploadStorageUri")?.SetValue(null, cloudUri);
            var types = AppAssembly.GetTypes();
            // First throws if no type carries the attribute, so an app without an Application
            // fails Start.
            var appType = types.First(t => t.IsDefined(typeof(ApplicationAttribute)));
            var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            OnMain(() =>
            {
                // Uses the app's (IntPtr, JniHandleOwnership) constructor, which may be
                // non-public.
                var app = (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                Application.Start(app);
                app.StartActivity(new Intent(app, launcher).AddFlags(ActivityFlags.NewTask));
            });
            // The launcher's start is posted to the looper, so Start returns only once it has run
            // or MaxWait has passed.
            WaitIdle();
            // Sets the baseline so the first Run does not report toasts and snackbars from
            // startup.
            _toasts = Toast.Shown.Count; _snackbars = Snackbar.Shown.Count;
        }

        /// <summary>Runs one command line (README's Start section lists the commands) and returns the screen that follows it.</summary>
        public string Run(string commandLine)
        {
            // At most three parts, so the rest keeps its spaces: "type query hello world" gives
            // verb "type", arg "query", rest "hello world".
            var parts = commandLine.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            // A blank line runs no command and only returns the screen.
            var error = parts.Length == 0 ? null : OnMain(() => Command(parts[0], parts.Skip(1).FirstOrDefault(), parts.Skip(2).FirstOrDefault()));
            WaitIdle();
            string screen = null;
            // The screen is read on the main looper so it does not race the UI.
            OnMain(() => screen = Screen());
            return (error == null ? "" : "! " + error + "\n") + screen;
        }

        void Command(string verb, string arg, string rest)
        {
            // A row or index number, taken from the rest. It is null when the rest is missing or
            // not a number.
            int? n = int.TryParse(rest, out var i) ? i : null;
            var activity = ActivityHost.Current;
            switch (verb)
            {
                case "show": break;
                case "tap": Tap(Find(arg, n), n, false); break;
                case "longtap": Tap(Find(arg, n), n, true); break;
                case "type":
                    var field = Find(arg, null);
                    if (field is Android.Widget.SearchView search) search.SetQuery(rest ?? "", true);
                    else ((field as TextView) ?? Visible(field).OfType<EditText>().FirstOrDefault() ?? throw new InvalidOperationException(arg + " is no text field")).Text = rest ?? "";
                    break;
                case "check":
                    if (!(Find(arg, null) is CompoundButton box) || !box.Enabled) throw new InvalidOperationException(arg + " is no enabled switch or check box");
                    box.PerformClick();
                    break;
                case "menu":
                    // Matches the item's id name or its numeric id.
                    var item = Menu(activity).FirstOrDefault(m => Name(m.ItemId) == arg || m.ItemId.ToString() == arg) ?? throw new InvalidOperationException("no menu item " + arg);
                    if (!item.IsEnabled) throw new InvalidOperationException(arg + " is disabled");
                    activity.SelectOptionsItem(item);
                    break;
                case "nav":
                    var nav = Shown().OfType<BottomNavigationView>().FirstOrDefault() ?? throw new InvalidOperationException("no bottom navigation");
                    nav.Select(Items(nav.Menu).FirstOrDefault(m => Name(m.ItemId) == arg)?.ItemId ?? throw new InvalidOperationException("no navigation item " + arg));
                    break;
                // n picks which shown TabLayout (the first by default). A non-numeric arg throws
                // FormatException, which is reported as a trace, not as a one-line error.
                case "tab": (Shown().OfType<TabLayout>().ElementAtOrDefault(n ?? 0)?.GetTabAt(int.Parse(arg)) ?? throw new InvalidOperationException("no tab " + arg)).Select(); break;
                // arg is a button code as Screen lists it (-1, -2, -3). Only the top dialog
                // counts, and it must be an AlertDialog.
                case "button":
                    ((Dialogs().FirstOrDefault() as AlertDialog)?.GetButton(int.Parse(arg)) ?? throw new InvalidOperationException("no dialog button " + arg)).PerformClick();
                    break;
                case "back":
                    // Back goes first to a pending outside request, answered as canceled, then to
                    // the top dialog, then to the activity.
                    if (ActivityHost.Outside != null) ActivityHost.AnswerOutside(Result.Canceled, null);
                    else if (Dialogs().FirstOrDefault() is Dialog top) top.OnBackPressed();
                    else activity?.OnBackPressed();
                    break;
                case "start":
                    // Matches the short or the full type name.
                    var type = AppAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.Name == arg || t.FullName == arg)) ?? throw new InvalidOperationException("no activity " + arg);
                    var intent = new Intent(Application.Context, type).AddFlags(ActivityFlags.NewTask);
                    // Anything after the activity name becomes the intent's data URI.
                    if (rest != null) intent.SetData(Android.Net.Uri.Parse(rest));
                    Application.Context.StartActivity(intent);
                    break;
                case "pick":
                    if (ActivityHost.Outside == null) throw new InvalidOperationException("nothing asks for a file");
                    // arg and rest are joined again, so a path with spaces works: "pick My
                    // Files/a.txt" gives "My Files/a.txt".
                    var path = System.IO.Path.GetFullPath(string.Join(' ', new[] { arg, rest }.Where(s => s != null)));
                    ActivityHost.AnswerOutside(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
                    break;
                default: throw new InvalidOperationException("unknown command " + verb);
            }
        }

        /// <summary>A tap reaches the view, or its nearest clickable ancestor; a number picks a row of a list.</summary>
        static void Tap(View v, int? row, bool longPress)
        {
            // A spinner row is selected directly, with no click.
            if (row is int r && v is Spinner spinner) { spinner.SetSelection(r); return; }
            // Adapter positions find only rows that have a bound view holder.
            if (row is int p && v is RecyclerView rv) v = rv.FindViewHolderForAdapterPosition(p)?.ItemView ?? throw new InvalidOperationException("no row " + p);
            // For a list view the number counts shown children, not adapter positions.
            if (row is int q && v is AbsListView list) v = list.GetChildAt(q) ?? throw new InvalidOperationException("no row " + q);
            if (longPress) { v.PerformLongClick(); return; }
            // A view that takes no click passes it to its first visible descendant that does. If
            // there is none, the view itself is kept.
            if (!v.HasOnClickListeners && !v.Clickable) v = Visible(v).FirstOrDefault(c => c.HasOnClickListeners || c.Clickable) ?? v;
            while (v.Parent is View parent && !v.HasOnClickListeners && !(v is CompoundButton) && !(parent is AbsListView)) v = parent;
            // A list row gets an item click. Position and id are both the row's child index.
            if (v.Parent is AbsListView rows) rows.PerformItemClick(v, rows.IndexOfChild(v), rows.IndexOfChild(v));
            else v.PerformClick();
        }

        /// <summary>
        /// Runs the action on the main looper and returns its error text, or null. The wait never
        /// exceeds MaxWait.
        /// </summary>
        static string OnMain(Action action)
        {
            string error = null;
            using var done = new ManualResetEventSlim();
            new Handler(Looper.MainLooper).Post(() =>
            {
                // An InvalidOperationException thrown from this assembly is a command error and
                // shows as its message. Anything else shows the first 8 lines of its trace.
                try { action(); }
                catch (Exception e) { error = e is InvalidOperationException && e.Source == typeof(Phone).Assembly.GetName().Name ? e.Message : string.Join("\n", e.ToString().Split('\n').Take(8)); }
                finally { done.Set(); }
            });
            // On timeout the posted action is still queued, and only this message is returned.
            return done.Wait(MaxWait) ? error : "the main looper did not answer";
        }

        /// <summary>Idle: the main looper has had nothing to run and no HTTP request has been in flight for a quiet spell (bounded).</summary>
        static void WaitIdle()
        {
            // Polls every 10 ms. Any looper work or request in flight restarts the quiet spell. On
            // timeout it returns without an error.
            var all = Stopwatch.StartNew(); var quiet = Stopwatch.StartNew();
            while (quiet.Elapsed < Quiet && all.Elapsed < MaxWait) { Thread.Sleep(10); if (!Looper.MainLooper.Queue.IsIdle || Http.Count > 0) quiet.Restart(); }
        }

        /// <summary>Counts the HTTP requests in flight from System.Net.Http's diagnostic events (a request, then its response
        /// or failure). RestSharp's HttpWebRequest and OkHttp's stand-in go through HttpClient; a WebSocket counts until it is open.</summary>
        sealed class HttpInFlight : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            int _count;
            public HttpInFlight() { DiagnosticListener.AllListeners.Subscribe(this); }
            public int Count => Volatile.Read(ref _count);
            /// <summary>
            /// The filter admits only request and response events, so every event that is not a
            /// request is a response.
            /// </summary>
            public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this, e => e == "System.Net.Http.Request" || e == "System.Net.Http.Response"); }
            public void OnNext(KeyValuePair<string, object> e) => Interlocked.Add(ref _count, e.Key == "System.Net.Http.Request" ? 1 : -1);
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>
        /// -1 means the view or item has no id.
        /// </summary>
        static string Name(int id) => id == -1 ? null : ResourceMap.Name("Id", id);
        /// <summary>
        /// Copied under the lock. The top (last shown) dialog comes first.
        /// </summary>
        static IEnumerable<Dialog> Dialogs() { lock (Dialog.Showing) return Dialog.Showing.Where(d => d.IsShowing).Reverse().ToList(); }
        /// <summary>
        /// Hidden items are skipped. A null menu gives none.
        /// </summary>
        static IEnumerable<IMenuItem> Items(IMenu menu) => Enumerable.Range(0, menu?.Size() ?? 0).Select(i => menu.GetItem(i)).Where(m => m.IsVisible);
        static IEnumerable<IMenuItem> Menu(Activity a) => Items(a?.OptionsMenu);

        /// <summary>What the user can touch: the top dialog (it is modal), else the activity (with its menu's action views)
        /// and shown snackbars.</summary>
        static IEnumerable<View> Windows()
        {
            // A showing dialog hides everything else from Find and Tap.
            if (Dialogs().FirstOrDefault() is Dialog d) { yield return d.Window.DecorView; yield break; }
            var a = ActivityHost.Current;
            if (a != null) yield return a.Window.DecorView;
            foreach (var m in Menu(a).Where(m => m.ActionView != null)) yield return m.ActionView;
            // Copied under the lock before yielding, so the lock is not held while the caller
            // iterates.
            List<Snackbar> bars; lock (Snackbar.Shown) bars = Snackbar.Shown.Where(s => s.IsShown).ToList();
            foreach (var s in bars) yield return s.View;
        }
        static IEnumerable<View> Shown() => Windows().SelectMany(Visible);
        static IEnumerable<View> Visible(View v)
        {
            // A view that is not visible hides its whole subtree. A ViewPager shows only its
            // current page.
            if (v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            if (v is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    if (!(v is ViewPager pager) || pager.IsCurrentPage(g.GetChildAt(i)))
                        foreach (var c in Visible(g.GetChildAt(i))) yield return c;
        }

        static View Find(string id, int? n)
        {
            // A view matches by its id name, by its type name when it has no id, or, for a search
            // view, by the id name of the menu item holding it.
            var found = Shown().Where(v => Name(v.Id) == id || (Name(v.Id) == null && v.GetType().Name == id) || (v is Android.Widget.SearchView && Menu(ActivityHost.Current).Any(m => m.ActionView == v && Name(m.ItemId) == id))).ToList();
            if (found.Count == 0) throw new InvalidOperationException("no view " + id + " on the screen");
            // For a list or adapter view, n is a row for Tap, so the first match is returned.
            if (n is int i && !(found[0] is RecyclerView || found[0] is AdapterView)) return i < found.Count ? found[i] : throw new InvalidOperationException("no view " + id + " " + i);
            return found[0];
        }

        string Screen()
        {
            var sb = new StringBuilder();
            var a = ActivityHost.Current;
            if (a == null) sb.AppendLine("== (no activity)");
            else
            {
                var bar = (a as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar;
                sb.Append("== ").Append(a.GetType().Name);
                // The support action bar's title wins when there is one. Otherwise the activity's
                // Title is used.
                if (bar == null ? a.Title != null : bar.IsShowing) sb.Append(" title ").Append(Quote(bar == null ? a.Title : bar.Title)).Append(bar?.HomeAsUpEnabled == true ? " [up]" : "");
                sb.AppendLine();
                var menu = Menu(a).Select(m => (Name(m.ItemId) ?? m.ItemId.ToString()) + (m.TitleFormatted != null ? " " + Quote(m.TitleFormatted) : "") + (m.IsEnabled ? "" : " (disabled)") + (m.ActionView == null ? "" : " (" + string.Join(" ", Visible(m.ActionView).Select(Describe).Where(d => d != null)) + ")")).ToList();
                if (menu.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", menu));
                Tree(sb, a.Window.DecorView, 0, null);
            }
            if (ActivityHost.Outside is Intent o) sb.AppendLine("-- outside the app: " + string.Join(" ", new[] { o.Action, o.Type, o.DataString }.Where(x => x != null)));
            // Dialogs are printed from bottom to top.
            foreach (var d in Dialogs().Reverse())
            {
                var alert = d as AlertDialog;
                sb.Append("-- dialog ").Append(d.GetType().Name.Split('`')[0]);
                if ((alert?.Title ?? d.Title) is string t) sb.Append(" title ").Append(Quote(t));
                if (alert?.Message != null) sb.Append(" message ").Append(Quote(alert.Message));
                sb.AppendLine();
                if (alert?.Items != null) sb.AppendLine("   items: " + string.Join(" | ", alert.Items.Select(Quote)));
                // The same codes the "button" command takes.
                var buttons = new[] { -1, -2, -3 }.Where(b => alert?.GetButton(b) != null).Select(b => b + " " + Quote(alert.GetButton(b).Text)).ToList();
                if (buttons.Count > 0) sb.AppendLine("   buttons: " + string.Join(" | ", buttons));
                Tree(sb, d.Window.DecorView, 1, null);
            }
            // Prints only toasts shown since the last screen, then moves the baseline.
            lock (Toast.Shown) { foreach (var t in Toast.Shown.Skip(_toasts)) sb.AppendLine("-- toast " + Quote(t)); _toasts = Toast.Shown.Count; }
            lock (Snackbar.Shown)
            {
                foreach (var s in Snackbar.Shown.Skip(_snackbars))
                {
                    var action = s.View.FindViewById<Button>(ResourceMap.Id("Id", "snackbar_action"));
                    sb.AppendLine("-- snackbar " + Quote(s.Text) + (action?.Visibility == ViewStates.Visible && action.Text != "" ? " action snackbar_action " + Quote(action.Text) : ""));
                }
                _snackbars = Snackbar.Shown.Count;
            }
            return sb.ToString();
        }

        /// <summary>One line a shown view; plain layouts without an id or text are left out, their children kept.</summary>
        static void Tree(StringBuilder sb, View v, int depth, string row)
        {
            if (v.Visibility != ViewStates.Visible) return;
            var line = Describe(v);
            // A row label keeps a list row even when the row view itself would be left out.
            if (line != null || row != null)
            {
                sb.Append(' ', depth * 2).Append(row == null ? "" : row + " ").AppendLine(line ?? v.GetType().Name);
                depth++;
            }
            if (!(v is ViewGroup g)) return;
            for (int i = 0; i < g.ChildCount; i++)
            {
                var c = g.GetChildAt(i);
                if (v is ViewPager pager && !pager.IsCurrentPage(c)) continue;
                // Rows are numbered by child index, which is the number "tap" takes for an
                // AbsListView.
                Tree(sb, c, depth, v is RecyclerView || v is AbsListView ? "[" + i + "]" : null);
            }
        }

        static string Describe(View v)
        {
            var parts = new List<string> { v.GetType().Name.Split('`')[0] };
            if (Name(v.Id) is string id) parts.Add("#" + id);
            switch (v)
            {
                // EditText comes before TextView, so an empty field shows its hint instead of no
                // text.
                case EditText e when e.Text == "": if (e.Hint != null) parts.Add("hint " + Quote(e.Hint)); break;
                case TextView t: if (t.Text != "") parts.Add(Quote(t.Text)); break;
                case TextInputLayout l: if (l.Hint != null) parts.Add("hint " + Quote(l.Hint)); if (l.Error != null) parts.Add("error " + Quote(l.Error)); break;
                case Spinner s:
                    // Each item as its view shows it (the adapter's GetView), as the user sees it.
                    var items = Enumerable.Range(0, s.Adapter?.Count ?? 0).Select(i => s.Adapter.GetView(i, null, s) is View iv ? string.Join(" ", Visible(iv).OfType<TextView>().Select(t => t.Text).Where(t => t != "")) : null).ToList();
                    if (s.SelectedItemPosition >= 0 && s.SelectedItemPosition < items.Count) parts.Add("= " + Quote(items[s.SelectedItemPosition]));
                    parts.Add("items " + string.Join(" | ", items.Select(Quote))); break;
                case BottomNavigationView b: parts.Add("items " + string.Join(" | ", Items(b.Menu).Select(m => Name(m.ItemId) + (m.ItemId == b.SelectedItemId ? "*" : "")))); break;
                case TabLayout tl: parts.Add("tabs " + string.Join(" | ", Enumerable.Range(0, tl.TabCount).Select(i => i + " " + Quote(tl.GetTabAt(i).Text) + (tl.GetTabAt(i).IsSelected ? "*" : "")))); break;
                case ViewPager p: parts.Add("page " + p.CurrentItem + " of " + (p.Adapter?.Count ?? 0)); break;
                case Android.Widget.SearchView q: parts.Add(q.Query != "" ? Quote(q.Query) : "hint " + Quote(q.QueryHint)); break;
                case Android.Webkit.WebView w: if (w.Url != null) parts.Add(w.Url); break;
            }
            if (v is ImageView iv && iv.Drawable?.ResourceId is int image && image != 0) parts.Add("image " + (ResourceMap.Name("Drawable", image) ?? ResourceMap.AnyName(image)));
            if (v is TextView tv && tv.Error != null) parts.Add("error " + Quote(tv.Error));
            if (v is CompoundButton cb) parts.Add(cb.Checked ? "[x]" : "[ ]");
            if (!v.Enabled) parts.Add("(disabled)");
            var plain = v.GetType().Assembly == typeof(View).Assembly;
            return parts.Count == 1 && plain ? null : string.Join(" ", parts);
        }

        /// <summary>
        /// null gives "". Backslashes, quotes and newlines are escaped so each view stays on one
        /// line.
        /// </summary>
        static string Quote(string s) => s == null ? "\"\"" : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
    }
}
