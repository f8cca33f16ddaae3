// Stand-in for the jsoup binding (Org.JsoupLib, .Nodes, .Select): Jsoup.Connect(url).Get() fetches with HttpClient (counted
// by StandIn.Net so the device waits for it) and hands HTML parsing and CSS selection on to AngleSharp; failures throw the
// Java exceptions jsoup would (UnknownHostException, SocketTimeoutException, HttpStatusException, IOException).
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using Document = Org.JsoupLib.Nodes.Document;
using Element = Org.JsoupLib.Nodes.Element;

namespace Org.JsoupLib
{
    public static class Jsoup
    {
        public static IConnection Connect(string url) => new HttpConnection(url);
        public static Document Parse(string html, string baseUri) => new(new HtmlParser().ParseDocument(html ?? ""), baseUri);
    }

    public interface IConnection
    {
        /// <summary>
        /// jsoup's connection also sets headers, timeouts and redirects; only Get exists here, so
        /// the defaults set in the constructor always apply.
        /// </summary>
        Document Get();
    }

    public class HttpStatusException : Java.IO.IOException
    {
        public HttpStatusException(string message, int statusCode, string url) : base(message + ". Status=" + statusCode + ", URL=[" + url + "]")
        {
            StatusCode = statusCode;
            Url = url;
        }
        public int StatusCode { get; }
        public string Url { get; }
    }

    internal sealed class HttpConnection : IConnection
    {
        private readonly string _url;
        private readonly Dictionary<string, string> _headers = new();
        private int _timeout = 30000;
        private bool _followRedirects = true;

        public HttpConnection(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || u.Scheme is not ("http" or "https"))
                throw new Java.Lang.IllegalArgumentException("Malformed URL: " + url);
            _url = url;
            _headers["User-Agent"] = "Mozilla/5.0 (Linux; Android 14) jsoup";
        }

        /// <summary>Fetches and parses the page, synchronously as jsoup does.</summary>
        public Document Get()
        {
            var host = new Uri(_url).Host;
            // In offline mode this throws before any request is made, the same as a failed DNS
            // lookup on a device.
            if (StandIn.Host.Offline) throw new Java.Net.UnknownHostException("Unable to resolve host \"" + host + "\": No address associated with hostname");
            try
            {
                var (html, finalUrl) = Fetch().GetAwaiter().GetResult();
                return Jsoup.Parse(html, finalUrl);
            }
            catch (Java.IO.IOException) { throw; }
            catch (TaskCanceledException) { throw new Java.Net.SocketTimeoutException("Read timed out"); }
            catch (HttpRequestException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.HostNotFound or SocketError.NoData or SocketError.TryAgain })
            {
                throw new Java.Net.UnknownHostException("Unable to resolve host \"" + host + "\": No address associated with hostname");
            }
            catch (HttpRequestException e) { throw new Java.IO.IOException(e.Message); }
        }

        private async Task<(string html, string url)> Fetch()
        {
            using var handler = new HttpClientHandler { AllowAutoRedirect = _followRedirects };
            using var client = new HttpClient(handler) { Timeout = _timeout <= 0 ? System.Threading.Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(_timeout) };
            using var request = new HttpRequestMessage(HttpMethod.Get, _url);
            foreach (var (name, value) in _headers) request.Headers.TryAddWithoutValidation(name, value);
            using var response = await client.SendAsync(request).ConfigureAwait(false);
            var finalUrl = response.RequestMessage?.RequestUri?.ToString() ?? _url;
            if (!response.IsSuccessStatusCode)
                throw new HttpStatusException("HTTP error fetching URL", (int)response.StatusCode, finalUrl);
            // The whole body is read here, while jsoup by default cuts off bodies beyond its size
            // limit.
            var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            // When the header names no charset, this falls straight back to UTF-8, while jsoup
            // first looks for a charset declared in the page's meta tags.
            var charset = response.Content.Headers.ContentType?.CharSet?.Trim('"');
            Encoding encoding;
            try { encoding = charset != null ? Encoding.GetEncoding(charset) : Encoding.UTF8; }
            catch (ArgumentException) { encoding = Encoding.UTF8; }
            return (encoding.GetString(bytes), finalUrl);
        }
    }
}

namespace Org.JsoupLib.Nodes
{
    public class Element : Java.Lang.Object
    {
        internal readonly IElement Dom;
        internal readonly string BaseUri;

        internal Element(IElement dom, string baseUri) { Dom = dom; BaseUri = baseUri; }

        internal static Element Wrap(IElement dom, string baseUri) => new(dom, baseUri);

        private static readonly HashSet<string> Blocks = new(StringComparer.OrdinalIgnoreCase)
        {
            "address", "article", "aside", "blockquote", "body", "br", "dd", "div", "dl", "dt", "fieldset", "figcaption", "figure",
            "footer", "form", "h1", "h2", "h3", "h4", "h5", "h6", "header", "hr", "li", "main", "nav", "ol", "p", "pre", "section",
            "table", "tbody", "td", "tfoot", "th", "thead", "tr", "ul", "html", "head", "title", "option", "select"
        };

