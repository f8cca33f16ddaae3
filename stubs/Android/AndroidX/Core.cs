// Stand-in for AndroidX.Core.Content, .Content.Resources, .Graphics, .Text and .OS of the AndroidX Core binding: colours,
// drawables and fonts by resource id, permission checks (all granted), HTML to plain text, locale lists.
using Android.Content;
using Android.Graphics;
using StandIn;

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Context? context, int id) => Res.GetColor(id);
        public static Android.Content.PM.Permission CheckSelfPermission(Context? context, string permission) => Android.Content.PM.Permission.Granted;
    }
}

namespace AndroidX.Core.Content.Resources
{
    public class ResourcesCompat : Java.Lang.Object
    {
        /// <summary>A typeface named after the font resource (e.g. "GESSTwoBold").</summary>
        public static Typeface? GetFont(Context context, int id) => new(Res.Name(id) ?? "font" + id);
    }
}

namespace AndroidX.Core.Graphics
{
    public class ColorUtils : Java.Lang.Object { }
}

namespace AndroidX.Core.Text
{
    public class HtmlCompat : Java.Lang.Object
    {
        public const int FromHtmlModeLegacy = 0;

        public static Android.Text.ISpanned FromHtml(string source, int flags) =>
            Android.Text.Html.FromHtml(source, (Android.Text.FromHtmlOptions)flags);
    }
}

namespace AndroidX.Core.OS
{
    public class LocaleListCompat : Java.Lang.Object { }
}
