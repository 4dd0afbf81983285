// Stand-in for the Google Mobile Ads SDK, which can't be had here: no ad server is reached.
// LoadAd loads the banner at once, and every handler of OnAdLoaded hears of it, also one added
// after LoadAd.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            // No ad server to register the app with.
        }
    }

    public enum AdSize { Banner }

    public enum AdPosition { Top }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class BannerView
    {
        private EventHandler<EventArgs> loaded;
        private bool isLoaded;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
        }

        public event EventHandler<EventArgs> OnAdLoaded
        {
            add
            {
                this.loaded += value;
                if (this.isLoaded) value(this, EventArgs.Empty);
            }
            remove { this.loaded -= value; }
        }

        public void LoadAd(AdRequest request)
        {
            this.isLoaded = true;
            this.loaded?.Invoke(this, EventArgs.Empty);
        }

        // The banner leaves the screen, and its handlers hear no more.
        public void Destroy() => this.loaded = null;
    }
}
