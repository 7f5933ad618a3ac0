namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;

    internal interface IGoogleMobileAdsInterstitialClient
    {
        // Creates an interstitial ad.
        void CreateInterstitialAd(string adUnitId);

        // Initiates an interstitial ad request.
        void LoadAd(GoogleMobileAds.Api.AdRequest request);

        // Returns true if the interstitial ad is loaded and ready to be displayed.
        bool IsLoaded();

        // Shows an interstitial ad.
        void ShowInterstitial();

        /// <summary>
        /// Destroys the interstitial ad. No method takes an ad handle, so one client manages one
        /// ad.
        /// </summary>
        void DestroyInterstitial();
    }
}
