// Stand-in for small parts of Mono.Android and its Java libraries: Android.Views.InputMethods (the soft keyboard, registered
// as the "input_method" system service), Android.Icu.Text number formats, Android.Text.Html / ISpanned (HTML to plain
// text), Android.Text.Style spans, Android.Text.Util.Linkify, Org.Json, Javax.Net.Ssl and Java.Util.Concurrent.TimeUnit.
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Android.Views.InputMethods
{
    public enum ShowFlags { Implicit = 1, Forced = 2 }
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>The soft keyboard: keeps whether it is shown and for which view.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsActive => Target != null;
        public bool IsAcceptingText => Target != null;
        internal View? Target { get; private set; }
        public bool ShowSoftInput(View? view, ShowFlags flags) { Target = view; return view != null; }
        public bool ShowSoftInput(View? view, int flags) => ShowSoftInput(view, (ShowFlags)flags);
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => Target = Target == null ? StandIn.Host.Current?.Window.DecorView : null;
        public void ToggleSoftInput(int showFlags, int hideFlags) => ToggleSoftInput((ShowFlags)showFlags, (HideSoftInputFlags)hideFlags);
    }

    internal static class InputMethodService
    {
#pragma warning disable CA2255 // registers the system service when the library loads, as the host would at boot
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register() => Android.Content.SystemServices.Register(Android.Content.Context.InputMethodService, new InputMethodManager());
    }
}

namespace Android.Icu.Text
{
    public abstract class NumberFormat : Java.Lang.Object
    {
        public static NumberFormat Instance => new DecimalFormat("#,##0.###");
        public static NumberFormat NumberInstance => Instance;
        public static NumberFormat GetInstance(Java.Util.Locale? locale) => Instance;
        public abstract string Format(double number);
        public abstract string Format(long number);
    }

    public class DecimalFormat : NumberFormat
    {
        private readonly string _pattern;
        public DecimalFormat(string pattern) => _pattern = pattern;
        private string Apply(string text) => text.Length == 0 ? "0" : text;
        public override string Format(double number) => Apply(number.ToString(_pattern, CultureInfo.InvariantCulture));
        public override string Format(long number) => Apply(number.ToString(_pattern, CultureInfo.InvariantCulture));
    }
}

namespace Android.Text
{
    [Flags] public enum FromHtmlOptions { ModeLegacy = 0, SeparatorLineBreakParagraph = 1, ModeCompact = 63 }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        private readonly string _text;
        public SpannedString(string? text) => _text = text ?? "";
        public SpannedString(Java.Lang.ICharSequence? text) : this(text?.ToString()) { }
        public int Length() => _text.Length;
        public override string ToString() => _text;
        public IEnumerator<char> GetEnumerator() => _text.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Html
    {
        public static ISpanned FromHtml(string? source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>The text of the HTML: tags dropped, entities decoded, line breaks for br and block ends.</summary>
        public static ISpanned FromHtml(string? source, FromHtmlOptions flags)
        {
            var paragraph = flags.HasFlag(FromHtmlOptions.SeparatorLineBreakParagraph) ? "\n" : "\n\n";
            var s = Regex.Replace(source ?? "", @"\s+", " ");
            s = Regex.Replace(s, @"<(script|style)\b[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"</\s*(p|div|h[1-6]|blockquote|ul|ol)\s*>", paragraph, RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"</\s*li\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", "");
            s = WebUtility.HtmlDecode(s);
            s = Regex.Replace(s, @" *\n *", "\n");
            s = Regex.Replace(s, @"\n{3,}", "\n\n");
            return new SpannedString(s.Trim());
        }

        public static string EscapeHtml(Java.Lang.ICharSequence? text) => WebUtility.HtmlEncode(text?.ToString() ?? "");
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object { }
    public class StyleSpan : CharacterStyle
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style) => Style = style;
        public Android.Graphics.TypefaceStyle Style { get; }
    }
    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(int color) => ForegroundColor = color;
        public ForegroundColorSpan(Android.Graphics.Color color) : this(color.ToArgb()) { }
        public int ForegroundColor { get; }
    }
}

