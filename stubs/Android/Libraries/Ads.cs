// Stand-in for Android.Gms.Ads of the Google Play services Ads binding: ads never load here. A banner's LoadAd
// posts OnAdFailedToLoad to its listener; InterstitialAd.Load posts the callback's OnAdFailedToLoad.
using Android.App;
using Android.Content;
using Android.Views;
using StandIn;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static bool Initialized { get; private set; }
        public static void Initialize(Context? context) => Initialized = true;
    }

    public class AdRequest : Java.Lang.Object
    {
        public const int ErrorCodeNoFill = 3;
        private AdRequest() { }

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new();
        }
    }

    public class AdSize : Java.Lang.Object
    {
        public AdSize(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public static readonly AdSize Banner = new(320, 50);
        public static readonly AdSize LargeBanner = new(320, 100);
        public static readonly AdSize MediumRectangle = new(300, 250);
        public static readonly AdSize FullBanner = new(468, 60);
        public static readonly AdSize SmartBanner = new(-1, -2);
    }

    public class AdError : Java.Lang.Object
    {
        public AdError(int code, string message, string domain) { Code = code; Message = message; Domain = domain; }
        public int Code { get; }
        public string Message { get; }
        public string Domain { get; }
        public override string ToString() => $"{{ \"Code\": {Code}, \"Message\": \"{Message}\", \"Domain\": \"{Domain}\" }}";
    }

    public class LoadAdError : AdError
    {
        /// <summary>
        /// The response info is dropped here, while the Ads library keeps it on the error.
        /// </summary>
        public LoadAdError(int code, string message, string domain, AdError? cause, Java.Lang.Object? responseInfo) : base(code, message, domain) => Cause = cause;
        public AdError? Cause { get; }
        internal static LoadAdError NoFill() => new(AdRequest.ErrorCodeNoFill, "No fill.", "com.google.android.gms.ads", null, null);
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }

    public abstract class BaseAdView : ViewGroup
    {
        protected BaseAdView(Context? context) : base(context) { }
        public string? AdUnitId { get; set; }
        public AdSize? AdSize { get; set; }
        public AdListener? AdListener { get; set; }
        public bool IsLoading { get; private set; }
        /// <summary>Whether LoadAd was called and failed (stand-in, not Android API).</summary>
        public bool LoadFailed { get; private set; }

        public void LoadAd(AdRequest request)
        {
            IsLoading = true;
            Host.Post(() =>
            {
                IsLoading = false;
                LoadFailed = true;
                AdListener?.OnAdFailedToLoad(LoadAdError.NoFill());
            });
        }

        /// <summary>
        /// Pause and Resume do nothing here, while the Ads library pauses and resumes the ad view's
        /// refreshing.
        /// </summary>
        public void Pause() { }
        public void Resume() { }
        /// <summary>
        /// This only drops the listener. A load that is already posted still runs afterwards, but
        /// it reaches no listener.
        /// </summary>
        public void Destroy() => AdListener = null;
        public override string? Describe() => IsLoading ? "ad loading" : LoadFailed ? "ad failed to load (no fill)" : null;
    }

    public class AdView : BaseAdView
    {
        public AdView(Context? context) : base(context) { }

        public override void Inflated(System.Xml.Linq.XElement e)
        {
            base.Inflated(e);
            var unit = (string?)e.Attribute(Res.AppNs + "adUnitId");
            try { if (unit != null) AdUnitId = Res.Resolve(unit); }
            catch (Exception) { AdUnitId = unit; }
            AdSize = ((string?)e.Attribute(Res.AppNs + "adSize"))?.ToUpperInvariant() switch
            {
                "BANNER" => AdSize.Banner, "LARGE_BANNER" => AdSize.LargeBanner, "MEDIUM_RECTANGLE" => AdSize.MediumRectangle,
                "FULL_BANNER" => AdSize.FullBanner, "SMART_BANNER" => AdSize.SmartBanner, _ => AdSize
            };
        }
    }

    public abstract class AdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdFailedToLoad(LoadAdError error) { }
    }
}

namespace Android.Gms.Ads.Interstitial
{
    public abstract class InterstitialAd : Java.Lang.Object
    {
        public abstract void Show(Activity? activity);

        /// <summary>No interstitial ever loads: the callback hears OnAdFailedToLoad on the main looper.</summary>
        public static void Load(Context? context, string? adUnitId, AdRequest request, InterstitialAdLoadCallback callback) =>
            Host.Post(() => callback?.OnAdFailedToLoad(LoadAdError.NoFill()));
    }

    public abstract class InterstitialAdLoadCallback : AdLoadCallback
    {
    }
}

namespace Android.Gms.Ads.Initialization
{
    public interface IOnInitializationCompleteListener { void OnInitializationComplete(IInitializationStatus p0); }
    public interface IInitializationStatus { }
}
