// Stand-in for Android.Content of Mono.Android: contexts, intents, shared preferences and resources.
using System.Text.Json;
using Android.App;
using Android.OS;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, Append = 32768, WorldReadable = 1, WorldWriteable = 2 }

    public abstract class Context : Java.Lang.Object
    {
        public virtual Context? ApplicationContext => Host.Application;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual string PackageName => StandIn.Manifest.Package;
        public virtual Android.Content.PM.PackageManager PackageManager => new();
        public virtual Java.IO.File FilesDir => new(Path.Combine(Host.DataDir, "files"));
        public virtual Java.IO.File CacheDir => new(Path.Combine(Host.DataDir, "cache"));
        public virtual Android.Content.Res.Resources.Theme Theme => new();

        public string GetString(int resId) => StandIn.Res.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public Java.Lang.ICharSequence GetText(int resId) => new Java.Lang.String(StandIn.Res.GetString(resId));
        public Android.Graphics.Drawables.Drawable? GetDrawable(int id) => Resources.GetDrawable(id);

        public virtual ISharedPreferences GetSharedPreferences(string? name, FileCreationMode mode) => SharedPreferences.Open(name ?? "default");

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent, this);
        public virtual void StartActivity(Intent intent, Bundle? options) => StartActivity(intent);
        public virtual Context CreateConfigurationContext(Android.Content.Res.Configuration? configuration) => this;
        public virtual object? GetSystemService(string name) => SystemServices.Get(name);
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string ClipboardService = "clipboard";
    }

    public class ContextWrapper : Context
    {
        private Context? _base;
        public ContextWrapper() { }
        public ContextWrapper(Context? @base) => _base = @base;
        public Context? BaseContext => _base;
        protected virtual void AttachBaseContext(Context? @base) => _base = @base;
    }

    public static class SystemServices
    {
        private static readonly Dictionary<string, object> Services = new();
        public static void Register(string name, object service) => Services[name] = service;
        public static object? Get(string name) => Services.GetValueOrDefault(name);
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string? message) : base(message) { }
    }

    public class ComponentName : Java.Lang.Object
    {
        public string ClassName { get; }
        public ComponentName(Context context, System.Type type) => ClassName = type.FullName!;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000, NewTask = 0x10000000, ClearTask = 0x8000, SingleTop = 0x20000000, NoHistory = 0x40000000,
        ReorderToFront = 0x20000, MultipleTask = 0x8000000, NoAnimation = 0x10000, GrantReadUriPermission = 1
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        public System.Type? ComponentType { get; set; }
        public string? Action { get; set; }
        public Android.Net.Uri? Data { get; set; }
        public string? Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public List<string> Categories { get; } = new();
        public Bundle? Extras { get; private set; }

        public Intent() { }
        public Intent(string? action) => Action = action;
        public Intent(string? action, Android.Net.Uri? uri) { Action = action; Data = uri; }
        public Intent(Context? context, System.Type type) => ComponentType = type;
        public Intent(Intent other)
        {
            ComponentType = other.ComponentType; Action = other.Action; Data = other.Data; Type = other.Type; Flags = other.Flags;
            Categories.AddRange(other.Categories);
            if (other.Extras != null) Extras = new Bundle(other.Extras);
        }

        private Bundle Bundle => Extras ??= new Bundle();
        public Intent PutExtra(string name, string? value) { Bundle.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { Bundle.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { Bundle.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Bundle.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, string[]? value) { Bundle.Put(name, value); return this; }
        public Intent PutExtra(string name, Bundle? value) { Bundle.Put(name, value); return this; }
        public Intent PutExtras(Bundle extras) { foreach (var k in extras.KeySet()) Bundle.Put(k, extras.Get(k)); return this; }
        public string? GetStringExtra(string name) => Extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras?.GetInt(name, defaultValue) ?? defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Extras?.GetLong(name, defaultValue) ?? defaultValue;
        public bool HasExtra(string name) => Extras?.ContainsKey(name) ?? false;
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetType(string? type) { Type = type; return this; }
        public Intent SetAction(string? action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri? data) { Data = data; return this; }
        public Intent SetPackage(string? package) { Package = package; return this; }
        public string? Package { get; set; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public static Intent CreateChooser(Intent target, string? title) =>
            new Intent(ActionChooser).PutExtra(ExtraTitle, title).PutExtra(ExtraIntent, new Bundle { Intent = target });

        public static Intent CreateChooser(Intent target, Java.Lang.ICharSequence? title) => CreateChooser(target, title?.ToString());

        /// <summary>How the screen shows an intent that leaves the app.</summary>
        public override string ToString()
        {
            if (Action == ActionChooser && Extras?.Get(ExtraIntent) is Bundle { Intent: { } inner })
                return "chooser \"" + GetStringExtra(ExtraTitle) + "\": " + inner;
            var parts = new List<string> { Action ?? ComponentType?.Name ?? "intent" };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            if (Extras != null)
                foreach (var k in Extras.KeySet())
                    parts.Add(k.Replace("android.intent.extra.", "") + "=" + Extras.Get(k));
            return string.Join(" ", parts);
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string? key, string? value);
        ISharedPreferencesEditor PutInt(string? key, int value);
        ISharedPreferencesEditor PutLong(string? key, long value);
        ISharedPreferencesEditor PutFloat(string? key, float value);
        ISharedPreferencesEditor PutBoolean(string? key, bool value);
        ISharedPreferencesEditor Remove(string? key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferences
    {
        string? GetString(string? key, string? defValue);
        int GetInt(string? key, int defValue);
        long GetLong(string? key, long defValue);
        float GetFloat(string? key, float defValue);
        bool GetBoolean(string? key, bool defValue);
        bool Contains(string? key);
        IDictionary<string, object?> All { get; }
        ISharedPreferencesEditor? Edit();
    }

    /// <summary>Shared preferences kept as one JSON file per name in the app's data folder.</summary>
    public sealed class SharedPreferences : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferences> Open_ = new();
        private readonly string _path;
        private readonly Dictionary<string, JsonElement> _values;

        private SharedPreferences(string path)
        {
            _path = path;
            _values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new() : new();
        }

        public static SharedPreferences Open(string name)
        {
            var path = Path.Combine(Host.DataDir, "shared_prefs", name + ".json");
            lock (Open_)
            {
                if (!Open_.TryGetValue(path, out var prefs)) Open_[path] = prefs = new SharedPreferences(path);
                return prefs;
            }
        }

        /// <summary>Forgets the preferences held in memory, as a new process of the app would.</summary>
        public static void Reset() { lock (Open_) Open_.Clear(); }

        private JsonElement? Get(string? key) { lock (_values) return key != null && _values.TryGetValue(key, out var v) ? v : null; }
        public string? GetString(string? key, string? defValue) => Get(key) is { ValueKind: JsonValueKind.String } v ? v.GetString() : defValue;
        public int GetInt(string? key, int defValue) => Get(key) is { ValueKind: JsonValueKind.Number } v ? v.GetInt32() : defValue;
        public long GetLong(string? key, long defValue) => Get(key) is { ValueKind: JsonValueKind.Number } v ? v.GetInt64() : defValue;
        public float GetFloat(string? key, float defValue) => Get(key) is { ValueKind: JsonValueKind.Number } v ? v.GetSingle() : defValue;
        public bool GetBoolean(string? key, bool defValue) => Get(key) is { ValueKind: JsonValueKind.True or JsonValueKind.False } v ? v.GetBoolean() : defValue;
        public bool Contains(string? key) => Get(key) != null;
        public IDictionary<string, object?> All { get { lock (_values) return _values.ToDictionary(k => k.Key, k => (object?)k.Value.ToString()); } }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _prefs;
            private readonly Dictionary<string, JsonElement?> _changes = new();
            private bool _clear;
            public Editor(SharedPreferences prefs) => _prefs = prefs;
            private ISharedPreferencesEditor Put(string? key, object? value)
            {
                if (key != null) _changes[key] = value == null ? null : JsonSerializer.SerializeToElement(value);
                return this;
            }
            public ISharedPreferencesEditor PutString(string? key, string? value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string? key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string? key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string? key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string? key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string? key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            public void Apply() => Commit();
            public bool Commit()
            {
                lock (_prefs._values)
                {
                    if (_clear) _prefs._values.Clear();
                    foreach (var (k, v) in _changes)
                        if (v == null) _prefs._values.Remove(k); else _prefs._values[k] = v.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(_prefs._path)!);
                    File.WriteAllText(_prefs._path, JsonSerializer.Serialize(_prefs._values));
                }
                return true;
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences? GetDefaultSharedPreferences(Android.Content.Context? context) =>
            Android.Content.SharedPreferences.Open(StandIn.Manifest.Package + "_preferences");
    }
}

namespace Android.Content.PM
{
    public enum ConfigChanges { Locale = 4, Orientation = 128, ScreenSize = 1024, KeyboardHidden = 32, UiMode = 512, LayoutDirection = 8192 }
    public enum LaunchMode { Standard = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1, Landscape = 0, Sensor = 4, FullSensor = 10 }
    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string? VersionName { get; set; }
        public long LongVersionCode { get; set; }
        public int VersionCode { get; set; }
        public string? PackageName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string? packageName, int flags) =>
            new() { PackageName = packageName, VersionName = StandIn.Manifest.VersionName, VersionCode = StandIn.Manifest.VersionCode, LongVersionCode = StandIn.Manifest.VersionCode };

        public PackageInfo GetPackageInfo(string? packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, 0);
    }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = new(Host.Language);
        public Android.Views.LayoutDirection LayoutDirection { get; private set; }
        public UiMode UiMode { get; set; } = UiMode.NightNo;
        public float FontScale { get; set; } = 1;
        public void SetLocale(Java.Util.Locale? locale)
        {
            if (locale == null) return;
            Locale = locale;
            Host.Language = locale.Language;
        }
        public void SetLayoutDirection(Java.Util.Locale? locale) =>
            LayoutDirection = locale?.Language is "ar" or "fa" or "he" or "ur" ? Android.Views.LayoutDirection.Rtl : Android.Views.LayoutDirection.Ltr;
    }

    [Flags]
    public enum UiMode { NightMask = 48, NightNo = 16, NightYes = 32, NightUndefined = 0 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
        public float ScaledDensity { get; set; } = 2.625f;
        public int DensityDpi { get; set; } = 420;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public int DefaultColor { get; }
        public ColorStateList(int color) => DefaultColor = color;
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new(color.ToArgb());
        public static ColorStateList ValueOf(int color) => new(color);
    }

    public class Resources : Java.Lang.Object
    {
        public static readonly Resources Instance = new();
        public static Resources System => Instance;
        public Configuration Configuration { get; } = new();
        public DisplayMetrics DisplayMetrics { get; } = new();

        public string GetString(int id) => StandIn.Res.GetString(id);
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => Format(StandIn.Res.GetString(id), formatArgs);
        public string[] GetStringArray(int id) => StandIn.Res.GetStringArray(id);
        public string[] GetTextArray(int id) => StandIn.Res.GetStringArray(id);
        public Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(StandIn.Res.GetString(id));
        public Android.Graphics.Color GetColor(int id, Theme? theme) => new(StandIn.Res.GetColor(id));
        public Android.Graphics.Color GetColor(int id) => new(StandIn.Res.GetColor(id));
        public float GetDimension(int id) => 16 * DisplayMetrics.Density;
        public int GetDimensionPixelSize(int id) => (int)GetDimension(id);
        public int GetInteger(int id) => 0;
        public bool GetBoolean(int id) => false;
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme? theme) => new Android.Graphics.Drawables.Drawable(StandIn.Res.GetString(id));
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => GetDrawable(id, null);
        public void UpdateConfiguration(Configuration? config, DisplayMetrics? metrics) { if (config != null) SetFrom(config); }
        private void SetFrom(Configuration c) => Configuration.SetLocale(c.Locale);

        /// <summary>Android's %1$s / %d formats, filled in order.</summary>
        private static string Format(string format, Java.Lang.Object[] args)
        {
            var i = 0;
            return global::System.Text.RegularExpressions.Regex.Replace(format, @"%(?:(\d+)\$)?[sdf]", m =>
            {
                var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : i++;
                return index < args.Length ? args[index]?.ToString() ?? "" : m.Value;
            });
        }

        public class Theme : Java.Lang.Object { }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException() { }
            public NotFoundException(string? message) : base(message) { }
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public static Locale Default { get; set; } = new("ar");
        public static readonly Locale English = new("en");
        public static readonly Locale French = new("fr");
        public static readonly Locale Us = new("en", "US");
        public string Language { get; }
        public string Country { get; }
        public Locale(string language) : this(language, "") { }
        public Locale(string language, string country) { Language = language ?? ""; Country = country ?? ""; }
        public string DisplayLanguage => new System.Globalization.CultureInfo(Language).DisplayName;
        public override string ToString() => Country == "" ? Language : Language + "_" + Country;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public File(string path) { AbsolutePath = path; Directory.CreateDirectory(path); }
        public override string ToString() => AbsolutePath;
    }
}
