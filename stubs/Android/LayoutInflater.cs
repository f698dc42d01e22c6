// Stand-in for the Android host's LayoutInflater: builds one view per element of a layout resource (the Android
// XML embedded in the app's assembly). Android widget names map to the stand-in's Android.Widget/Android.Views
// types, dotted names (support library, the app's own views, Xamarin style lower-cased namespace + class or the
// exact C# name) to the class of that full name, case-insensitive, built through its (Context, IAttributeSet)
// constructor. android:id="@+id/name" gives the view Resource.Id.name; <include> and <merge> are handled.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;

namespace Android.Util
{
    /// <summary>The attributes of one layout element.</summary>
    public interface IAttributeSetAccess { string Get(string name); }
}

namespace Android.Views
{
    sealed class AttributeSet : Java.Lang.Object, IAttributeSet, IAttributeSetAccess
    {
        readonly XElement _e;
        public AttributeSet(XElement e) { _e = e; }
        public string Get(string name) => LayoutInflater.Attr(_e, name);
        public string GetAttributeValue(string ns, string name) => _e.Attribute(XName.Get(name, ns ?? ""))?.Value ?? Get(name);
        public int GetAttributeIntValue(string ns, string name, int def) => int.TryParse(GetAttributeValue(ns, name), out var v) ? v : def;
        public bool GetAttributeBooleanValue(string ns, string name, bool def) => bool.TryParse(GetAttributeValue(ns, name), out var v) ? v : def;
        public int GetAttributeResourceValue(string ns, string name, int def)
        {
            var v = GetAttributeValue(ns, name);
            if (v == null || !v.StartsWith("@")) return def;
            var i = v.IndexOf('/'); if (i < 0) return def;
            var id = ResourceMap.Id(v.Substring(1, i - 1).TrimStart('+'), v.Substring(i + 1));
            return id == 0 ? def : id;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context ?? Android.App.Application.Context);
        public static LayoutInflater FromContext(Context context) => From(context);
        public LayoutInflater CloneInContext(Context c) => new LayoutInflater(c);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var doc = Context.Resources.GetLayout(resource);
            var e = doc.Root;
            if (e.Name.LocalName == "merge")
            {
                // Only a null root is refused here; a <merge> root with attachToRoot false still
                // has its children added to root, unlike Android, which throws this exception in
                // that case too.
                if (root == null) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(e, root);
                return root;
            }
            var v = Build(e, root);
            if (root != null && attachToRoot) { root.AddView(v); return root; }
            return v;
        }

        internal static string Attr(XElement e, string name)
        {
            var a = e.Attribute(AndroidNs + name) ?? e.Attributes().FirstOrDefault(x => x.Name.LocalName == name);
            return a?.Value;
        }

        /// <summary>The value of "@+id/name" or "@id/name": Resource.Id.name of the loaded assemblies.</summary>
        internal static int IdOf(XElement e)
        {
            var id = Attr(e, "id");
            if (id == null) return -1;
            var name = id.Substring(id.IndexOf('/') + 1);
            var v = ResourceMap.Id("Id", name);
            return v == 0 ? -1 : v;
        }

        /// <summary>"@string/name" becomes the neutral token of that string; other text is kept.</summary>
        internal static string StringValue(string v) => v != null && v.StartsWith("@string/") ? v.Substring(8) : v;

        static readonly Dictionary<string, Type> Types = new(StringComparer.OrdinalIgnoreCase);
        static readonly string[] AndroidPackages = { "Android.Widget.", "Android.Views.", "Android.Webkit." };