namespace Android.Text.Util
{
    [Flags] public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, MapAddresses = 8, All = 15 }

    public static class Linkify
    {
        /// <summary>True when the view's text holds something of the kinds asked for (links are not drawn here).</summary>
        public static bool AddLinks(Android.Widget.TextView? text, MatchOptions mask)
        {
            var s = text?.Text?.ToString() ?? "";
            return (mask.HasFlag(MatchOptions.WebUrls) && Regex.IsMatch(s, @"(https?://|www\.)\S+"))
                   || (mask.HasFlag(MatchOptions.EmailAddresses) && Regex.IsMatch(s, @"\S+@\S+\.\w+"));
        }
    }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string? message) : base(message) { }
    }

    public class JSONObject : Java.Lang.Object
    {
        internal readonly JsonObject Node;
        public JSONObject() => Node = new JsonObject();
        internal JSONObject(JsonObject node) => Node = node;
        public JSONObject(string json) => Node = Json.Parse(json) as JsonObject ?? throw new JSONException("Value is not a JSONObject");

        private JsonNode Require(string name) =>
            Node.TryGetPropertyValue(name, out var v) && v != null ? v : throw new JSONException("No value for " + name);

        public bool Has(string name) => Node.ContainsKey(name);
        public bool IsNull(string name) => !Node.TryGetPropertyValue(name, out var v) || v == null;
        public int Length() => Node.Count;
        public string GetString(string name) => Json.Text(Require(name));
        public int GetInt(string name) => (int)Json.Number(Require(name));
        public long GetLong(string name) => (long)Json.Number(Require(name));
        public double GetDouble(string name) => Json.Number(Require(name));
        public bool GetBoolean(string name) => Json.Text(Require(name)) is "true" ? true : Json.Text(Require(name)) is "false" ? false : throw new JSONException(name + " is not a boolean");
        public JSONObject GetJSONObject(string name) => Require(name) is JsonObject o ? new JSONObject(o) : throw new JSONException(name + " is not a JSONObject");
        public JSONArray GetJSONArray(string name) => Require(name) is JsonArray a ? new JSONArray(a) : throw new JSONException(name + " is not a JSONArray");
        public string OptString(string name) => OptString(name, "");
        public string OptString(string name, string fallback) => Node[name] is { } v ? Json.Text(v) : fallback;
        public int OptInt(string name, int fallback = 0) => Node[name] is { } v && double.TryParse(Json.Text(v), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : fallback;
        public JSONObject? OptJSONObject(string name) => Node[name] is JsonObject o ? new JSONObject(o) : null;
        public JSONArray? OptJSONArray(string name) => Node[name] is JsonArray a ? new JSONArray(a) : null;
        public JSONObject Put(string name, string? value) { Node[name] = value; return this; }
        public JSONObject Put(string name, int value) { Node[name] = value; return this; }
        public JSONObject Put(string name, long value) { Node[name] = value; return this; }
        public JSONObject Put(string name, double value) { Node[name] = value; return this; }
        public JSONObject Put(string name, bool value) { Node[name] = value; return this; }
        public JSONObject Put(string name, JSONObject? value) { Node[name] = value?.Node.DeepClone(); return this; }
        public JSONObject Put(string name, JSONArray? value) { Node[name] = value?.Node.DeepClone(); return this; }
        public Java.Lang.Object? Remove(string name) { Node.Remove(name); return null; }
        public override string ToString() => Node.ToJsonString();
    }

    public class JSONArray : Java.Lang.Object
    {
        internal readonly JsonArray Node;
        public JSONArray() => Node = new JsonArray();
        internal JSONArray(JsonArray node) => Node = node;
        public JSONArray(string json) => Node = Json.Parse(json) as JsonArray ?? throw new JSONException("Value is not a JSONArray");

        private JsonNode Require(int index) =>
            index >= 0 && index < Node.Count && Node[index] is { } v ? v : throw new JSONException("Index " + index + " out of range [0.." + Node.Count + ")");

        public int Length() => Node.Count;
        public string GetString(int index) => Json.Text(Require(index));
        public int GetInt(int index) => (int)Json.Number(Require(index));
        public JSONObject GetJSONObject(int index) => Require(index) is JsonObject o ? new JSONObject(o) : throw new JSONException("Value at " + index + " is not a JSONObject");
        public JSONArray GetJSONArray(int index) => Require(index) is JsonArray a ? new JSONArray(a) : throw new JSONException("Value at " + index + " is not a JSONArray");
        public JSONObject? OptJSONObject(int index) => index >= 0 && index < Node.Count && Node[index] is JsonObject o ? new JSONObject(o) : null;
        public JSONArray Put(string? value) { Node.Add(value); return this; }
        public JSONArray Put(int value) { Node.Add(value); return this; }
        public JSONArray Put(JSONObject? value) { Node.Add(value?.Node.DeepClone()); return this; }
        public override string ToString() => Node.ToJsonString();
    }

    internal static class Json
    {
        public static JsonNode? Parse(string json)
        {
            try { return JsonNode.Parse(json); }
            catch (System.Text.Json.JsonException e) { throw new JSONException(e.Message); }
        }

        public static string Text(JsonNode v) => v is JsonValue jv && jv.TryGetValue<string>(out var s) ? s : v.ToJsonString();

        public static double Number(JsonNode v) =>
            double.TryParse(Text(v), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : throw new JSONException(Text(v) + " is not a number");
    }
}

namespace Javax.Net.Ssl
{
    public class SSLException : Java.IO.IOException
    {
        public SSLException(string? message) : base(message) { }
    }

    public class SSLHandshakeException : SSLException
    {
        public SSLHandshakeException(string? message) : base(message) { }
    }
}

namespace Java.Net
{
    public class SocketTimeoutException : Java.IO.IOException
    {
        public SocketTimeoutException() { }
        public SocketTimeoutException(string? message) : base(message) { }
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>Java's TimeUnit enum, bound as a class with one instance per unit.</summary>
    public sealed class TimeUnit : Java.Lang.Object
    {
        private readonly long _nanos;
        private readonly string _name;
        private TimeUnit(string name, long nanos) { _name = name; _nanos = nanos; }
        public static TimeUnit Nanoseconds { get; } = new("NANOSECONDS", 1);
        public static TimeUnit Microseconds { get; } = new("MICROSECONDS", 1_000);
        public static TimeUnit Milliseconds { get; } = new("MILLISECONDS", 1_000_000);
        public static TimeUnit Seconds { get; } = new("SECONDS", 1_000_000_000);
        public static TimeUnit Minutes { get; } = new("MINUTES", 60_000_000_000);
        public static TimeUnit Hours { get; } = new("HOURS", 3_600_000_000_000);
        public static TimeUnit Days { get; } = new("DAYS", 86_400_000_000_000);
        public long ToMillis(long duration) => duration * _nanos / 1_000_000;
        public long ToSeconds(long duration) => duration * _nanos / 1_000_000_000;
        public long ToMinutes(long duration) => duration * _nanos / 60_000_000_000;
        public override string ToString() => _name;
    }
}

namespace Android.OS
{
    public class OperationCanceledException : Java.Lang.RuntimeException
    {
        public OperationCanceledException() { }
        public OperationCanceledException(string? message) : base(message) { }
    }
}
