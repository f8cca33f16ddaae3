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
        private readonly List<string> _history = new();
        private int _generation;

        public WebView(Context? context) : base(context) { }

        public WebSettings Settings { get; } = new();
        public string? Url { get; private set; }
        public string? Title { get; private set; }
        /// <summary>The HTML given to LoadDataWithBaseURL (stand-in, not Android API).</summary>
        public string? Data { get; private set; }
        public int Progress { get; private set; }
        public int InitialScale { get; private set; }

        public void SetWebViewClient(WebViewClient? client) => _client = client ?? new WebViewClient();
        public void SetInitialScale(int scaleInPercent) => InitialScale = scaleInPercent;

        public void LoadUrl(string url)
        {
            Data = null;
            // The title is set to the URL at once in this stub, while Android's title comes from
            // the loaded page.
            Title = url;
            Open(url);
        }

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
            // Progress goes straight from 10 to 100 in this stub, while Android reports
            // intermediate values as a page loads.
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
                    _client.OnPageFinished(this, url);
                });
            });
        }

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

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool LoadsImagesAutomatically { get; set; } = true;
        public int TextZoom { get; set; } = 100;
        public int DefaultFontSize { get; set; } = 16;
        public LayoutAlgorithm CurrentLayoutAlgorithm { get; private set; } = LayoutAlgorithm.Normal;
        public bool SupportZoom { get; private set; } = true;
        public void SetSupportZoom(bool support) => SupportZoom = support;
        public void SetLayoutAlgorithm(LayoutAlgorithm algorithm) => CurrentLayoutAlgorithm = algorithm;

        public enum LayoutAlgorithm { Normal = 0, SingleColumn = 1, NarrowColumns = 2, TextAutosizing = 3 }
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri? Url { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView? view, string? url, Bitmap? favicon) { }
        public virtual void OnPageFinished(WebView? view, string? url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView? view, string? url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request) => ShouldOverrideUrlLoading(view, request?.Url?.ToString());
    }
}
