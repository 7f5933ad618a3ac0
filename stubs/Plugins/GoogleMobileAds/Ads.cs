// Stand-in for the Google Mobile Ads plugin (GoogleMobileAds.Api) under ObvoTo.GoogleSDK.AdManager and the
// first-commit GoogleMobileAds fragments. There is no ad network here: no ad ever loads, each load fails.
using System;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class InterstitialAd
    {
        public event EventHandler<EventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
        public event EventHandler<EventArgs> AdClosed;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            AdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "Network Error" });
        }

        public bool IsLoaded() { return false; }
        public void Show() { }
        public void Destroy() { }
    }
}
