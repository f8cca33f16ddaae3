/*
 * Plays one YouTube video inside a WebView and lists its comments below it, loading more comment
 * pages as the list asks for them. The video ID, title, counts and description arrive as Intent
 * extras read in OnCreate. GetComments(0) fills the first page; the load-on-demand listener
 * fetches later pages with GetComments(1), using the shared GetJson.CNextPage token and _cPastPage
 * to avoid requesting the same page twice. Static fields share the progress bar with the nested
 * WebView client and the current activity with the interstitial callback, and an "AdsCount"
 * preference spaces out interstitial ads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Android.Graphics;
using Android.Icu.Text;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Com.Telerik.Widget.List;
using Facebook.Shimmer;
using Google.Android.Material.Snackbar;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Wordpress.Adapters;
using Wordpress.Fragments;
using Wordpress.Helpers;
using Wordpress.Models;
using static System.Threading.Tasks.Task;
using static Wordpress.Helpers.GetJson;

namespace Wordpress.Activities;

[Activity(Label = "VideoPlayer", Theme = "@style/Theme.MyTheme.NoActionBar", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden)]
public class VideoPlayer : AppCompatActivity, LoadOnDemandBehavior.ILoadOnDemandListener
{
    /// <summary>
    /// Static so the nested MyWebViewClient, which has no outer instance, can show and hide it.
    /// </summary>
    private static ProgressBar? _progressBar;
    /// <summary>
    /// _cPastPage keeps the last page token requested; _id holds the "VideoID" extra.
    /// </summary>
    private ReadOnlyMemory<char>? _cPastPage, _id;
    private List<CommentItem> _commentList = new();

    private static VidCommentsAdapter? _cAdapter;
    private LinearLayout? _errorMessage;
    private LoadOnDemandBehavior? _loadMore;

    private AdView? _mAdView;
    private RadListView? _mRecyclerView;
    private ShimmerFrameLayout? _mShimmerText;
    private WebView? _myWebView;
    private NumberFormat? _numberFormat;
    private RelativeLayout? _rootView;
    private TextView? _txtMessage, _txtButton;
    /// <summary>
    /// Latest created VideoPlayer; the interstitial callback shows its ad on it.
    /// </summary>
    private static VideoPlayer? instance;
    private static InterstitialAd? interstitialAd;

    void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadFinished()
    {
    }
    void LoadOnDemandBehavior.ILoadOnDemandListener.OnLoadStarted()
    {
        try
        {
            // Offline, no page is fetched; EndLoad stops the list's loading indicator.
            if (Function.IsNotConnected())
            {
                _loadMore?.EndLoad();
                return;
            }

            // A nullable's ToString is empty when it has no value, so before any later page is
            // requested _cPastPage is empty and any non-empty token passes. A token equal to the
            // one last requested ends the load instead of fetching that page again.
            if (!string.IsNullOrEmpty(GetJson.CNextPage.ToString()) && !GetJson.CNextPage!.ToString().Equals(_cPastPage.ToString()))
            {
                _cPastPage = GetJson.CNextPage;
                // isNextPage 1 appends to the current adapter instead of replacing it.
                Run(() => GetComments(1, _cPastPage.ToString())).ConfigureAwait(false);
                // Cleared so a further trigger ends at once unless a new token has been stored
                // since.
                GetJson.CNextPage = null;
            }
            else
            {
                _loadMore?.EndLoad();
            }
        }
        catch (Exception ex)
        {
            // Any failure ends the load and reports its message on the main thread, as a Snackbar
            // on the root view or a Toast if that throws.
            _loadMore?.EndLoad();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (_rootView is not null) Snackbar.Make(_rootView, ex.Message, Snackbar.LengthShort).Show();
                }
                catch (Exception)
                {
                    Toast.MakeText(this, ex.Message, ToastLength.Long)?.Show();
                }
            });
        }
    }

    /// <summary>
    /// Same locale wrapping as the splash screen.
    /// </summary>
    protected override void AttachBaseContext(Context? @base) => base.AttachBaseContext(LocaleHelper.OnAttach(@base!, Function.Pref?.GetString("ILanguage", System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)));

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

        SetContentView(Resource.Layout.videoplayerlayout);
        _myWebView = FindViewById<WebView>(Resource.Id.webbview);
        _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);

        try
        {
            // ShowWebview reads _id, so it must be set first; a missing extra leaves _id empty and
            // no video loads.
            _id = Intent?.GetStringExtra("VideoID").AsMemory();
            ShowWebview();
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            FindViewById<TextView>(Resource.Id.vidplayertitle)?.SetTypeface(Function.GetFont(this, "Omar".AsMemory(), Intent?.GetStringExtra("VidTitle")), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.videoplayerviews)?.SetTypeface(Function.GetFont(this, "Omar".AsMemory(), GetString(Resource.String.views)), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.txtlikedislike)?.SetTypeface(Function.GetFont(this, "Omar".AsMemory(), GetString(Resource.String.like)), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.txtshare)?.SetTypeface(Function.GetFont(this, "Omar".AsMemory(), GetString(Resource.String.like)), TypefaceStyle.Normal);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            FindViewById<TextView>(Resource.Id.vidplayertitle).Text = Intent?.GetStringExtra("VidTitle");
        }
        catch (Exception)
        {
            FindViewById<TextView>(Resource.Id.vidplayertitle).Text = ".. .. .. .. ..";
        }

        try
        {
            // Groups digits, e.g. "1234567" becomes 1,234,567 with comma separators; a missing or
            // non-numeric extra makes int.Parse throw and the raw extra text is shown instead.
            _numberFormat = new DecimalFormat("#,###,###");
            FindViewById<TextView>(Resource.Id.videoplayerviews).Text = _numberFormat.Format(int.Parse(Intent?.GetStringExtra("VidViews"))) + " " + GetString(Resource.String.views);
        }
        catch (Exception)
        {
            FindViewById<TextView>(Resource.Id.videoplayerviews).Text = Intent?.GetStringExtra("VidViews") + " " + GetString(Resource.String.views);
        }

        try
        {
            // uint.Parse throws on a null, negative or non-numeric extra, which shows ".." for the
            // count; likes and dislikes below follow the same rule.
            FindViewById<TextView>(Resource.Id.txtlike).Text = Function.ConvertViews(uint.Parse(Intent?.GetStringExtra("VidComments")!)).ToString();
        }
        catch (Exception)
        {
            FindViewById<TextView>(Resource.Id.txtlike).Text = "..";
        }

        try
        {
            FindViewById<TextView>(Resource.Id.txtlikes).Text = Function.ConvertViews(uint.Parse(Intent?.GetStringExtra("VidLikes")!)).ToString();
        }
        catch (Exception)
        {
            FindViewById<TextView>(Resource.Id.txtlikes).Text = "..";
        }

        try
        {
            FindViewById<TextView>(Resource.Id.txtlikeand).Text = Function.ConvertViews(uint.Parse(Intent?.GetStringExtra("VidDislikes")!)).ToString();
        }
        catch (Exception)
        {
            FindViewById<TextView>(Resource.Id.txtlikeand).Text = "..";
        }

        try
        {
            // The red tint on the compound drawables is applied only on Android N and later.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                FindViewById<TextView>(Resource.Id.txtlike).CompoundDrawableTintList = ColorStateList.ValueOf(Color.ParseColor(Resources?.GetString(Resource.Color.colorRed)));
                FindViewById<TextView>(Resource.Id.txtshare).CompoundDrawableTintList = ColorStateList.ValueOf(Color.ParseColor(Resources?.GetString(Resource.Color.colorRed)));
                FindViewById<TextView>(Resource.Id.txtlikedislike).CompoundDrawableTintList = ColorStateList.ValueOf(Color.ParseColor(Resources?.GetString(Resource.Color.colorRed)));
            }
        }
        catch (Exception)
        {
            // ignored
        }

        // The interstitial callback shows its ad on this instance.
        instance = this;

        FindViewById<TextView>(Resource.Id.txtshare).Click += OnClick;
        FindViewById<TextView>(Resource.Id.txtlikedislike).Click += OnClick;
        _rootView = FindViewById<RelativeLayout>(Resource.Id.rootView);
        _mRecyclerView = _rootView?.FindViewById<RadListView>(Resource.Id.recyler);
        _errorMessage = _rootView?.FindViewById<LinearLayout>(Resource.Id.errorMessage);
        _mShimmerText = _rootView?.FindViewById<ShimmerFrameLayout>(Resource.Id.shimmertext);
        _txtMessage = _rootView?.FindViewById<TextView>(Resource.Id.txt_message);
        _txtButton = _rootView?.FindViewById<TextView>(Resource.Id.txt_button);

        // Paging is set up only if the list view exists. Automatic mode lets the list start loads
        // on its own, which reach OnLoadStarted through this listener.
        if (_mRecyclerView is not null)
        {
            _mRecyclerView.HasFixedSize = true;
            _loadMore = new LoadOnDemandBehavior { Mode = LoadOnDemandBehavior.LoadOnDemandMode.Automatic };
            _loadMore.AddListener(this);
            _mRecyclerView.AddBehavior(_loadMore);
            try
            {
                RunTask(() => GetComments(0), _mShimmerText, _mRecyclerView, _errorMessage);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        // ConfigChanges lists Orientation and ScreenSize, so rotation does not recreate the
        // activity; this handler resizes the player instead and is removed in OnDestroy.
        DeviceDisplay.MainDisplayInfoChanged += OrienationChanged;
    }

    protected override void OnPostCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnPostCreate(savedInstanceState);
        }
        catch (Exception)
        {
            // ignored
        }

        try
        {
            _mAdView = _rootView?.FindViewById<AdView>(Resource.Id.adView);
            try
            {
                Function.AddBannerAd(_mAdView);
                if (_mAdView is not null) _mAdView.Visibility = ViewStates.Visible;
            }
            catch (Exception)
            {
                // ignored
            }
            // Interstitials are spaced by a saved counter: a visit that finds 3 loads an ad and
            // resets it to 0, any other visit adds one. From 0, visits one to three raise it to 1,
            // 2 and 3, and the fourth shows an ad.
            if (Function.Pref.GetInt("AdsCount", 0) == 3) Run(() =>
            {
                try
                {
                    // Runs on a background task; AddInstertitialAd posts the actual load to the
                    // main thread.
                    AddInstertitialAd();
                }
                catch (Exception)
                {
                    // ignored
                }

                    
                try
                {
                    Function.Pref.Edit()?.PutInt("AdsCount", 0)?.Apply();
                }
                catch (Exception)
                {
                    // ignored
                }
            }).ConfigureAwait(false);
            else
            {
                try
                {
                    Function.Pref.Edit()?.PutInt("AdsCount", Function.Pref.GetInt("AdsCount", 0) + 1)?.Apply();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
    private void OrienationChanged(object? sender, DisplayInfoChangedEventArgs e)
    {

        var orientation = e.DisplayInfo.Orientation;

        // The comment list spans the full width after any display change.
        if (_mRecyclerView?.LayoutParameters is RelativeLayout.LayoutParams layout)
        {
            layout.Width = ViewGroup.LayoutParams.MatchParent;
        }

        // Without RelativeLayout params on the WebView there is nothing to resize.
        if (_myWebView?.LayoutParameters is not RelativeLayout.LayoutParams parameter) return;

        switch (orientation)
        {
            case DisplayOrientation.Portrait:
                // In portrait the player takes the height from Function.HalfScreenHeight; in landscape
                // it fills the parent.
                parameter.Height = Function.HalfScreenHeight(this);
                break;
            case DisplayOrientation.Landscape:
                parameter.Height = ViewGroup.LayoutParams.MatchParent;
                break;

            // An unknown orientation leaves the height as it was.
            case DisplayOrientation.Unknown:
            default:
                break;
        }

        _myWebView.LayoutParameters = parameter;
    }

    protected override void OnDestroy()
    {
        try
        {
            // DeviceDisplay's event is static, so the handler is removed here; left attached it
            // would keep this destroyed activity reachable.
            DeviceDisplay.MainDisplayInfoChanged -= OrienationChanged;
            _mAdView?.Destroy();
        }
        catch (Exception)
        {
            // ignored
        }

        base.OnDestroy();
    }

    protected override void OnResume()
    {
        base.OnResume();
        try
        {
            // The banner ad resumes and pauses with the activity.
            _mAdView?.Resume();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    protected override void OnPause()
    {
        base.OnPause();
        try
        {
            _mAdView?.Pause();
        }
        catch (Exception)
        {
            // ignored
        }
    }
    private void AddInstertitialAd()
    {
        // Loads with the ad unit from the gfullscreen string resource; the callback shows the ad
        // once it arrives.
        MainThread.BeginInvokeOnMainThread(() => InterstitialAd.Load(this, GetString(Resource.String.gfullscreen), new AdRequest.Builder().Build(), new InterstitialCallbackinherit()));
    }
    private class InterstitialCallbackinherit : InterstitialCallback
    {
        public override void OnAdLoaded(InterstitialAd interstitialAd)
        {
            // Keeps the loaded ad in the static field and shows it at once on the latest
            // VideoPlayer.
            VideoPlayer.interstitialAd = interstitialAd;
            interstitialAd.Show(instance);
            base.OnAdLoaded(interstitialAd);
        }

    }
    private void OnClick(object? sender, EventArgs e)
    {
        // Share and description clicks both land here; the clicked view's Id picks the action.
        var action = (sender as TextView)!.Id;
        if (action == Resource.Id.txtlikedislike)
        {
            var bundle = new Bundle();
            // Falls back to the empty_description string when the extra is missing or empty.
            bundle.PutString("VidDescription", string.IsNullOrEmpty(Intent?.GetStringExtra("VidDescription")) ? GetString(Resource.String.empty_description) : Intent.GetStringExtra("VidDescription"));

            var descriptionSheet = new VidDescription { Arguments = bundle };
            descriptionSheet.Show(SupportFragmentManager, descriptionSheet.Tag);
        }
        else if (action == Resource.Id.txtshare)
        {
            // Shares the watch-page address built from the same ID the player embeds.
            Function.ShareAppFunction(this, 0, $@"https://www.youtube.com/watch?v={_id}", Intent?.GetStringExtra("VidTitle"));
        }
    }

    // initialize webview and load video
    private void ShowWebview()
    {
        if (string.IsNullOrEmpty(_id.ToString())) return;
        var url = $"https://www.youtube.com/embed/{_id}?autoplay=1".AsMemory();
        // JavaScript is enabled for the embedded player page; MyWebViewClient drives the progress
        // bar while it loads.
        _myWebView!.Settings.JavaScriptEnabled = true;
        _myWebView?.SetWebViewClient(new MyWebViewClient());
        _myWebView?.LoadUrl(url.ToString());
    }

    // The message card's retry button loads the first page again.
    private void Retry(object? sender, EventArgs e) => RunTask(() => GetComments(0), _mShimmerText, _mRecyclerView, _errorMessage);

    /// <summary>
    /// Fetches one comment page for _id: isNextPage 0 replaces the list's adapter, any other value
    /// appends to it. GetVideoComments is awaited with ConfigureAwait(false), so every view change
    /// afterwards is posted to the main thread.
    /// </summary>
    private async Task GetComments(int isNextPage, string? pageToken = null)
    {

        // Offline with a known video ID, the shimmer and list are hidden and the message card
        // shows the no-internet text with a retry button.
        if (Function.IsNotConnected() && !string.IsNullOrEmpty(_id.ToString()))
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                UIupdater(_mShimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _errorMessage, ViewStates.Visible);
                _txtMessage!.Text = GetString(Resource.String.no_internet);
                try
                {
                    _txtMessage?.SetTypeface(Function.GetFont(this, "Omar".AsMemory(), GetString(Resource.String.message_font)), TypefaceStyle.Normal);
                    _txtButton?.SetTypeface(Function.GetFont(this, "Omar".AsMemory(), GetString(Resource.String.message_font)), TypefaceStyle.Normal);
                }
                catch (Exception)
                {
                    // ignored
                }

                _txtButton!.Visibility = ViewStates.Visible;
                // Each offline attempt drops the handler of the one before, so a tap starts one retry.
                _txtButton.Click -= Retry;
                _txtButton.Click += Retry;
            });
        }
        else
        {
            _commentList = null!;
            if (isNextPage == 0)
            {
                _commentList = await GetJson.GetVideoComments(this, _id.ToString(), pageToken).ConfigureAwait(false);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // An empty first page shows the empty_result message and hides the retry
                    // button.
                    if (_commentList != null && _commentList.Count == 0)
                    {
                        UIupdater(_mShimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Gone, _errorMessage, ViewStates.Visible);
                        _txtMessage!.Text = GetString(Resource.String.empty_result);
                        _txtButton!.Visibility = ViewStates.Gone;
                        try
                        {
                            _txtMessage?.SetTypeface(Function.GetFont(this, "Omar".AsMemory(), GetString(Resource.String.message_font)), TypefaceStyle.Normal);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    else
                    {
                        // Otherwise a fresh adapter replaces any earlier one and the list becomes
                        // visible.
                        _cAdapter = new VidCommentsAdapter(this, _commentList);
                        _mRecyclerView?.SetAdapter(_cAdapter);
                        UIupdater(_mShimmerText, ViewStates.Gone, _mRecyclerView, ViewStates.Visible, _errorMessage, ViewStates.Gone);
                    }
                });
            }
            else
            {
                _commentList = await GetJson.GetVideoComments(this, _id.ToString(), pageToken).ConfigureAwait(false);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Later pages append to the adapter already set on the list.
                    _cAdapter = _mRecyclerView?.GetAdapter() as VidCommentsAdapter;
                    // Comments the adapter already holds, by Contains, are skipped, so an
                    // overlapping page adds no duplicates; NotifyLoadingFinished then ends the
                    // load-on-demand indicator.
                    foreach (var item in _commentList.Where(v => !_cAdapter!.Items!.Contains(v))) _cAdapter?.Add(item);
                    _cAdapter?.NotifyLoadingFinished();
                });
            }
        }
    }

    protected override void OnStop()
    {
        try
        {
            // Removed on stop to match the handlers added in OnCreate; OnRestart adds them again.
            FindViewById<TextView>(Resource.Id.txtshare).Click -= OnClick;
            FindViewById<TextView>(Resource.Id.txtlikedislike).Click -= OnClick;
        }
        catch (Exception)
        {
            // ignored
        }

        base.OnStop();
    }

    protected override void OnRestart()
    {
        base.OnRestart();
        try
        {
            FindViewById<TextView>(Resource.Id.txtshare).Click += OnClick;
            FindViewById<TextView>(Resource.Id.txtlikedislike).Click += OnClick;
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Shows the shared progress bar when a page starts loading and hides it when loading finishes.
    /// </summary>
    private class MyWebViewClient : WebViewClient
    {
        public override void OnPageStarted(WebView? view, string? url, Bitmap? favicon)
        {
            base.OnPageStarted(view, url, favicon);
            _progressBar!.Visibility = ViewStates.Visible;
        }

        public override void OnPageFinished(WebView? view, string? url)
        {
            _progressBar!.Visibility = ViewStates.Gone;
            base.OnPageFinished(view, url);
        }
    }
}