        internal static Type ViewType(string name)
        {
            lock (Types)
            {
                if (Types.TryGetValue(name, out var t)) return t;
                if (!name.Contains('.'))
                    t = AndroidPackages.Select(p => typeof(LayoutInflater).Assembly.GetType(p + name, false, true)).FirstOrDefault(x => x != null);
                else
                {
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (a.IsDynamic) continue;
                        t = a.GetType(name, false, true);
                        if (t != null) break;
                    }
                }
                return Types[name] = t ?? throw new InflateException("Error inflating class " + name);
            }
        }

        View Build(XElement e, ViewGroup parent)
        {
            var name = e.Name.LocalName;
            if (name == "include")
            {
                var layout = e.Attribute("layout")?.Value ?? "";
                var id = ResourceMap.Id("Layout", layout.Substring(layout.IndexOf('/') + 1));
                var doc = Context.Resources.GetLayout(id);
                View v;
                if (doc.Root.Name.LocalName == "merge") { AddChildren(doc.Root, parent); return null; }
                v = Build(doc.Root, parent);
                var ownId = IdOf(e);
                if (ownId != -1) v.Id = ownId;
                Apply(e, v, onlyLayout: true);
                return v;
            }
            if (name == "view") name = e.Attribute("class")?.Value ?? "View";
            if (name == "fragment" || name == "requestFocus") name = "FrameLayout";
            var type = ViewType(name);
            var attrs = new AttributeSet(e);
            View view;
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            try
            {
                view = ctor != null ? (View)ctor.Invoke(new object[] { Context, attrs }) : (View)Activator.CreateInstance(type, Context);
            }
            catch (TargetInvocationException ex) { throw new InflateException("Error inflating class " + name, ex.InnerException); }
            // As on Android, a view gets the layout params of the group it is inflated for.
            if (parent != null) view.LayoutParameters = parent.GenerateLayoutParams(attrs);
            Apply(e, view, onlyLayout: false);
            if (view is ViewGroup g) AddChildren(e, g);
            view.FinishInflate();
            return view;
        }

        void AddChildren(XElement e, ViewGroup g)
        {
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName == "requestFocus") continue;
                var v = Build(c, g);
                if (v != null) g.AddView(v);
            }
        }

        static int Dimension(string v) => v switch
        {
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            _ => 0,
        };

        void Apply(XElement e, View v, bool onlyLayout)
        {
            var w = Attr(e, "layout_width"); var h = Attr(e, "layout_height");
            if ((w != null || h != null) && v.LayoutParameters == null) v.LayoutParameters = new ViewGroup.MarginLayoutParams(Dimension(w), Dimension(h));
            else if (w != null || h != null) { v.LayoutParameters.Width = Dimension(w); v.LayoutParameters.Height = Dimension(h); }
            if (onlyLayout) return;
            var id = IdOf(e);
            if (id != -1) v.Id = id;
            switch (Attr(e, "visibility")) { case "gone": v.Visibility = ViewStates.Gone; break; case "invisible": v.Visibility = ViewStates.Invisible; break; }
            if (Attr(e, "enabled") == "false") v.Enabled = false;
            var tag = Attr(e, "tag"); if (tag != null) v.Tag = new Java.Lang.String(tag);
            var cd = Attr(e, "contentDescription"); if (cd != null) v.ContentDescription = StringValue(cd);
            var bg = Attr(e, "background"); if (bg != null && bg.StartsWith("@drawable/")) v.Background = Context.Resources.GetDrawable(ResourceMap.Id("Drawable", bg.Substring(10)));
            if (v is Android.Widget.TextView tv)
            {
                var text = Attr(e, "text"); if (text != null) tv.Text = StringValue(text);
                var hint = Attr(e, "hint"); if (hint != null) tv.Hint = StringValue(hint);
            }
            if (v is Android.Widget.CompoundButton cb && Attr(e, "checked") == "true") cb.Checked = true;
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string m) : base(m) { }
        /// <summary>
        /// The inner exception survives only as text in the message, unlike Android's
        /// InflateException, which keeps it as the cause.
        /// </summary>
        public InflateException(string m, Exception inner) : base(m + ": " + inner?.Message) { }
    }
}

namespace Android.Content.Res
{
    /// <summary>Styled attributes: the layout's plain values where present, else the defaults asked for.</summary>
    public class TypedArray : Java.Lang.Object
    {
        readonly IAttributeSetAccess _attrs; readonly int[] _names;
        internal TypedArray(IAttributeSet attrs, int[] names) { _attrs = attrs as IAttributeSetAccess; _names = names; }
        /// <summary>
        /// Every getter here ignores the layout and returns null or the default given, and HasValue
        /// is always false, unlike Android, whose TypedArray gives the values the layout sets.
        /// </summary>
        public string GetString(int index) => null;
        public string GetText(int index) => null;
        public int GetInt(int index, int def) => def;
        public int GetInteger(int index, int def) => def;
        public bool GetBoolean(int index, bool def) => def;
        public float GetFloat(int index, float def) => def;
        public float GetDimension(int index, float def) => def;
        public int GetDimensionPixelSize(int index, int def) => def;
        public int GetDimensionPixelOffset(int index, int def) => def;
        public int GetColor(int index, int def) => def;
        public ColorStateList GetColorStateList(int index) => null;
        public int GetResourceId(int index, int def) => def;
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => null;
        public int GetLayoutDimension(int index, int def) => def;
        public bool HasValue(int index) => false;
        public int IndexCount => 0;
        public void Recycle() { }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
        public int[][] States { get; }
        public int[] Colors { get; }
        public int DefaultColor => Colors.Length > 0 ? Colors[0] : 0;
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new int[] { color });
        /// <summary>
        /// The state asked for is ignored and the first color always wins, unlike Android, which
        /// picks the color whose state spec matches.
        /// </summary>
        public int GetColorForState(int[] state, int def) => Colors.Length > 0 ? Colors[0] : def;
    }
}
