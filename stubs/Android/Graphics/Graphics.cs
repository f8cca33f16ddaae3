// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: colours, typefaces and drawables as plain values.
using StandIn;

namespace Android.Graphics
{
    public readonly struct Color
    {
        private readonly int _argb;
        public Color(int argb) => _argb = argb;
        public int ToArgb() => _argb;
        public static Color ParseColor(string colorString) => new(Res.ParseColor(colorString));
        public static implicit operator int(Color c) => c._argb;
        public static Color White => new(unchecked((int)0xFFFFFFFF));
        public static Color Red => new(unchecked((int)0xFFFF0000));
        public static Color Yellow => new(unchecked((int)0xFFFFFF00));
        public static Color ForestGreen => new(unchecked((int)0xFF228B22));
        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public string Name { get; }
        public Typeface(string name) => Name = name;
        public static readonly Typeface Default = new("default");
        public override string ToString() => Name;
    }

    public class Bitmap : Java.Lang.Object { }
    public class ColorFilter : Java.Lang.Object { }
    public enum BlendMode { SrcIn, SrcAtop, Multiply, Screen, Clear, Modulate }
    /// <summary>
    /// The colour and mode are dropped, so this filter carries nothing.
    /// </summary>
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
        /// <summary>
        /// Both overloads do nothing here, so no tint is ever applied, unlike Android.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetColorFilter(ColorFilter? filter) { }
    }

    public class ColorDrawable : Drawable
    {
        public Color Color { get; }
        public ColorDrawable(Color color) => Color = color;
        public override string? Describe() => "background " + Color;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _value;
        private Uri(string value) => _value = value;
        public static Uri Parse(string? uriString) => new(uriString ?? "");
        public string? Scheme => _value.Contains(':') ? _value[.._value.IndexOf(':')] : null;
        private System.Uri? Absolute => System.Uri.TryCreate(_value, UriKind.Absolute, out var u) ? u : null;
        public string? Host => Absolute?.Host is { Length: > 0 } h ? h : null;
        public string? Path => Absolute is not { } u ? null : u.AbsolutePath == "/" && !_value.Split('?', '#')[0].EndsWith('/') ? "" : u.AbsolutePath;
        public override string ToString() => _value;
    }
}
