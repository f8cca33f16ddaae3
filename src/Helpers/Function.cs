/*
 * Shared static helpers for the Android screens: cached data storage, language and right-to-left
 * detection, fonts, screen-size-based list layouts, network checks, dialogs, email, sharing, store
 * links, banner ads and view-count formatting. Most language-dependent helpers read the stored
 * "ILanguage" preference from Pref and compare it and the device UI culture with the Language
 * constant, so IsLayoutArabic, ApplyLayoutDirection, TimeAgo and GetFont all follow the same rule.
 * Many methods catch every exception and fall back to a default, a toast or nothing, so callers
 * never see failures.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Graphics;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.RecyclerView.Widget.Helper;
using Google.Android.Material.Card;
using Google.Android.Material.MaterialSwitch;
using Google.Android.Material.SwitchMaterial;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Networking;
using Polly;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using TimeAgo;
using Wordpress.Activities;
using Wordpress.Adapters;
using Wordpress.Fragments;
using Application = Android.App.Application;
using Activity = Android.App.Activity;
using Context = Android.Content.Context;

namespace Wordpress.Helpers;

public static class Function{
    /// <summary>
    /// Mutable process-wide flag that any caller can set or read.
    /// </summary>
    public static bool BookmarkAdded = false;

    public const bool ShowAds = true;
    /// <summary>
    /// Default language code; any stored or device language other than this one (or "ar") counts as
    /// Arabic layout.
    /// </summary>
    private const string Language = "fr";
    
    public static DateTime ShowVidsDate = new DateTime(2023, 5, 22);
    public static readonly bool ShowUsers = false;

    /// <summary>
    /// Opened once when the class is first used; if the name resource resolves to null, a fixed
    /// fallback preference file name is used instead.
    /// </summary>
    public static readonly ISharedPreferences Pref =
        Application.Context.GetSharedPreferences(Application.Context.GetString(Resource.String.prefAll) ?? "أسود الأطلس", FileCreationMode.Private);
    
    /// <summary>
    /// Stores data for ts days (10 by default). Every exception is swallowed, so a caching failure
    /// never reaches the caller.
    /// </summary>
    public static async Task AddToCache<T>(string key, T data, int ts = 10)
    {
        try
        {
            // A missing or expired key is added with the last argument 0 and then expired entries
            // are purged; an existing live key is added with 1.
            if (!await CacheAdapter.Exists(key) || await CacheAdapter.IsExpired(key))
            {
                CacheAdapter.Add(key, data, TimeSpan.FromDays(ts), 0);
                CacheAdapter.EmptyExpired();
            }
            else
            {
                CacheAdapter.Add(key, data, TimeSpan.FromDays(ts), 1);
            }
            
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A null input becomes an empty string, which has no Arabic letters, so the result is false.
    /// </summary>
    public static bool IsRtl(ReadOnlyMemory<char>? input) =>
        Regex.IsMatch(input.ToString(), @"\p{IsArabic}", RegexOptions.IgnoreCase | RegexOptions.NonBacktracking | RegexOptions.Compiled, TimeSpan.FromMilliseconds(20));

    public static bool IsWebsiteOn(string website)
    {
        try
        {
            // Asks the site itself: a ping takes a host name, not this URL, and the site may not answer ICMP.
            using var client = new HttpClient();
            // Blocks on the request; any exception (no network, bad URL, timeout) yields false, as
            // do non-2xx answers.
            return client.SendAsync(new HttpRequestMessage(HttpMethod.Head, website)).Result.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static string ExtractText(ReadOnlyMemory<char> html)
    {
        // Each tag is replaced by a space so adjacent words don't merge, then entities are
        // decoded: "<p>a&amp;b</p>" becomes " a&b ".
        var reg = new Regex("<[^>]+>", RegexOptions.IgnoreCase | RegexOptions.NonBacktracking | RegexOptions.Compiled, TimeSpan.FromMilliseconds(20));
        return WebUtility.HtmlDecode(reg.Replace(html.ToString(), " "));
    }
        
    /// <summary>
    /// A null date gives a null string, which converts to an empty span.
    /// </summary>
    public static ReadOnlySpan<char> TimeAgo(DateTime? dt) => dt?.TimeAgo(IsLayoutArabic() ? "ar" : Language); 

    public static bool IsLayoutArabic()
    {
        var langage = Pref?.GetString("ILanguage", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        // True when the stored language is "ar", or when neither the stored language nor the UI
        // culture is "fr"; e.g. stored "en" with an English device gives true, while a French
        // device with no stored value gives false.
        return langage == "ar" || langage != Language && CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != Language;
    }

    public static void ApplyLayoutDirection(Activity act)
    {
        var langage = Pref?.GetString("ILanguage", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
        // Same rule as IsLayoutArabic; when it is false the direction is left unchanged rather
        // than reset to LTR.
        if (langage == "ar" || langage != Language && CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != Language)
            if (act?.Window != null)
                act.Window.DecorView.LayoutDirection =
                    LayoutDirection.Rtl; // Sets Globally the layout direction to RTL
    }

    public static Typeface GetFont(Activity context, ReadOnlyMemory<char>? font, string txt = "ar")
    {
        try
        {
            // "AlMohanad" picks the Two family (Bold for Arabic, Light otherwise); any other font
            // picks the Text family with the weights reversed. The default txt "ar" has no Arabic
            // letters, so on its own it doesn't make IsRtl true.
            if (font.ToString() == "AlMohanad")
                return IsLayoutArabic() || IsRtl(txt.AsMemory())
                    ? ResourcesCompat.GetFont(Platform.AppContext ?? context, Resource.Font.GESSTwoBold)
                    : ResourcesCompat.GetFont(Platform.AppContext ?? context, Resource.Font.GESSTwoLight);
            return IsLayoutArabic() || IsRtl(txt.AsMemory())
                ? ResourcesCompat.GetFont(Platform.AppContext ?? context, Resource.Font.GESSTextLight)
                : ResourcesCompat.GetFont(Platform.AppContext ?? context, Resource.Font.GESSTextBold);
        }
        catch (Exception)
        {
            // A missing font resource or null context falls back to the system default.
            return Typeface.Default;
        }
    }

    public static int ScreenWidth(Activity context)
    {
        var displayMetrics = context?.Resources?.DisplayMetrics;
        // Width in density-independent units: 1280 px at density 2.0 gives 640.
        return displayMetrics is null ? 0 : (int)(displayMetrics.WidthPixels / displayMetrics.Density);
    }

    public static int HalfScreenHeight(Activity context)
    {
        var displayMetrics = context?.Resources?.DisplayMetrics;
        // Returns physical pixels, unlike ScreenWidth; 0 when metrics are unavailable.
        return (displayMetrics?.HeightPixels ?? 0) / 2;
    }


    public static void SetLayoutManager(Activity context, FragmentActivity activity, RecyclerView mRecyclerView)
    {
        // Above 1200 dp gets three columns, 800 to 1200 two, anything narrower a single-column
        // list; both grids share the same span lookup.
        if (ScreenWidth(context) > 1200)
        {
            var manager = new GridLayoutManager(context, 3);
            manager.SetSpanSizeLookup(new TabletSpanSize(activity));
            mRecyclerView?.SetLayoutManager(manager);
        }
        else if (ScreenWidth(context) >= 800)
        {
            var manager = new GridLayoutManager(context, 2);
            manager.SetSpanSizeLookup(new TabletSpanSize(activity));
            mRecyclerView?.SetLayoutManager(manager);
        }
        else
        {
            mRecyclerView?.SetLayoutManager(new LinearLayoutManager(context));
        }
    }

    public static async Task SendEmail(Activity context,string subject, string body)
    {
        try
        {
           
                // The recipient is fixed; only subject and body vary.
                var email = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = new List<string> { "braritor@gmail.com" }
                };
                await Email.ComposeAsync(email);
            
           
        }
        catch (FeatureNotSupportedException)
        {
            // Toasts are posted to the main thread because the failure may surface off it.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Platform.AppContext ?? context, "Error: Email is not supported on this device", ToastLength.Long)?.Show();
            });
            // Email is not supported on this device
        }
        catch (Exception ex)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Toast.MakeText(Platform.AppContext ?? context, $"Error: {ex.Message}", ToastLength.Long)?.Show();
            });
        }
    }

    /// <summary>
    /// To add a banner ad
    /// </summary>
    public static void AddBannerAd(Android.Gms.Ads.AdView mAdView, MaterialCardView adsCardView = null)
    {
        // The ad loads even when no card is given; the listener is attached only when both views
        // exist.
        var adRequest = new Android.Gms.Ads.AdRequest.Builder().Build();
        mAdView?.LoadAd(adRequest);

        if (adsCardView is not null && mAdView is not null)
            mAdView.AdListener = new AdListener(adsCardView);
    }

    /// <summary>
    /// Reveals the card holding the ad once an ad has loaded, so the card can stay hidden until
    /// then.
    /// </summary>
    private class AdListener : Android.Gms.Ads.AdListener
    {
        private readonly MaterialCardView _adsCardView;

        public AdListener(MaterialCardView adsCardView)
            => _adsCardView = adsCardView;

        public override void OnAdLoaded()
        {
            // Code to be executed when an ad finishes loading.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Visibility changes run on the main thread because the load callback may arrive
                // on another.
                if (_adsCardView is not null)
                    _adsCardView.Visibility = ViewStates.Visible;
            });
            base.OnAdLoaded();
        }
    }

    /// <summary>
    /// Anything short of full Internet access, such as local-only or constrained access, counts as
    /// not connected.
    /// </summary>
    public static bool IsNotConnected() => Connectivity.NetworkAccess != NetworkAccess.Internet;

    public static bool IsWifi() => Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);

    public static void ShowDialog(Context c, ReadOnlyMemory<char>? title, ReadOnlyMemory<char>? message, IDialogInterfaceOnClickListener clickBtn)
    {
        try
        {
            // Both buttons share one listener, which must tell them apart by the button argument
            // it receives. The dialog can't be dismissed by back or outside taps, so the user must
            // press one of them.
            if (c is not null)
            {
                var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(c);
                builder.SetTitle(title.ToString());
                builder.SetMessage(message.ToString());
                builder.SetIcon(Resource.Mipmap.ic_launcher_round);
                builder.SetCancelable(false);
                builder.SetPositiveButton(c.GetString(Resource.String.logout)!, clickBtn);
                builder.SetNegativeButton(c.GetString(Resource.String.cancel)!, clickBtn);
            
                builder.Show();
            }
        }
        catch (Exception)
        {
        }
    }

    public static void ShareAppFunction(Context con, int type = 1, string articleLink = "", string title = "")
    {

        var token = new CancellationTokenSource();
        Task.Run(() =>
        {
            try
            {
                // type 0 uses the message_share text, any other value txt_share; the store link
                // uses the app package name or a fixed one when that is null.
                var message = (type == 0 ? con?.GetString(Resource.String.message_share) : con?.GetString(Resource.String.txt_share))+" : https://play.google.com/store/apps/details?id="+ (AppInfo.PackageName ?? "com.braritor.lionsdelatlas");
                var intent = new Intent(Intent.ActionSend);
                intent.SetType("text/plain");
                // Shared text is title, link and message on separate lines; empty title or link
                // still leave their blank lines.
                intent.PutExtra(Intent.ExtraText, title + "\n" + articleLink + "\n" + message);
                con?.StartActivity(Intent.CreateChooser(intent, "Share"));
            }
            catch (Exception ex)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Toast.MakeText(con, ex.Message, ToastLength.Long)?.Show();
                });
            }
        }, token.Token).ConfigureAwait(false);
    }

    public static void MoreAppFunction(Context con)
    {
        var token = new CancellationTokenSource();
        // The store app is tried first; if no activity handles its scheme, the web store search is
        // opened instead.
        Task.Run(() =>
        {
            try
            {
                var uri = Android.Net.Uri.Parse("market://pub:braritor");
                var goToMarket = new Intent(Intent.ActionView, uri);
                con?.StartActivity(goToMarket);
            }
            catch (ActivityNotFoundException)
            {
                var uri = Android.Net.Uri.Parse("https://play.google.com/store/search?q=pub:braritor");
                var goToMarket = new Intent(Intent.ActionView, uri);
                con?.StartActivity(goToMarket);
            }
        }, token.Token).ConfigureAwait(false);
    }
    
    public static ReadOnlySpan<char> ConvertViews(uint viewCount)
    {
        // Thresholds are strict, so exactly 1000 stays "1000" while 1500 gives "1.5 K" and 1234567
        // gives "1.2 M"; invariant culture keeps the dot as decimal separator.
        if (viewCount > 1000000000)
        {
            return $"{Math.Round(viewCount / 1000000000.0, 1).ToString(CultureInfo.InvariantCulture)} B".Trim();
        }
        else if (viewCount > 1000000)
        {
            return $"{Math.Round(viewCount / 1000000.0, 1).ToString(CultureInfo.InvariantCulture)} M".Trim();
        }
        else if (viewCount > 1000)
        {
            return $"{Math.Round(viewCount / 1000.0, 1).ToString(CultureInfo.InvariantCulture)} K".Trim();
        }
        else
        {
            return $"{viewCount}".Trim();
        }
    }
}
