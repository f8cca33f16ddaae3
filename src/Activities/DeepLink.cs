/*
 * Opens http or https view links for the site's host inside a WebView, or falls back to the main
 * screen when the intent has no path or is not a view action. The link's path is appended to the
 * site_domaine string and loaded with JavaScript enabled. The nested client shows the spinner from
 * page start and hides it at page finish, reaching it through the static progress bar field that
 * OnCreate sets. Back starts MainActivity with ClearTop instead of calling the base handler.
 */
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using Google.Android.Material.Navigation;
using Wordpress.Helpers;

namespace Wordpress.Activities;

[Android.App.Activity(Label = "DeepLink", Theme = "@style/Theme.MyTheme.NoActionBar", Exported = true)]
[Android.App.IntentFilter(new[] { Android.Content.Intent.ActionView }, AutoVerify = true, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "https", DataHost = "news-portal.example")]
[Android.App.IntentFilter(new[] { Android.Content.Intent.ActionView }, AutoVerify = true, Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "news-portal.example")]
public class DeepLink : AppCompatActivity
{
    // Static so the nested WebViewClient, which holds no activity reference, can reach it; each
    // OnCreate overwrites it.
    private static ProgressBar? _progressBar;

    protected override void AttachBaseContext(Context? @base)
    {
        // Wraps the base context in the locale saved under ILanguage before the activity attaches
        // to it, falling back to the device UI language's two-letter code.
        base.AttachBaseContext(LocaleHelper.OnAttach(@base, Function.Pref?.GetString("ILanguage", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)));
    }

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
            Function.ApplyLayoutDirection(this);
        }
        catch (Exception)
        {
            // ignored
        }

        SetContentView(Resource.Layout.activity_deeplink);

        _progressBar = FindViewById<ProgressBar>(Resource.Id.progress_circular);

        var action = Intent?.Action;
        var path = Intent?.Data?.Path;

        // With no path or a non-view action there is nothing to load, so control goes to
        // MainActivity and returns. Only if starting it throws does the code fall through to the
        // check below.
        if (string.IsNullOrEmpty(path) || !Intent.ActionView.Equals(action))
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            try { StartActivity(intent); return; }
            catch (Exception)
            {
                // ignored
            }
        }

        if (!Intent.ActionView.Equals(action) || path == null) return;
        
        var webView = FindViewById<WebView>(Resource.Id.webView);
        WebSettings? settings = webView?.Settings;
        if (settings != null) settings.JavaScriptEnabled = true;
        // The client returns false from ShouldOverrideUrlLoading, so links tapped inside the page
        // keep loading in this WebView.
        webView?.SetWebViewClient(new DeepLinkClient());
        // The link path starts with "/", so site_domaine must not end with a slash.
        webView?.LoadUrl(GetString(Resource.String.site_domaine) + path);
    }

    public override void OnBackPressed()
    {
        try
        {
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity (intent);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private class DeepLinkClient : WebViewClient
    {
        public override bool ShouldOverrideUrlLoading(WebView? view, IWebResourceRequest? request)
        {
            return false;
        }

        public override void OnPageStarted(WebView? view, string? url, Android.Graphics.Bitmap? favicon)
        {
            base.OnPageStarted(view, url, favicon);
            if (_progressBar is not null) _progressBar.Visibility = ViewStates.Visible;
        }

        public override void OnPageFinished(WebView? view, string? url)
        {
            if (_progressBar is not null) _progressBar.Visibility = ViewStates.Gone;
            base.OnPageFinished(view, url);
        }
    }
}
