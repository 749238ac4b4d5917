/*
 * Static bridge between the game and ads, the platform and store links. Game code assigns the
 * callback delegates and then calls the Call methods; Google Mobile Ads events route through the
 * Handle methods to the UnityOn methods, which invoke any callback that is set. Both ad objects
 * live in static fields and are reused across loads until destroyed.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

public class StaticInterop {
    #region Callbacks
    public delegate void CallbackArg0();

    /// <summary>
    /// Assigned by game code and fired by the UnityOn methods; a null callback is skipped.
    /// </summary>
    public static CallbackArg0 _onMainAdReady = null;
    public static CallbackArg0 _onMainAdClosed = null;
    public static CallbackArg0 _onMainAdNavigated = null;
    public static CallbackArg0 _onBannerAdReady = null;
    public static CallbackArg0 _onBannerAdClosed = null;
    #endregion

    #region Android Ads

    /// <summary>
    /// Detaches the interstitial callbacks so later ad events reach no one; the ad itself is kept.
    /// </summary>
    public static void ClearMainAds() {
        _onMainAdNavigated = null;
        _onMainAdClosed = null;
        _onMainAdReady = null;

    }

    public static void ClearBannerAds() {
        _onBannerAdReady = null;
        _onBannerAdClosed = null;
    }

    public static void CallShowMainAd() {
        // Shows the interstitial only when it exists and has finished loading.
        if (_mainAd != null && _mainAd.IsLoaded()) {
            _mainAd.Show();
        }
    }

    public static void CallShowBannerAd() {
        if (_bannerAd != null) {
            _bannerAd.Show();
        }
    }

    public static void CallHideBannerAd() {
        if (_bannerAd != null) {
            _bannerAd.Hide();
        }
    }

    #endregion

    #region Ads
    static InterstitialAd _mainAd;
    /// <summary>
    /// An interstitial that is already loaded reports ready at once. Otherwise the old one is
    /// destroyed and a new one is created, hooked to the three handlers and loaded, and
    /// HandleInterstitialLoaded reports readiness later.
    /// </summary>
    public static void CallLoadMainAd() {
        if (_mainAd != null && _mainAd.IsLoaded()) {
            UnityOnMainAdReady();
        }
        else {
            CallDestroyMainAd();
            // Create an interstitial.
            _mainAd = new InterstitialAd("YOUR_INTERSTITIAL_AD_UNIT_ID");

            // Register for ad events.
            _mainAd.AdLoaded += HandleInterstitialLoaded;
            _mainAd.AdClosed += HandleInterstitialClosed;
            _mainAd.AdLeftApplication += HandleInterstitialLeftApplication;

            // Load an interstitial ad.
            _mainAd.LoadAd(createAdRequest());
        }
    }

    static BannerView _bannerAd;
    public static void CallLoadBannerAd() {
        // Any existing banner counts as ready, loaded or not, so a banner is created and loaded
        // only once until CallDestroyBannerAd.
        if (_bannerAd != null) {
            UnityOnBannerAdReady();
        }
        else {
            // Create a banner.
            _bannerAd = new BannerView("YOUR_BANNER_AD_UNIT_ID", AdSize.Banner, AdPosition.Top);

            // Register for ad events.
            _bannerAd.AdLoaded += HandleBannerLoaded;
            _bannerAd.AdClosed += HandleBannerClosed;

            // Load a banner ad.
            _bannerAd.LoadAd(createAdRequest());
        }
    }

    /// <summary>
    /// Android only: lists installed packages through the current activity's package manager and,
    /// if the social app's package is found, opens the page in that app; otherwise it opens the
    /// page in the browser. Each package info object is disposed after its name is read.
    /// </summary>
    public static void CallOpenFacebookProfile() {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject curActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = curActivity.Call<AndroidJavaObject>("getPackageManager");
        AndroidJavaObject pkgList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
        int count = pkgList.Call<int>("size");
        for (int i = 0; i < count; i++) {
            AndroidJavaObject pkgInfo = pkgList.Call<AndroidJavaObject>("get", i);
            string packageName = pkgInfo.Get<string>("packageName");
            pkgInfo.Dispose();

            if (packageName.CompareTo("com.facebook.katana") == 0) {
                Application.OpenURL("fb://page/YOUR_FACEBOOK_PAGE_ID");
                return;
            }
        }
        Application.OpenURL("https://facebook.com/PublicTransportSimulator");
    }

    public static void HandleInterstitialLoaded(object sender, EventArgs args) {
        UnityOnMainAdReady();
    }

    public static void HandleInterstitialClosed(object sender, EventArgs args) {
        UnityOnMainAdClosed();
    }

    public static void HandleInterstitialLeftApplication(object sender, EventArgs args) {
        UnityOnMainAdNavigated();
    }

    /// <summary>
    /// Every ad request carries the same keywords, targeting and background color extra.
    /// </summary>
    private static AdRequest createAdRequest() {
        return new AdRequest.Builder()
  .AddKeyword("game")
  .AddKeyword("racing")
  .AddKeyword("simulation")
  .SetGender(Gender.Male)
  .TagForChildDirectedTreatment(false)
  .AddExtra("color_bg", "000000")
  .Build();
    }

    public static void HandleBannerLoaded(object sender, EventArgs args) {
        UnityOnBannerAdReady();
    }

    public static void HandleBannerClosed(object sender, EventArgs args) {
        UnityOnBannerAdClosed();
    }

    public static void CallDestroyMainAd() {
        // Clearing the field makes the next CallLoadMainAd create a fresh interstitial.
        if (_mainAd != null) {
            _mainAd.Destroy();
            _mainAd = null;
        }
    }

    public static void CallDestroyBannerAd() {
        if (_bannerAd != null) {
            _bannerAd.Destroy();
            _bannerAd = null;
        }
    }

    public static void CallShowDetailStorePage() {
        // PTSGlobals.GooglePlay picks which store's app page opens.
        if (PTSGlobals.GooglePlay) {
            Application.OpenURL("market://details?id=com.jallerel.pts");
        }
        else {
            Application.OpenURL("amzn://apps/android?p=com.jallerel.pts");
        }
    }
    #endregion

    #region Unity Callbacks
    public static void UnityOnMainAdReady() {
        if (_onMainAdReady != null) {
            _onMainAdReady();
        }
    }

    public static void UnityOnMainAdClosed() {
        if (_onMainAdClosed != null) {
            _onMainAdClosed();
        }
    }

    public static void UnityOnMainAdNavigated() {
        if (_onMainAdNavigated != null) {
            _onMainAdNavigated();
        }
    }

    public static void UnityOnBannerAdReady() {
        if (_onBannerAdReady != null) {
            _onBannerAdReady();
        }
    }

    public static void UnityOnBannerAdClosed() {
        if (_onBannerAdClosed != null) {
            _onBannerAdClosed();
        }
    }
    #endregion
}
