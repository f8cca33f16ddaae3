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
        public static Document Parse(string html) => Parse(html, "");
        public static Document Parse(string html, string baseUri) => new(new HtmlParser().ParseDocument(html ?? ""), baseUri);
    }

    public interface IConnection
    {
        IConnection UserAgent(string userAgent);
        IConnection Timeout(int millis);
        IConnection Referrer(string referrer);
        IConnection Header(string name, string value);
        IConnection IgnoreContentType(bool ignoreContentType);
        IConnection IgnoreHttpErrors(bool ignoreHttpErrors);
        IConnection FollowRedirects(bool followRedirects);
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
        private bool _ignoreHttpErrors, _followRedirects = true;

        public HttpConnection(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u) || u.Scheme is not ("http" or "https"))
                throw new Java.Lang.IllegalArgumentException("Malformed URL: " + url);
            _url = url;
            _headers["User-Agent"] = "Mozilla/5.0 (Linux; Android 14) jsoup";
        }

        public IConnection UserAgent(string userAgent) { _headers["User-Agent"] = userAgent; return this; }
        public IConnection Timeout(int millis) { _timeout = millis; return this; }
        public IConnection Referrer(string referrer) { _headers["Referer"] = referrer; return this; }
        public IConnection Header(string name, string value) { _headers[name] = value; return this; }
        public IConnection IgnoreContentType(bool ignoreContentType) => this;
        public IConnection IgnoreHttpErrors(bool ignoreHttpErrors) { _ignoreHttpErrors = ignoreHttpErrors; return this; }
        public IConnection FollowRedirects(bool followRedirects) { _followRedirects = followRedirects; return this; }

        /// <summary>Fetches and parses the page, synchronously as jsoup does.</summary>
        public Document Get()
        {
            var host = new Uri(_url).Host;
            if (StandIn.Host.Offline) throw new Java.Net.UnknownHostException("Unable to resolve host \"" + host + "\": No address associated with hostname");
            try
            {
                var (html, finalUrl) = StandIn.Net.Track(Fetch).GetAwaiter().GetResult();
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
            if (!response.IsSuccessStatusCode && !_ignoreHttpErrors)
                throw new HttpStatusException("HTTP error fetching URL", (int)response.StatusCode, finalUrl);
            var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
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
            return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
        }

        public string OwnText() =>
            Regex.Replace(string.Concat(Dom.ChildNodes.OfType<IText>().Select(t => t.Data)), @"\s+", " ").Trim();

        public string WholeText() => Dom.TextContent;
        public bool HasText() => Text().Length > 0;
        public string Html() => Dom.InnerHtml.Trim();
        public string OuterHtml() => Dom.OuterHtml;
        public string TagName() => Dom.LocalName;
        public string NodeName() => Dom.LocalName;
        public string Id() => Dom.Id ?? "";
        public string ClassName() => Dom.ClassName ?? "";
        public bool HasClass(string className) => Dom.ClassList.Contains(className);
        public bool HasAttr(string attributeKey) => Dom.HasAttribute(attributeKey.StartsWith("abs:") ? attributeKey[4..] : attributeKey);
        public string Val() => Dom.GetAttribute("value") ?? "";

        public string Attr(string attributeKey) =>
            attributeKey.StartsWith("abs:") ? AbsUrl(attributeKey[4..]) : Dom.GetAttribute(attributeKey) ?? "";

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

        public Element? Parent() => Dom.ParentElement is { } p ? Wrap(p, BaseUri) : null;
        public Org.JsoupLib.Select.Elements Children() => new(Dom.Children.Select(c => Wrap(c, BaseUri)));
        public int ChildrenSize() => Dom.Children.Length;
        public Element Child(int index) => index >= 0 && index < Dom.Children.Length ? Wrap(Dom.Children[index], BaseUri) : throw new Java.Lang.IndexOutOfBoundsException("Index: " + index);
        public Element? NextElementSibling() => Dom.NextElementSibling is { } n ? Wrap(n, BaseUri) : null;
        public Element? PreviousElementSibling() => Dom.PreviousElementSibling is { } n ? Wrap(n, BaseUri) : null;

        /// <summary>The elements matching the CSS query, this element included, as jsoup selects.</summary>
        public Org.JsoupLib.Select.Elements Select(string cssQuery) => Org.JsoupLib.Select.Elements.From(new[] { this }, cssQuery);
        public Element? SelectFirst(string cssQuery) => Select(cssQuery).First();
        public Org.JsoupLib.Select.Elements GetElementsByTag(string tagName) => Select(tagName);
        public Org.JsoupLib.Select.Elements GetElementsByClass(string className) => new(Dom.GetElementsByClassName(className).Select(c => Wrap(c, BaseUri)));
        public Org.JsoupLib.Select.Elements GetElementsByAttribute(string key) => Select("[" + key + "]");
        public Element? GetElementById(string id) => Dom.QuerySelectorAll("*").FirstOrDefault(e => e.Id == id) is { } e ? Wrap(e, BaseUri) : null;
        public Org.JsoupLib.Select.Elements GetAllElements() => Select("*");
        public bool Is(string cssQuery) => Org.JsoupLib.Select.Elements.Matches(Dom, cssQuery);

        public override string ToString() => OuterHtml();
        public override bool Equals(object? obj) => obj is Element e && ReferenceEquals(e.Dom, Dom);
        public override int GetHashCode() => Dom.GetHashCode();
    }

    public class Document : Element
    {
        private readonly IDocument _document;

        internal Document(IDocument document, string baseUri) : base(document.DocumentElement, baseUri) => _document = document;

        public string Location() => BaseUri;
        public string Title() => _document.Title ?? "";
        public Element? Body() => _document.Body is { } b ? Wrap(b, BaseUri) : null;
        public Element? Head() => _document.Head is { } h ? Wrap(h, BaseUri) : null;
    }
}

