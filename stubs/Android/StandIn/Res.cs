// Stand-in for Android's resource table and inflaters: ids map to names through the app's Resource
// class, values come from src/Resources (values/, values-<lang>/), layouts and menus are built from
// their XML. Not Android API.
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;

namespace StandIn;

public static class Res
{
    public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
    public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";
    private static readonly Dictionary<int, (string kind, string name)> ById = new();
    private static readonly Dictionary<(string kind, string name), int> ByName = new();
    private static readonly Dictionary<string, Dictionary<string, XElement>> Values = new();
    private static int _nextId = 0x7F200000;

    public static void Load(Assembly app)
    {
        var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null);
        if (resource == null) return;
        foreach (var kind in resource.GetNestedTypes())
        foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
        {
            var id = (int)field.GetValue(null)!;
            var key = (kind.Name.ToLowerInvariant(), field.Name);
            ById[id] = key;
            ByName[key] = id;
        }
        foreach (var field in typeof(Android.Resource.Id).GetFields())
        {
            var id = (int)field.GetValue(null)!;
            ById[id] = ("id", field.Name.ToLowerInvariant());
            ByName.TryAdd(("id", field.Name.ToLowerInvariant()), id);
        }
        Values.Clear();
    }

    private static string Kind(string kind) => kind switch { "anim" => "animation", _ => kind };

    public static string? Name(int id) => ById.TryGetValue(id, out var k) ? k.name : null;
    public static string? KindOf(int id) => ById.TryGetValue(id, out var k) ? k.kind : null;

    /// <summary>The id of a name such as "@+id/title" or ("id", "title"); new ids are made for names the app does not hold.</summary>
    public static int Id(string kind, string name)
    {
        // A name that the Resource class lacks gets a fresh id from _nextId, where Android's
        // identifier lookup gives 0. For a string, the failure shows up only later, when GetString
        // throws NotFoundException.
        var key = (Kind(kind), name);
        lock (ByName)
        {
            if (ByName.TryGetValue(key, out var id)) return id;
            id = _nextId++;
            ByName[key] = id;
            ById[id] = key;
            return id;
        }
    }

    public static int Ref(string reference)
    {
        var r = reference.TrimStart('@').Replace("+", "");
        var slash = r.IndexOf('/');
        return Id(r[..slash], r[(slash + 1)..]);
    }

    private static Dictionary<string, XElement> ValuesOf(string language)
    {
        lock (Values)
        {
            if (Values.TryGetValue(language, out var map)) return map;
            map = new Dictionary<string, XElement>();
            // After values, only the plain values-<language> folder is read. Region, night,
            // density and API-level qualifiers are never consulted, and an entry read later
            // replaces an earlier one of the same kind and name.
            foreach (var dir in new[] { "values", "values-" + language })
            {
                var path = Path.Combine(Host.ResourceDir, dir);
                if (!Directory.Exists(path)) continue;
                foreach (var file in Directory.GetFiles(path, "*.xml"))
                foreach (var e in XDocument.Load(file).Root!.Elements())
                    map[KindOfValue(e.Name.LocalName) + "/" + (string?)e.Attribute("name")] = e;
            }
            return Values[language] = map;
        }
    }

    private static string KindOfValue(string element) => element switch
    {
        "string-array" or "array" or "integer-array" => "array",
        _ => element
    };

    private static XElement? Value(string kind, string name) => ValuesOf(Host.Language).GetValueOrDefault(kind + "/" + name);

    private static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");

    /// <summary>What GetString gives for an id: a string's text, a colour's #AARRGGBB, or a file resource's res/ path.</summary>
    public static string GetString(int id)
    {
        if (!ById.TryGetValue(id, out var key)) throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        switch (key.kind)
        {
            case "string":
                var e = Value("string", key.name) ?? throw new Android.Content.Res.Resources.NotFoundException("String resource " + key.name);
                return Resolve(Unescape(e.Value));
            case "color":
                return "#" + GetColor(id).ToString("X8");
            default:
                var dir = key.kind == "animation" ? "anim" : key.kind;
                var folder = Path.Combine(Host.ResourceDir, dir);
                var file = Directory.Exists(folder) ? Directory.GetFiles(folder, key.name + ".*").FirstOrDefault() : null;
                return "res/" + dir + "/" + (file != null ? Path.GetFileName(file) : key.name + ".xml");
        }
    }

    public static string Resolve(string value)
    {
        if (value.StartsWith("@string/")) return GetString(Id("string", value[8..]));
        // Framework strings are not looked up: "@android:string/ok" yields the bare name "ok".
        if (value.StartsWith("@android:string/")) return value[16..];
        return value;
    }

    public static int GetColor(int id)
    {
        var name = Name(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Color " + id);
        var v = Value("color", name)?.Value.Trim() ?? throw new Android.Content.Res.Resources.NotFoundException("Color " + name);
        return ParseColor(v);
    }

    public static int ParseColor(string v)
    {
        if (v.StartsWith("@color/")) return GetColor(Id("color", v[7..]));
        var hex = v.TrimStart('#');
        if (hex.Length == 3) hex = string.Concat(hex.Select(c => $"{c}{c}"));
        if (hex.Length == 6) hex = "FF" + hex;
        return (int)Convert.ToUInt32(hex, 16);
    }

    public static string[] GetStringArray(int id)
    {
        var name = Name(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Array " + id);
        var e = Value("array", name) ?? throw new Android.Content.Res.Resources.NotFoundException("Array " + name);
        return e.Elements("item").Select(i => Resolve(Unescape(i.Value))).ToArray();
    }

    public static XElement Xml(string folder, int id)
    {
        var name = Name(id) ?? throw new Android.Content.Res.Resources.NotFoundException(folder + " " + id);
        var path = Path.Combine(Host.ResourceDir, folder, name + ".xml");
        if (!File.Exists(path)) throw new Android.Content.Res.Resources.NotFoundException(folder + "/" + name);
        return XDocument.Load(path).Root!;
    }

    // ---- layouts ----

    private static readonly Lazy<Dictionary<string, Type>> ViewTypes = new(() =>
        typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
            .GroupBy(t => t.FullName!.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First()));

    public static Type ViewType(string element)
    {
        var name = element.ToLowerInvariant();
        if (name.StartsWith("com.")) name = name[4..];
        var types = ViewTypes.Value;
        if (types.TryGetValue(name, out var t)) return t;
        foreach (var prefix in new[] { "android.widget.", "android.views.", "android.webkit.", "android." })
            if (types.TryGetValue(prefix + name, out t)) return t;
        // A Java class name whose C# namespace differs (com.telerik..., com.google.android.gms.ads.AdView,
        // me.ithebk.barchart.BarChart): the one stand-in view of that simple name.
        var simple = types.Where(p => p.Key.EndsWith("." + name[(name.LastIndexOf('.') + 1)..])).Select(p => p.Value).Distinct().ToList();
        if (name.Contains('.') && simple.Count == 1) return simple[0];
        throw new InvalidOperationException("No stand-in view for <" + element + ">");
    }

    public static View Inflate(Context context, int layoutId, ViewGroup? root, bool attach)
    {
        var view = Build(context, Xml("layout", layoutId), root);
        if (root != null && attach)
        {
            root.AddView(view);
            return root;
        }
        return view;
    }

    private static View Build(Context context, XElement e, ViewGroup? parent)
    {
        if (e.Name.LocalName == "include")
        {
            var included = Build(context, Xml("layout", Ref((string)e.Attribute("layout")!)), parent);
            var includeId = (string?)e.Attribute(AndroidNs + "id");
            if (includeId != null) included.Id = Ref(includeId);
            var vis = (string?)e.Attribute(AndroidNs + "visibility");
            if (vis != null) included.Visibility = ParseVisibility(vis);
            return included;
        }
        // A merge root becomes a FrameLayout of its own. Android instead adds merge's children
        // straight into the parent and requires a root with attach set.
        if (e.Name.LocalName == "merge") e = new XElement("FrameLayout", e.Attributes(), e.Elements());
        var type = ViewType(e.Name.LocalName == "view" ? (string)e.Attribute("class")! : e.Name.LocalName);
        var view = (View)Activator.CreateInstance(type, context)!;
        view.Inflated(e);
        if (view is ViewGroup group)
            foreach (var child in e.Elements())
                group.AddView(Build(context, child, group));
        view.OnFinishInflate();
        return view;
    }

    public static ViewStates ParseVisibility(string v) => v switch
    {
        "gone" => ViewStates.Gone,
        "invisible" => ViewStates.Invisible,
        _ => ViewStates.Visible
    };

    // ---- menus ----

    public static void InflateMenu(Context? context, int menuId, IMenu menu)
    {
        foreach (var e in Xml("menu", menuId).Elements()) AddMenuItems(e, menu, 0);
    }

    private static void AddMenuItems(XElement e, IMenu menu, int groupId, bool single = false)
    {
        if (e.Name.LocalName == "group")
        {
            var gid = (string?)e.Attribute(AndroidNs + "id");
            var one = (string?)e.Attribute(AndroidNs + "checkableBehavior") == "single";
            foreach (var c in e.Elements()) AddMenuItems(c, menu, gid != null ? Ref(gid) : 0, one);
            return;
        }
        if (e.Name.LocalName != "item") return;
        var idRef = (string?)e.Attribute(AndroidNs + "id");
        var title = (string?)e.Attribute(AndroidNs + "title");
        var item = menu.Add(groupId, idRef != null ? Ref(idRef) : 0, 0, title != null ? Resolve(title) : "");
        if (item == null) return;
        if ((string?)e.Attribute(AndroidNs + "visible") == "false") item.SetVisible(false);
        if ((string?)e.Attribute(AndroidNs + "checkable") == "true" || single) item.SetCheckable(true);
        if (single && item is Android.Views.MenuItem choice) choice.Exclusive = true;
        if ((string?)e.Attribute(AndroidNs + "checked") == "true") item.SetChecked(true);
        var icon = (string?)e.Attribute(AndroidNs + "icon");
        if (icon != null && item is Android.Views.MenuItem mi) mi.IconName = icon;
        var actionView = (string?)e.Attribute(AppNs + "actionViewClass") ?? (string?)e.Attribute(AndroidNs + "actionViewClass");
        if (actionView != null && item is Android.Views.MenuItem m) m.ActionViewType = ViewType(actionView);
        var sub = e.Element("menu");
        if (sub != null)
        {
            var subMenu = menu.AddSubMenu(groupId, item.ItemId, 0, item.TitleFormatted?.ToString() ?? "");
            foreach (var c in sub.Elements()) AddMenuItems(c, subMenu!, 0);
        }
    }
}
