// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: colours, typefaces and drawables as plain values.
using StandIn;

namespace Android.Graphics
{
    public readonly struct Color
    {
        private readonly int _argb;
        public Color(int argb) => _argb = argb;
        public Color(byte r, byte g, byte b) : this(r, g, b, 255) { }
        public Color(byte r, byte g, byte b, byte a) => _argb = (a << 24) | (r << 16) | (g << 8) | b;
        public int ToArgb() => _argb;
        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;
        public static Color ParseColor(string colorString) => new(Res.ParseColor(colorString));
        public static Color Argb(int a, int r, int g, int b) => new((byte)r, (byte)g, (byte)b, (byte)a);
        public static Color Rgb(int r, int g, int b) => new((byte)r, (byte)g, (byte)b);
        public static implicit operator int(Color c) => c._argb;
        public static Color Transparent => new(0);
        public static Color White => new(unchecked((int)0xFFFFFFFF));
        public static Color Black => new(unchecked((int)0xFF000000));
        public static Color Red => new(unchecked((int)0xFFFF0000));
        public static Color Green => new(unchecked((int)0xFF00FF00));
        public static Color Gray => new(unchecked((int)0xFF888888));
        public static Color DarkGray => new(unchecked((int)0xFF444444));
        public static Color LightGray => new(unchecked((int)0xFFCCCCCC));
        public static Color Blue => new(unchecked((int)0xFF0000FF));
        public static Color Yellow => new(unchecked((int)0xFFFFFF00));
        public static Color Orange => new(unchecked((int)0xFFFFA500));
        public static Color ForestGreen => new(unchecked((int)0xFF228B22));
        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public string Name { get; }
        public Typeface(string name) => Name = name;
        public static readonly Typeface Default = new("default");
        public static readonly Typeface DefaultBold = new("default-bold");
        public static readonly Typeface SansSerif = new("sans-serif");
        public static readonly Typeface Serif = new("serif");
        public static readonly Typeface Monospace = new("monospace");
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager? assets, string path) => new(path);
        public static Typeface Create(Typeface? family, TypefaceStyle style) => family ?? Default;
        public static Typeface Create(string? familyName, TypefaceStyle style) => new(familyName ?? "default");
        public override string ToString() => Name;
    }

    public class Bitmap : Java.Lang.Object { }
    public class Paint : Java.Lang.Object { }
    public class ColorFilter : Java.Lang.Object { }
    public class PorterDuffColorFilter : ColorFilter { public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { } }
    public enum BlendMode { SrcIn, SrcAtop, Multiply, Screen, Clear, Modulate }
    public class BlendModeColorFilter : ColorFilter { public BlendModeColorFilter(int color, BlendMode mode) { } }
    public class PorterDuff : Java.Lang.Object { public enum Mode { SrcIn, SrcAtop, Multiply, Screen, Clear } }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        private readonly string? _source;
        public Drawable() { }
        public Drawable(string source) => _source = source;
        public virtual string? Describe() => _source;
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetColorFilter(ColorFilter? filter) { }
        public void SetTint(int color) { }
        public Drawable Mutate() => this;
        public void SetBounds(int l, int t, int r, int b) { }
    }

    public class ColorDrawable : Drawable
    {
        public Color Color { get; }
        public ColorDrawable(Color color) => Color = color;
        public override string? Describe() => "background " + Color;
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object { }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, Android.Content.Res.DisplayMetrics? metrics) =>
            unit == ComplexUnitType.Px ? value : value * (metrics?.Density ?? 1);
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => 0;
        public static int Error(string tag, string msg) => 0;
        public static int Info(string tag, string msg) => 0;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;
        private Uri(string value) => _value = value;
        public static Uri Parse(string? uriString) => new(uriString ?? "");
        public static Uri? FromParts(string scheme, string ssp, string? fragment) => new(scheme + ":" + ssp);
        public string? Scheme => _value.Contains(':') ? _value[.._value.IndexOf(':')] : null;
        private System.Uri? Absolute => System.Uri.TryCreate(_value, UriKind.Absolute, out var u) ? u : null;
        public string? Host => Absolute?.Host is { Length: > 0 } h ? h : null;
        public string? Path => Absolute is not { } u ? null : u.AbsolutePath == "/" && !_value.Split('?', '#')[0].EndsWith('/') ? "" : u.AbsolutePath;
        public string? Query => Absolute?.Query is { Length: > 1 } q ? q[1..] : null;
        public string? LastPathSegment => Absolute?.Segments.LastOrDefault()?.Trim('/');
        public IList<string> PathSegments => Absolute?.Segments.Select(s => s.Trim('/')).Where(s => s.Length > 0).ToList() ?? new List<string>();
        public string? GetQueryParameter(string key) =>
            System.Web.HttpUtility.ParseQueryString(Absolute?.Query ?? "").Get(key);
        public override string ToString() => _value;
    }
}
