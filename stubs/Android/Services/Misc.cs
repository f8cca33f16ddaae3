// Stand-in for small parts of Mono.Android and its Java libraries: Android.Icu.Text number formats, Android.Text.Html /
// ISpanned (HTML to plain text), Android.Text.Style spans, Android.Text.Util.Linkify, Org.Json, Javax.Net.Ssl and
// Java.Util.Concurrent.TimeUnit.
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Icu.Text
{
    public abstract class NumberFormat : Java.Lang.Object
    {
        public abstract string Format(long number);
    }

    public class DecimalFormat : NumberFormat
    {
        private readonly string _pattern;
        public DecimalFormat(string pattern) => _pattern = pattern;
        private string Apply(string text) => text.Length == 0 ? "0" : text;
        /// <summary>
        /// The pattern is applied as a .NET custom numeric format with the invariant culture, not
        /// as an ICU pattern with the default locale. For 0 under a pattern of only '#', .NET gives
        /// "" and Apply turns that into "0".
        /// </summary>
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
        public override string ToString() => _text;
        public IEnumerator<char> GetEnumerator() => _text.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Html
    {
        /// <summary>The text of the HTML: tags dropped, entities decoded, line breaks for br and block ends.</summary>
        public static ISpanned FromHtml(string? source, FromHtmlOptions flags)
        {
            // Only the paragraph bit of the flags is read, and its choice applies to every block
            // end matched below, while Android gives headings, lists, list items, divs and
            // blockquotes flag bits of their own.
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
            // The result is plain text with no spans, so bold, italics and links from the markup
            // leave no trace, unlike Android's Spanned.
            return new SpannedString(s.Trim());
        }
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object { }
}

namespace Android.Text.Util
{
    [Flags] public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, MapAddresses = 8, All = 15 }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception { }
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
        public SocketTimeoutException(string? message) : base(message) { }
    }
}

namespace Java.Util.Concurrent
{
    /// <summary>Java's TimeUnit enum, bound as a class with one instance per unit.</summary>
    public sealed class TimeUnit : Java.Lang.Object { }
}

namespace Android.OS
{
    public class OperationCanceledException : Java.Lang.RuntimeException { }
}
