using UnityEngine;
using GoogleMobileAds.Api;

namespace ObvoTo.GoogleSDK {
    /// <summary>
    /// One interstitial at a time. LoadingAd runs from a request until the ad loads or fails, AdShown from
    /// showing it until it closes. AdFree players get no ads.
    /// </summary>
    public static class AdManager {
        private const string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        private static InterstitialAd interstitial;

        public static bool LoadingAd { get; private set; }
        public static bool AdShown { get; private set; }

        public static void RequestInterstitial() {
            if (LoadingAd || PersonalManager.Instance.AdFree)
                return;
            if (interstitial != null)
                interstitial.Destroy();
            interstitial = new InterstitialAd(adUnitId);
            interstitial.AdLoaded += (sender, args) => LoadingAd = false;
            interstitial.AdFailedToLoad += (sender, args) => {
                LoadingAd = false;
                Debug.Log("Interstitial failed to load: " + args.Message);
            };
            interstitial.AdClosed += (sender, args) => AdShown = false;
            LoadingAd = true;
            interstitial.LoadAd(new AdRequest.Builder().Build());
        }

        public static bool IsLoaded() {
            return interstitial != null && interstitial.IsLoaded();
        }

        /// <summary>
        /// Shows a loaded ad; otherwise starts loading one, unless one is already loading.
        /// </summary>
        public static void ShowAd() {
            if (IsLoaded()) {
                AdShown = true;
                interstitial.Show();
            } else {
                RequestInterstitial();
            }
        }
    }
}
