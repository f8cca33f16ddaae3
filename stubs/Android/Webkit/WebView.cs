// Stand-in for Android.Webkit of Mono.Android: a WebView that records the URL or HTML it is given (no browser engine)
// and tells its client a page started and finished; the screen shows the URL or the page's text.
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Views;
using StandIn;

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        private WebViewClient _client = new();
        private WebChromeClient? _chrome;
        private readonly List<string> _history = new();
        private int _generation;

        public WebView(Context? context) : base(context) { }

        public WebSettings Settings { get; } = new();
        public string? Url { get; private set; }
        public string? OriginalUrl => Url;
        public string? Title { get; private set; }
        /// <summary>The HTML given to LoadData / LoadDataWithBaseURL (stand-in, not Android API).</summary>
        public string? Data { get; private set; }
        public int Progress { get; private set; }
        public int InitialScale { get; private set; }
        public WebViewClient WebViewClient => _client;
        public WebChromeClient? WebChromeClient => _chrome;

        public void SetWebViewClient(WebViewClient? client) => _client = client ?? new WebViewClient();
        public void SetWebChromeClient(WebChromeClient? client) => _chrome = client;
        public void SetInitialScale(int scaleInPercent) => InitialScale = scaleInPercent;

        public void LoadUrl(string url)
        {
            Data = null;
            Title = url;
            Open(url);
        }

        public void LoadUrl(string url, IDictionary<string, string>? additionalHttpHeaders) => LoadUrl(url);

        public void LoadData(string? data, string? mimeType, string? encoding) => LoadDataWithBaseURL(null, data, mimeType, encoding, null);

        public void LoadDataWithBaseURL(string? baseUrl, string? data, string? mimeType, string? encoding, string? historyUrl)
        {
            Data = data ?? "";
            Title = Regex.Match(Data, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline) is { Success: true } m ? m.Groups[1].Value.Trim() : null;
            Open(baseUrl ?? "about:blank");
        }

        /// <summary>Records the page and posts OnPageStarted, progress and OnPageFinished to the main looper.</summary>
        private void Open(string url)
        {
            Url = url;
            _history.Add(url);
            Progress = 10;
            var generation = ++_generation;
            Host.Post(() =>
            {
                if (generation != _generation) return;
                _client.OnPageStarted(this, url, null);
                Host.Post(() =>
                {
                    if (generation != _generation) return;
                    Progress = 100;
                    _chrome?.OnProgressChanged(this, 100);
                    if (Title != null) _chrome?.OnReceivedTitle(this, Title);
                    _client.OnPageFinished(this, url);
                });
            });
        }

        public void Reload() { if (Url != null) Open(Url); }
        public void StopLoading() => _generation++;
        public bool CanGoBack() => _history.Count > 1;
        public bool CanGoForward() => false;

        public void GoBack()
        {
            if (!CanGoBack()) return;
            _history.RemoveAt(_history.Count - 1);
            var previous = _history[^1];
            _history.RemoveAt(_history.Count - 1);
            Data = null;
            Open(previous);
        }

        public void ClearHistory() => _history.RemoveRange(0, Math.Max(0, _history.Count - 1));
        public void ClearCache(bool includeDiskFiles) { }
        public void OnPause() { }
        public void OnResume() { }
        public void Destroy() { }
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) { }
        public void EvaluateJavascript(string script, IValueCallback? resultCallback) => Host.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String("null")));

        public override string? Describe()
        {
            var parts = new List<string>();
            if (Data != null) parts.Add("page \"" + Android.Widget.TextView.Flatten(PageText(Data)) + "\"");
            else if (Url != null) parts.Add("url " + Url);
            if (Settings.TextZoom != 100) parts.Add("text zoom " + Settings.TextZoom + "%");
            if (Settings.DefaultFontSize != 16) parts.Add("font size " + Settings.DefaultFontSize);
            return parts.Count == 0 ? null : string.Join(" ", parts);
        }

        /// <summary>The text a reader sees on an HTML page: without scripts, styles and tags.</summary>
        public static string PageText(string html)
        {
            try
            {
                html = Regex.Replace(html, @"<(/?(p|div|h[1-6]|li|ul|ol|tr|td|th|table|blockquote|section|article|header|footer|figure|figcaption)\b|br\b)", " $0", RegexOptions.IgnoreCase);
                var document = new AngleSharp.Html.Parser.HtmlParser().ParseDocument(html);
                foreach (var e in document.QuerySelectorAll("script, style, head").ToList()) e.Remove();
                return document.Body?.TextContent ?? document.DocumentElement?.TextContent ?? "";
            }
            catch (Exception)
            {
                return Regex.Replace(html, "<[^>]*>", " ");
            }
        }
    }

    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object? value); }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadsImagesAutomatically { get; set; } = true;
        public bool BlockNetworkImage { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public int TextZoom { get; set; } = 100;
        public int DefaultFontSize { get; set; } = 16;
        public int MinimumFontSize { get; set; } = 8;
        public string? UserAgentString { get; set; }
        public string? DefaultTextEncodingName { get; set; } = "UTF-8";
        public CacheModes CacheMode { get; set; } = CacheModes.Default;
        public LayoutAlgorithm CurrentLayoutAlgorithm { get; private set; } = LayoutAlgorithm.Normal;
        public bool SupportZoom { get; private set; } = true;
        public void SetSupportZoom(bool support) => SupportZoom = support;
        public void SetLayoutAlgorithm(LayoutAlgorithm algorithm) => CurrentLayoutAlgorithm = algorithm;
        public void SetAppCacheEnabled(bool flag) { }
        public void SetRenderPriority(RenderPriority priority) { }

        public enum LayoutAlgorithm { Normal = 0, SingleColumn = 1, NarrowColumns = 2, TextAutosizing = 3 }
        public enum RenderPriority { Normal = 0, High = 1, Low = 2 }
    }

    public enum CacheModes { Default = -1, Normal = 0, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }

    public interface IWebResourceRequest
    {
        Android.Net.Uri? Url { get; }
        bool IsForMainFrame { get; }
        bool HasGesture { get; }
        string? Method { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public int ErrorCode { get; init; }
        public string? Description { get; init; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView? view, string? url, Bitmap? favicon) { }
        public virtual void OnPageFinished(WebView? view, string? url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView? view, string? url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request) => ShouldOverrideUrlLoading(view, request?.Url?.ToString());
        public virtual void OnReceivedError(WebView? view, IWebResourceRequest? request, WebResourceError? error) { }
        public virtual void OnLoadResource(WebView? view, string? url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView? view, int newProgress) { }
        public virtual void OnReceivedTitle(WebView? view, string? title) { }
        public virtual void OnShowCustomView(View? view, ICustomViewCallback? callback) { }
        public virtual void OnHideCustomView() { }
        public interface ICustomViewCallback { void OnCustomViewHidden(); }
    }
}
