namespace GoogleMobileAds.Common
{
    using GoogleMobileAds.Api;

    /// <summary>
    /// No method takes a view handle, so each client instance manages a single banner view, from
    /// create to destroy.
    /// </summary>
    internal interface IGoogleMobileAdsBannerClient
    {
        // Creates a banner view.
        void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

        // Initiates a banner ad request.
        void LoadAd(AdRequest request);

        // Shows the banner ad on the screen.
        void ShowBannerView();

        // Hide the banner view from the screen.
        void HideBannerView();

        // Destroy the banner view.
        void DestroyBannerView();
    }
}
