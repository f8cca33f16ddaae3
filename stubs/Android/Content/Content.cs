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
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;

        public string GetString(int resId) => StandIn.Res.GetString(resId);
        public Android.Graphics.Drawables.Drawable? GetDrawable(int id) => Resources.GetDrawable(id);

        /// <summary>
        /// The mode is ignored and every name maps to one cached JSON file; a null name opens the
        /// "default" file.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string? name, FileCreationMode mode) => SharedPreferences.Open(name ?? "default");

        public virtual void StartActivity(Intent intent) => Host.StartActivity(intent, this);
        /// <summary>
        /// The options bundle is ignored here, while Android passes it on to the activity launch.
        /// </summary>
        public virtual void StartActivity(Intent intent, Bundle? options) => StartActivity(intent);
        /// <summary>
        /// This returns the same context unchanged, unlike Android, which returns a new context
        /// built from the given configuration.
        /// </summary>
        public virtual Context CreateConfigurationContext(Android.Content.Res.Configuration? configuration) => this;
    }

    public class ContextWrapper : Context
    {
        private Context? _base;
        public ContextWrapper() { }
        public ContextWrapper(Context? @base) => _base = @base;
        public Context? BaseContext => _base;
        protected virtual void AttachBaseContext(Context? @base) => _base = @base;
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string? message) : base(message) { }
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
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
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

        private Bundle Bundle => Extras ??= new Bundle();
        public Intent PutExtra(string name, string? value) { Bundle.PutString(name, value); return this; }
        public Intent PutExtra(string name, Bundle? value) { Bundle.Put(name, value); return this; }
        public string? GetStringExtra(string name) => Extras?.GetString(name);
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetType(string? type) { Type = type; return this; }
        public Intent SetAction(string? action) { Action = action; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public static Intent CreateChooser(Intent target, string? title) =>
            new Intent(ActionChooser).PutExtra(ExtraTitle, title).PutExtra(ExtraIntent, new Bundle { Intent = target });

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
        ISharedPreferencesEditor PutBoolean(string? key, bool value);
        ISharedPreferencesEditor Remove(string? key);
        void Apply();
    }

    public interface ISharedPreferences
    {
        string? GetString(string? key, string? defValue);
        int GetInt(string? key, int defValue);
        bool GetBoolean(string? key, bool defValue);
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

        private JsonElement? Get(string? key) { lock (_values) return key != null && _values.TryGetValue(key, out var v) ? v : null; }
        public string? GetString(string? key, string? defValue) => Get(key) is { ValueKind: JsonValueKind.String } v ? v.GetString() : defValue;
        /// <summary>
        /// A stored value of another kind gives the default here, while Android throws a
        /// ClassCastException.
        /// </summary>
        public int GetInt(string? key, int defValue) => Get(key) is { ValueKind: JsonValueKind.Number } v ? v.GetInt32() : defValue;
        public bool GetBoolean(string? key, bool defValue) => Get(key) is { ValueKind: JsonValueKind.True or JsonValueKind.False } v ? v.GetBoolean() : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _prefs;
            private readonly Dictionary<string, JsonElement?> _changes = new();
            public Editor(SharedPreferences prefs) => _prefs = prefs;
            private ISharedPreferencesEditor Put(string? key, object? value)
            {
                if (key != null) _changes[key] = value == null ? null : JsonSerializer.SerializeToElement(value);
                return this;
            }
            public ISharedPreferencesEditor PutString(string? key, string? value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string? key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string? key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string? key) => Put(key, null);
            /// <summary>
            /// The write to disk happens at once, on the caller's thread; Android's apply updates
            /// memory at once and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
            /// <summary>
            /// This always returns true, and a failed write throws, while Android's commit returns
            /// false when the write fails.
            /// </summary>
            public bool Commit()
            {
                lock (_prefs._values)
                {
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
    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = new(Host.Language);
        public Android.Views.LayoutDirection LayoutDirection { get; private set; }
        /// <summary>
        /// Unlike Android, this also changes the host's global language, so every later
        /// Configuration starts in this language.
        /// </summary>
        public void SetLocale(Java.Util.Locale? locale)
        {
            if (locale == null) return;
            Locale = locale;
            Host.Language = locale.Language;
        }
        /// <summary>
        /// Only these four language codes give Rtl here, while Android decides from the locale's
        /// script, so any other right-to-left language comes out Ltr.
        /// </summary>
        public void SetLayoutDirection(Java.Util.Locale? locale) =>
            LayoutDirection = locale?.Language is "ar" or "fa" or "he" or "ur" ? Android.Views.LayoutDirection.Rtl : Android.Views.LayoutDirection.Ltr;
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed values rather than the real screen's metrics.
        /// </summary>
        public float Density { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
    }

    public class ColorStateList : Java.Lang.Object
    {
        public int DefaultColor { get; }
        public ColorStateList(int color) => DefaultColor = color;
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new(color.ToArgb());
    }

    public class Resources : Java.Lang.Object
    {
        public static readonly Resources Instance = new();
        public Configuration Configuration { get; } = new();
        public DisplayMetrics DisplayMetrics { get; } = new();

        public string GetString(int id) => StandIn.Res.GetString(id);
        public string[] GetTextArray(int id) => StandIn.Res.GetStringArray(id);
        public Android.Graphics.Color GetColor(int id) => new(StandIn.Res.GetColor(id));
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme? theme) => new Android.Graphics.Drawables.Drawable(StandIn.Res.GetString(id));
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => GetDrawable(id, null);
        /// <summary>
        /// The metrics are ignored, and only the locale is copied from the configuration.
        /// </summary>
        public void UpdateConfiguration(Configuration? config, DisplayMetrics? metrics) { if (config != null) SetFrom(config); }
        private void SetFrom(Configuration c) => Configuration.SetLocale(c.Locale);

        public class Theme : Java.Lang.Object { }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string? message) : base(message) { }
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        /// <summary>
        /// This starts as a fixed "ar" rather than the system's locale, as Java's default does.
        /// </summary>
        public static Locale Default { get; set; } = new("ar");
        public static readonly Locale English = new("en");
        public string Language { get; }
        public string Country { get; }
        public Locale(string language) : this(language, "") { }
        public Locale(string language, string country) { Language = language ?? ""; Country = country ?? ""; }
        public override string ToString() => Country == "" ? Language : Language + "_" + Country;
    }
}
