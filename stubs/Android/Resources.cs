// Stand-in for the Android host's resources (Android.Content.Res): an int resource id is mapped to its name by
// the Resource classes of the loaded assemblies (nested Layout, Menu, Id, String, Drawable... classes holding
// constants); layouts and menus are the Android XML files embedded in the same assembly as "layout/NAME.xml" and
// "menu/NAME.xml". No string text exists: GetString returns a neutral token, the constant's name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id) => ResourceMap.Name("String", id) ?? FilePath(id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        /// <summary>A drawable, mipmap or layout id read as text gives its file's path, as Android's getText does.</summary>
        static string FilePath(int id) => new[] { "Drawable", "Mipmap", "Layout" }.Select(k => ResourceMap.Name(k, id) is string n ? "res/" + k.ToLowerInvariant() + "/" + n : null).FirstOrDefault(p => p != null);
        public string GetString(int id, params Java.Lang.Object[] args) => GetString(id) + (args == null || args.Length == 0 ? "" : " " + string.Join(" ", args.Select(a => a?.ToString())));
        public string GetQuantityString(int id, int quantity, params Java.Lang.Object[] args) => GetString(id, args);
        public string GetResourceEntryName(int id) => ResourceMap.AnyName(id) ?? throw new NotFoundException("Unable to find resource ID #0x" + id.ToString("x"));
        public string GetResourceName(int id) => GetResourceEntryName(id);
        public int GetIdentifier(string name, string defType, string defPackage) => ResourceMap.Id(defType, name);
        public Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(unchecked((int)0xFF000000) | (id & 0xFFFFFF));
        public Android.Graphics.Color GetColor(int id, Theme theme) => GetColor(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            // A drawable resource with an embedded "drawable/NAME.xml" layer-list gets one layer per item,
            // under the item's android:id; a shape is a GradientDrawable; any other drawable is a plain one.
            var xml = ResourceMap.TryXml("Drawable", "drawable", id);
            if (xml?.Root?.Name.LocalName == "shape") return new Android.Graphics.Drawables.GradientDrawable { ResourceId = id };
            if (xml?.Root?.Name.LocalName != "layer-list") return new Android.Graphics.Drawables.Drawable { ResourceId = id };
            var layers = new Android.Graphics.Drawables.LayerDrawable(new Android.Graphics.Drawables.Drawable[0]) { ResourceId = id };
            foreach (var item in xml.Root.Elements("item")) layers.SetDrawableByLayerId(Android.Views.LayoutInflater.IdOf(item), new Android.Graphics.Drawables.Drawable());
            return layers;
        }
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
        public int GetDimensionPixelSize(int id) => 0;
        public int GetDimensionPixelOffset(int id) => 0;
        public float GetDimension(int id) => 0;
        public int GetInteger(int id) => 0;
        public bool GetBoolean(int id) => false;
        public string[] GetStringArray(int id) => new string[0];
        public XDocument GetLayout(int id) => ResourceMap.Xml("Layout", "layout", id);
        public XDocument GetMenu(int id) => ResourceMap.Xml("Menu", "menu", id);

        public class Theme : Java.Lang.Object { public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs) => false; }
        public class NotFoundException : Java.Lang.RuntimeException { public NotFoundException(string m) : base(m) { } }
    }

    public class AssetManager : Java.Lang.Object
    {
        public System.IO.Stream Open(string fileName) => throw new Java.IO.IOException(fileName);
        public string[] List(string path) => new string[0];
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public Android.OS.LocaleList Locales => new Android.OS.LocaleList(Locale);
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public int ScreenWidthDp { get; set; } = 411;
        public int ScreenHeightDp { get; set; } = 731;
    }
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    /// <summary>Resource id to name (and back) through the Resource classes of the loaded assemblies.</summary>
    public static class ResourceMap
    {
        static readonly object Gate = new();
        static int _scanned;
        static readonly Dictionary<(string kind, int id), (string name, Assembly asm)> ByValue = new();
        static readonly Dictionary<(string kind, string name), int> ByName = new();

        static void Scan()
        {
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            if (asms.Length == _scanned) return;
            _scanned = asms.Length;
            var resources = new List<Type>();
            foreach (var a in asms)
            {
                if (a.IsDynamic || (a != typeof(ResourceMap).Assembly && a.GetReferencedAssemblies().All(n => n.Name != typeof(ResourceMap).Assembly.GetName().Name))) continue;
                Type[] types; try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                resources.AddRange(types.Where(t => t.Name == "Resource" && t.IsClass && !t.IsNested));
            }
            // The libraries' Resource classes get the app's ids first (unset ones stay 0); the app's names come first.
            ResourceIdManager.UpdateIdValues();
            foreach (var r in resources.OrderBy(r => r.GetMethod("UpdateIdValues", Type.EmptyTypes) == null))
            {
                foreach (var kind in r.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
                    foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (f.FieldType != typeof(int)) continue;
                        var v = (int)f.GetValue(null);
                        if (v == 0) continue;
                        ByValue.TryAdd((kind.Name, v), (f.Name, r.Assembly));
                        ByName.TryAdd((kind.Name.ToLowerInvariant(), f.Name), v);
                    }
            }
        }

        static (string name, Assembly asm)? Find(string kind, int id)
        {
            lock (Gate)
            {
                if (!ByValue.TryGetValue((kind, id), out var r)) { Scan(); if (!ByValue.TryGetValue((kind, id), out r)) return null; }
                return r;
            }
        }

        public static string Name(string kind, int id) => Find(kind, id)?.name;
        public static string AnyName(int id)
        {
            lock (Gate) { Scan(); return ByValue.FirstOrDefault(kv => kv.Key.id == id).Value.name; }
        }
        public static int Id(string kind, string name)
        {
            lock (Gate) { Scan(); return ByName.TryGetValue((kind.ToLowerInvariant(), name), out var v) ? v : 0; }
        }

        /// <summary>The embedded XML file of a layout or menu resource, from the assembly that names it.</summary>
        public static XDocument Xml(string kind, string folder, int id)
        {
            var r = Find(kind, id) ?? throw new Resources.NotFoundException($"{kind} resource ID #0x{id:x}");
            using var s = r.asm.GetManifestResourceStream($"{folder}/{r.name}.xml") ?? FindStream(r.name, folder)
                ?? throw new Resources.NotFoundException($"{folder}/{r.name}.xml");
            return XDocument.Load(s);
        }

        /// <summary>The embedded XML file of a resource, or null where the resource has none.</summary>
        public static XDocument TryXml(string kind, string folder, int id)
        {
            var r = Find(kind, id);
            if (r == null) return null;
            using var s = r.Value.asm.GetManifestResourceStream($"{folder}/{r.Value.name}.xml") ?? FindStream(r.Value.name, folder);
            return s == null ? null : XDocument.Load(s);
        }

        static Stream FindStream(string name, string folder)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                var s = a.GetManifestResourceStream($"{folder}/{name}.xml");
                if (s != null) return s;
            }
            return null;
        }
    }
}