        /// <summary>The element's text as jsoup gives it: whitespace collapsed, a space between block elements, trimmed.</summary>
        public string Text()
        {
            var sb = new StringBuilder();
            void Walk(INode node)
            {
                foreach (var child in node.ChildNodes)
                {
                    if (child is IText t) sb.Append(t.Data);
                    else if (child is IElement e)
                    {
                        if (e.LocalName is "script" or "style") continue;
                        var block = Blocks.Contains(e.LocalName);
                        if (block) sb.Append(' ');
                        Walk(e);
                        if (block) sb.Append(' ');
                    }
                }
            }
            Walk(Dom);
            // In .NET, \s also matches non-breaking spaces, so they are collapsed and trimmed
            // here, while jsoup's text keeps them as they are.
            return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
        }

        public string OuterHtml() => Dom.OuterHtml;

        /// <summary>The attribute as an absolute URL against the page's address, or "" when it cannot be made one.</summary>
        public string AbsUrl(string attributeKey)
        {
            var value = Dom.GetAttribute(attributeKey);
            if (string.IsNullOrEmpty(value)) return "";
            if (Uri.TryCreate(value, UriKind.Absolute, out var abs) && abs.Scheme is "http" or "https" or "mailto" or "tel" or "data" or "ftp") return abs.ToString();
            var baseHref = Dom.Owner?.QuerySelector("base[href]")?.GetAttribute("href");
            var baseUri = Uri.TryCreate(BaseUri, UriKind.Absolute, out var b) ? b : null;
            if (baseHref != null && Uri.TryCreate(baseUri, baseHref, out var b2)) baseUri = b2;
            return baseUri != null && Uri.TryCreate(baseUri, value, out var resolved) ? resolved.ToString() : "";
        }

        /// <summary>The elements matching the CSS query, this element included, as jsoup selects.</summary>
        public Org.JsoupLib.Select.Elements Select(string cssQuery) => Org.JsoupLib.Select.Elements.From(new[] { this }, cssQuery);

        public override string ToString() => OuterHtml();
        public override bool Equals(object? obj) => obj is Element e && ReferenceEquals(e.Dom, Dom);
        public override int GetHashCode() => Dom.GetHashCode();
    }

    public class Document : Element
    {
        private readonly IDocument _document;

        internal Document(IDocument document, string baseUri) : base(document.DocumentElement, baseUri) => _document = document;
    }
}

namespace Org.JsoupLib.Select
{
    public class Elements : Java.Lang.Object, IList<Element>, IReadOnlyList<Element>
    {
        private readonly List<Element> _items;

        public Elements(IEnumerable<Element> elements) => _items = elements.ToList();

        /// <summary>
        /// jsoup's selection from each root (the root included when it matches), in document order per root, without repeats.
        /// jsoup's unquoted attribute values with spaces (e.g. [class^=eventStatus match_time]) are quoted for AngleSharp.
        /// </summary>
        internal static Elements From(IEnumerable<Element> roots, string cssQuery)
        {
            var css = Css(cssQuery);
            var seen = new HashSet<IElement>();
            var result = new List<Element>();
            foreach (var root in roots)
            {
                IEnumerable<IElement> found;
                try
                {
                    found = root.Dom.QuerySelectorAll(css);
                    if (root.Dom.Matches(css)) found = found.Prepend(root.Dom);
                }
                catch (DomException e) { throw new Java.Lang.IllegalArgumentException("Could not parse query '" + cssQuery + "': " + e.Message); }
                foreach (var e in found)
                    if (seen.Add(e)) result.Add(Element.Wrap(e, root.BaseUri));
            }
            return new Elements(result);
        }

        private static string Css(string query) =>
            Regex.Replace(query, @"\[\s*([^\s\^\$\*~\|!=\]]+)\s*([\^\$\*~\|!]?=)\s*([^""'\]\s][^\]]*?)\s*\]", "[$1$2\"$3\"]");

        public Elements Select(string cssQuery) => From(_items, cssQuery);
        public Elements Eq(int index) => new(index >= 0 && index < _items.Count ? new[] { _items[index] } : Array.Empty<Element>());
        public Element? First() => _items.Count > 0 ? _items[0] : null;
        public int Size() => _items.Count;
        public Element Get(int index) => index >= 0 && index < _items.Count ? _items[index] : throw new Java.Lang.IndexOutOfBoundsException("Index: " + index + ", Size: " + _items.Count);

        public string Text() => string.Join(" ", _items.Select(e => e.Text()).Where(t => t.Length > 0));
        public string OuterHtml() => string.Join("\n", _items.Select(e => e.OuterHtml()));
        public override string ToString() => OuterHtml();

        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public Element this[int index] { get => Get(index); set => _items[index] = value; }
        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public void Add(Element item) => _items.Add(item);
        public void Clear() => _items.Clear();
        public bool Contains(Element item) => _items.Contains(item);
        public void CopyTo(Element[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        public bool Remove(Element item) => _items.Remove(item);
        public int IndexOf(Element item) => _items.IndexOf(item);
        public void Insert(int index, Element item) => _items.Insert(index, item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
    }
}
