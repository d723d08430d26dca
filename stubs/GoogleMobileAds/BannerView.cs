// Stand-in for the Google Mobile Ads (AdMob) banner API: a load fills on a later frame unless the
// host has made the network fail; nothing is drawn.
using System;
using UnityEngine.Hosting;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public AdSize(int width, int height) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class BannerView
    {
        bool destroyed;

        /// <summary>Host control: while true, ad requests get no fill.</summary>
        public static bool HostNoFill;

        static BannerView() { Engine.Resetting += () => HostNoFill = false; }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, int x, int y) { }

        public void LoadAd(AdRequest request)
        {
            bool fill = !HostNoFill;
            Later.Call(() =>
            {
                if (destroyed) return;
                if (fill) { if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty); }
                else if (OnAdFailedToLoad != null) OnAdFailedToLoad(this, new AdFailedToLoadEventArgs());
            });
        }

        public void Show() { }

        public void Hide() { }

        public void Destroy() { destroyed = true; }
    }
}