namespace Org.JsoupLib.Select
{
    public class Elements : Java.Lang.Object, IList<Element>, IReadOnlyList<Element>
    {
        private readonly List<Element> _items;

        public Elements() => _items = new List<Element>();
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

        internal static bool Matches(IElement element, string cssQuery) => element.Matches(Css(cssQuery));

        private static string Css(string query) =>
            Regex.Replace(query, @"\[\s*([^\s\^\$\*~\|!=\]]+)\s*([\^\$\*~\|!]?=)\s*([^""'\]\s][^\]]*?)\s*\]", "[$1$2\"$3\"]");

        public Elements Select(string cssQuery) => From(_items, cssQuery);
        public Elements Eq(int index) => new(index >= 0 && index < _items.Count ? new[] { _items[index] } : Array.Empty<Element>());
        public Element? First() => _items.Count > 0 ? _items[0] : null;
        public Element? Last() => _items.Count > 0 ? _items[^1] : null;
        public int Size() => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Element Get(int index) => index >= 0 && index < _items.Count ? _items[index] : throw new Java.Lang.IndexOutOfBoundsException("Index: " + index + ", Size: " + _items.Count);

        public string Text() => string.Join(" ", _items.Select(e => e.Text()).Where(t => t.Length > 0));
        public IList<string> EachText() => _items.Select(e => e.Text()).Where(t => t.Length > 0).ToList();
        public string Html() => string.Join("\n", _items.Select(e => e.Html()));
        public string OuterHtml() => string.Join("\n", _items.Select(e => e.OuterHtml()));
        public string Attr(string attributeKey) => _items.FirstOrDefault(e => e.HasAttr(attributeKey))?.Attr(attributeKey) ?? "";
        public IList<string> EachAttr(string attributeKey) => _items.Where(e => e.HasAttr(attributeKey)).Select(e => e.Attr(attributeKey)).ToList();
        public bool HasAttr(string attributeKey) => _items.Any(e => e.HasAttr(attributeKey));
        public bool HasClass(string className) => _items.Any(e => e.HasClass(className));
        public bool HasText() => _items.Any(e => e.HasText());
        public bool Is(string cssQuery) => _items.Any(e => e.Is(cssQuery));
        public Elements Not(string cssQuery) => new(_items.Where(e => !e.Is(cssQuery)));
        public Elements Parents() => new(_items.Select(e => e.Parent()).OfType<Element>().Distinct());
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
