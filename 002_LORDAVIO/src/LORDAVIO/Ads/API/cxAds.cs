/*
 * Drives a single AdMob banner used as the layout ad, and forwards scene ads to CxApi.Ads.
 * PreloadLayoutAd creates the banner once and loads it hidden, and the load callbacks move the
 * shared state to AdReady or NoAd. ShowLayoutAd reveals the banner only when it is ready.
 * CloseLayoutAd destroys it and resets the state, so the next preload builds a fresh banner. All
 * layout state lives in static fields shared by every LayoutAdType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LORDAVIO.Internal;
using CoreX;
using GoogleMobileAds.Api;

namespace LORDAVIO.Ads.API
{
    /// <summary>
    /// LORDAVIO Ads API - one stop for all LORDAVIO ADs calls
    /// </summary>
    public static class cxAds
    {
        static BannerView _admobBanner;
        /// <summary>
        /// Set on show and cleared on close, so an impression is tracked only for the first show
        /// after each close, not for repeated ShowLayoutAd calls.
        /// </summary>
        static bool _showing = false;
        static AdState _cornerAdState = AdState.NoAd;

        public static void PreloadLayoutAd(LayoutAdType type)
        {
            string _admobGridId = CxApi.Settings.GetVariable("cx_ca_admob", string.Empty);
            // With no configured ad unit id, the ad is marked Unavailable and no banner is
            // created.
            if (string.IsNullOrEmpty(_admobGridId)) {
                _cornerAdState = AdState.Unavailable;
                return;
            }
            // Once a banner exists, further preloads do nothing, even if its load failed and left
            // the state at NoAd.
            if(_admobBanner == null) {
                // Banner size is a square one third of the screen width, converted from pixels to
                // density-independent units (160 dpi baseline, also taken for an unknown dpi of 0);
                // e.g. 1080 px wide at 480 dpi gives 360 px, scale 3, so a 120x120 ad.
                float densityScale = Screen.dpi > 0 ? Screen.dpi / 160f : 1f;
                int width = Screen.width / 3;

                int height = width;

                float w = width / densityScale;
                float h = height / densityScale;

                AdSize adSize = new AdSize((int)w, (int)h);

                _admobBanner = new BannerView(_admobGridId, adSize, 0, 0);
                _admobBanner.OnAdFailedToLoad += delegate (object sender, AdFailedToLoadEventArgs args) {
                    _cornerAdState = AdState.NoAd;
                };

                _admobBanner.OnAdLoaded += delegate (object sender, System.EventArgs args) {
                    _cornerAdState = AdState.AdReady;
                };

                // Loading is set before the request, so a callback arriving afterwards can
                // overwrite it with AdReady or NoAd.
                _cornerAdState = AdState.Loading;
                AdRequest request = new AdRequest.Builder().Build();
                _admobBanner.LoadAd(request);
                // The banner stays hidden while it loads; only ShowLayoutAd makes it visible.
                _admobBanner.Hide();
            }
        }

        public static AdState GetLayoutAdState(LayoutAdType type)
        {
            return _cornerAdState;
        }

        private static Coroutine StartCoroutine(IEnumerator r)
        {
            return InternalUtil.GetRuntimeBehaviour().StartCoroutine(r);
        }

        public static void ShowLayoutAd(LayoutAdType type)
        {
            if (_admobBanner != null && _cornerAdState == AdState.AdReady) {
                if(!_showing)
                    CoreX.CxApi.Analytics.TrackAdImpression("admob", 6, true);
                _showing = true;
                _admobBanner.Show();
            }
        }

        public static void CloseLayoutAd(LayoutAdType type)
        {
            if (_admobBanner != null) {
                _showing = false;
                _admobBanner.Hide();
                // Destroying and nulling the banner means the next PreloadLayoutAd builds and
                // loads a new one.
                _admobBanner.Destroy();
                _admobBanner = null;
                _cornerAdState = AdState.NoAd;
            }
        }

        public static void PreloadSceneAd(AdDisplayMode adDisplay = AdDisplayMode.Current)
        {
            // The cast maps by underlying enum value, so AdDisplayMode and PrepareExperienceAdMode
            // must keep matching numbering.
            CxApi.Ads.PrepareExperienceAd((PrepareExperienceAdMode)adDisplay);
        }

        public static void ShowSceneAd(string nextScene, bool useCooldown = true)
        {
            CxApi.Ads.LoadExperienceAdAsync(nextScene, useCooldown);
        }

        public static void PreloadRewardedSceneAd(AdDisplayMode adDisplay = AdDisplayMode.Current)
        {

        }

        public static void ShowRewardedSceneAd(string nextScene)
        {

        }

        public static AdState GetRewardedSceneAdState()
        {
            return AdState.Unavailable;
        }
    }
}
