// Stand-in for AndroidX.Core.Content, .Content.Resources, .Graphics, .Text and .OS of the AndroidX Core binding: colours,
// drawables and fonts by resource id, permission checks (all granted), HTML to plain text, locale lists.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using StandIn;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context? context, int id) => Res.GetColor(id);
        public static Android.Content.Res.ColorStateList GetColorStateList(Context? context, int id) => new(Res.GetColor(id));
        public static Drawable? GetDrawable(Context? context, int id) => new Drawable(Res.GetString(id));
        public static Android.Content.PM.Permission CheckSelfPermission(Context? context, string permission) => Android.Content.PM.Permission.Granted;
    }
}

namespace AndroidX.Core.Content.Resources
{
    public class ResourcesCompat : Java.Lang.Object
    {
        /// <summary>A typeface named after the font resource (e.g. "GESSTwoBold").</summary>
        public static Typeface? GetFont(Context context, int id) => new(Res.Name(id) ?? "font" + id);
        public static int GetColor(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme? theme) => Res.GetColor(id);
        public static Drawable? GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme? theme) => new Drawable(Res.GetString(id));
        public static float GetFloat(Android.Content.Res.Resources res, int id) => 0;
    }
}

namespace AndroidX.Core.Graphics
{
    public class ColorUtils : Java.Lang.Object
    {
        public static int SetAlphaComponent(int color, int alpha) => (color & 0x00FFFFFF) | (alpha << 24);
        public static int BlendARGB(int color1, int color2, float ratio)
        {
            int Mix(int shift) => (int)(((color1 >> shift) & 0xFF) * (1 - ratio) + ((color2 >> shift) & 0xFF) * ratio) << shift;
            return Mix(24) | Mix(16) | Mix(8) | Mix(0);
        }
        public static double CalculateLuminance(int color)
        {
            double Channel(int c) { var v = c / 255.0; return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4); }
            return 0.2126 * Channel((color >> 16) & 0xFF) + 0.7152 * Channel((color >> 8) & 0xFF) + 0.0722 * Channel(color & 0xFF);
        }
    }
}

namespace AndroidX.Core.Text
{
    public class HtmlCompat : Java.Lang.Object
    {
        public const int FromHtmlModeLegacy = 0;
        public const int FromHtmlModeCompact = 63;
        public const int FromHtmlSeparatorLineBreakParagraph = 1;

        public static Android.Text.ISpanned FromHtml(string source, int flags) =>
            Android.Text.Html.FromHtml(source, (Android.Text.FromHtmlOptions)flags);
    }
}

namespace AndroidX.Core.OS
{
    public class LocaleListCompat : Java.Lang.Object
    {
        private readonly List<Java.Util.Locale> _locales;
        private LocaleListCompat(IEnumerable<Java.Util.Locale> locales) => _locales = locales.ToList();
        public static LocaleListCompat ForLanguageTags(string? list) =>
            new((list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(t => t.Split('-', '_')).Select(p => new Java.Util.Locale(p[0], p.Length > 1 ? p[1] : "")));
        public static LocaleListCompat Create(params Java.Util.Locale[] localeList) => new(localeList);
        public static LocaleListCompat EmptyLocaleList => new(Array.Empty<Java.Util.Locale>());
        public static LocaleListCompat Default => new(new[] { Java.Util.Locale.Default });
        public Java.Util.Locale? Get(int index) => index >= 0 && index < _locales.Count ? _locales[index] : null;
        public int Size() => _locales.Count;
        public bool IsEmpty => _locales.Count == 0;
        public string ToLanguageTags() => string.Join(",", _locales.Select(l => l.Country == "" ? l.Language : l.Language + "-" + l.Country));
        public override string ToString() => "[" + ToLanguageTags() + "]";
    }
}
