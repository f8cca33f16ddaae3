using Android.Gms.Ads.Interstitial;

namespace Wordpress.Helpers;

/// <summary>
/// Load callback for interstitial ads with the typed OnAdLoaded that the binding's
/// InterstitialAdLoadCallback lacks; subclasses override it to keep and show the ad.
/// </summary>
public abstract class InterstitialCallback : InterstitialAdLoadCallback
{
    public virtual void OnAdLoaded(InterstitialAd interstitialAd)
    {
    }
}
